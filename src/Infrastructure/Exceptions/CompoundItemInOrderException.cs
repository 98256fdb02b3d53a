/*
 * Business exception whose constructor also shows its message as an error in the front UI under
 * the plugin's name, even if it is never thrown.
 */
using System;
using FensaRix.Application.Api.Exceptions.BusinessExceptions;
using FensaRix.Infrastructure.Base;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Exceptions;

public class CompoundItemInOrderException : Exception, IBusinessException
{
    public CompoundItemInOrderException(string message) : base(message)
    {
        PluginContext.Operations.AddErrorMessage(message, PluginInfo.Name);
    }
}
