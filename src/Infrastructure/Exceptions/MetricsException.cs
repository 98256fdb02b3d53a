/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class MetricsException : Exception
{
    public MetricsException(string message) : base(message)
    {
    }
}
