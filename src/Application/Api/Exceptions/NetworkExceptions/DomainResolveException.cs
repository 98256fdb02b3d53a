/*
 * Network exception, marked by INetworkException, with a message and an optional inner exception
 * that is null by default.
 */
using System;

namespace FensaRix.Application.Api.Exceptions.NetworkExceptions;

public class DomainResolveException : Exception, INetworkException
{
    public DomainResolveException(string message, Exception innerException = null) : base(message, innerException)
    {
    }
}
