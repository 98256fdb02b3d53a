/*
 * Network exception, marked by INetworkException, that carries only a message.
 */
using System;

namespace FensaRix.Application.Api.Exceptions.NetworkExceptions;

public class HttpTimeoutException : Exception, INetworkException
{
    public HttpTimeoutException(string message) : base(message)
    {
    }
}
