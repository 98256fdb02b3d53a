/*
 * Resolves the log folder two levels above the configs directory; for example, root/a/configs
 * gives root/Logs.
 */
using System.IO;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Logging
{
    internal static class LogDirectory
    {
        internal static string GetPath() => Path.GetFullPath(Path.Combine(PluginContext.Integration.GetConfigsDirectoryPath(), "..", "..","Logs"));
    }
}
