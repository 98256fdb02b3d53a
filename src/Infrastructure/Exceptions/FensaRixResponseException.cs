/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class FensaRixResponseException : Exception
{
    public FensaRixResponseException(string message) : base(message)
    {
    }
}
