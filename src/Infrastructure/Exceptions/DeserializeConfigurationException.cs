/*
 * Exception with a fixed message about failed configuration deserialization.
 */
using System;

namespace FensaRix.Infrastructure.Exceptions;

public class DeserializeConfigurationException : Exception
{
    public DeserializeConfigurationException() : base("Can not deserialize configuration")
    {
    }
}
