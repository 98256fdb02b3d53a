/*
 * Exception type that only passes its message on to Exception.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class PaymentTypeNotFoundException : Exception
{
    public PaymentTypeNotFoundException(string message) : base(message)
    {
    }
}
