/*
 * Maps a logging level to an iikoFront log method: Critical and Error go to Error, Warning goes to
 * Warn, and every other level goes to Info.
 */
using System;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Logging
{
    internal partial class FrontLogger
    {
        private static Action<string> GetLogLevelLogger(LogLevel logLevel) => logLevel switch
        {
            LogLevel.Critical or LogLevel.Error => PluginContext.Log.Error,
            LogLevel.Warning => PluginContext.Log.Warn,
            _ => PluginContext.Log.Info
        };
    }
}
