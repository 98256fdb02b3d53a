/*
 * Brings the config file into the current Configuration shape by deserializing and reserializing
 * it. When the resulting text differs from the file, it saves a timestamped copy and then
 * overwrites the file. Keys missing from the file get their default values written in, and any
 * difference in formatting also counts as a change.
 */
using System;
using System.IO;
using System.Text.Json;
using FensaRix.Infrastructure.Base;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Configurations;

public static class ConfigScheme
{
    public static void EnsureConfigFileInActualScheme()
    {
        if (!HasSchemaDifference(out var actualConfigContent))
            return;

        // The backup is taken before the overwrite, so the user's original text survives.
        CreateConfigBackup();
        File.WriteAllText(PluginInfo.ConfigFilePath, actualConfigContent);
    }

    private static bool HasSchemaDifference(out string actualConfigContent)
    {
        var configFileContent = File.ReadAllText(PluginInfo.ConfigFilePath);

        actualConfigContent = GetActualConfigContent(configFileContent);

        // The comparison is plain text. For example, a file without "Rounding" gains "Rounding":
        // 0.00 in the reserialized text, so this returns true.
        return configFileContent != actualConfigContent;
    }

    private static string GetActualConfigContent(string configFileContent)
    {
        return JsonSerializer.Serialize(JsonSerializer.Deserialize<Configuration>(configFileContent),
            Configuration.SerializerOptions);
    }

    private static void CreateConfigBackup()
    {
        // The name is timestamped to the second, and File.Copy runs without overwrite, so a second
        // backup within the same second throws.
        var backupPathFile = PluginContext.Integration.GetConfigsDirectoryPath() +
                             $"/config-backup-{DateTime.Now:yyyy-MM-dd HH.mm.ss}.json";
        File.Copy(PluginInfo.ConfigFilePath, backupPathFile);
    }
}
