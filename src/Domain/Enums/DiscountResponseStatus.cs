/*
 * Status of a discount response: success or error.
 */
namespace FensaRix.Domain.Enums;

public enum DiscountResponseStatus
{
    Success,
    Error
}
