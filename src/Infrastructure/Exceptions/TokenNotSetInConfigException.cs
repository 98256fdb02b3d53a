/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class TokenNotSetInConfigException : Exception
{
    public TokenNotSetInConfigException(string message) : base(message)
    {
    }
}
