/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class NeedToShutdownException : Exception
{
    public NeedToShutdownException(string message) : base(message)
    {
    }
}
