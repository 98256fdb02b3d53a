/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class NotExecutedTransactionRepositoryException : Exception
{
    public NotExecutedTransactionRepositoryException(string message) : base(message)
    {
    }
}
