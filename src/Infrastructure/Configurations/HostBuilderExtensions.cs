/*
 * Makes the plugin's JSON config file the host's only configuration source, after ensuring the
 * file exists and matches the current schema.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using FensaRix.Infrastructure.Base;

namespace FensaRix.Infrastructure.Configurations;

public static class HostBuilderExtensions
{
    public static IHostBuilder AddConfiguration(this IHostBuilder hostBuilder)
    {
        return hostBuilder.ConfigureAppConfiguration(x =>
        {
            // Existence must come first, because the scheme check reads the file.
            ConfigFile.EnsureThereIsJsonConfigFile();
            ConfigScheme.EnsureConfigFileInActualScheme();
            // Removes the default sources. The file is then registered as required and reloaded on
            // change.
            x.Sources.Clear();
            x.AddJsonFile(PluginInfo.ConfigFilePath, false, true);
        });
    }
}
