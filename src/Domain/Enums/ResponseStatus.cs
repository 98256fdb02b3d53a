/*
 * Status of an API response: success or error.
 */
namespace FensaRix.Domain.Enums;

public enum ResponseStatus
{
    Success,
    Error
}
