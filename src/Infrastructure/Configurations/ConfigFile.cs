/*
 * Creates the plugin's JSON config file from default Configuration values when no file exists yet,
 * and leaves an existing file as it is.
 */
using System.IO;
using System.Text.Json;
using FensaRix.Infrastructure.Base;

namespace FensaRix.Infrastructure.Configurations;

public static class ConfigFile
{
    public static void EnsureThereIsJsonConfigFile()
    {
        if (ThereIsJsonConfig()) return;

        var configuration = new Configuration();

        // Uses the same serializer options as ConfigScheme, so freshly written defaults already
        // match the normalized text and are not backed up and rewritten on the next check.
        File.WriteAllText(PluginInfo.ConfigFilePath,
            JsonSerializer.Serialize(configuration, Configuration.SerializerOptions));
    }

    private static bool ThereIsJsonConfig()
    {
        return File.Exists(PluginInfo.ConfigFilePath);
    }
}
