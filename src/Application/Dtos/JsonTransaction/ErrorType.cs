/*
 * Kind of error recorded for a transaction: a network exception, or unknown.
 */
namespace FensaRix.Application.Dtos.JsonTransaction;

public enum ErrorType
{
    NetworkException,
    Unknown
}
