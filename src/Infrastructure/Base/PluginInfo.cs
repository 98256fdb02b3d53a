/*
 * Provides static facts about the plugin and its host process: the plugin name, the plugin and
 * front versions, and several paths. The versions are read once and cached. The paths are built
 * either from the executing assembly's location or from the front API's configuration directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Process = System.Diagnostics.Process;

namespace FensaRix.Infrastructure.Base
{
    internal static class PluginInfo
    {
        private static Version _version;
        
        private static Version _iikoVersion;

        public static string Name => "FensaRix";
        
        /// <summary>
        /// Cached after the first read. The ??= is not synchronized, so two threads may both
        /// compute the same value.
        /// </summary>
        public static Version Version => _version ??= Assembly.GetExecutingAssembly().GetName().Version;
        
        /// <summary>
        /// Falls back to "0.0" when the host executable has no file version.
        /// </summary>
        public static Version FrontVersion => _iikoVersion ??= new Version(Process
            .GetCurrentProcess()
            .MainModule.FileVersionInfo.FileVersion ?? "0.0");

        public static string ConfigFilePath => Path.Combine(
            Resto.Front.Api.PluginContext.Integration.
                GetConfigsDirectoryPath(), 
            "FensaRixConfig.json");

        /// <summary>
        /// Throws when the directory cannot be determined, whereas AssemblyDirectory below returns
        /// an empty string in that case.
        /// </summary>
        public static string Directory => System.IO.Path.GetDirectoryName(
            System.Reflection.Assembly.GetExecutingAssembly().Location) 
            ?? throw new InvalidOperationException("Plugin Directory cannot be null");

        public static string AssemblyDirectory
             => System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) 
                ?? string.Empty;
        
        /// <summary>
        /// Example: a configs directory of D:\Front\Data\Configs gives
        /// D:\Front\Data\Configs\..\..\Logs, which GetFullPath normalizes to D:\Front\Logs.
        /// </summary>
        public static string LogsDirectory => Path.GetFullPath(
            Path.Combine(
                Resto.Front.Api.PluginContext.Integration.GetConfigsDirectoryPath(),
                "..", "..",
                "Logs"));
    }
}
