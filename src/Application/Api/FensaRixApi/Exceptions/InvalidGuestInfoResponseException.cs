/*
 * Exception that carries only a message and implements no marker interface.
 */
using System;

namespace FensaRix.Application.Api.FensaRixApi.Exceptions;

public class InvalidGuestInfoResponseException : Exception
{
    public InvalidGuestInfoResponseException(string message) : base(message)
    {
    }
}
