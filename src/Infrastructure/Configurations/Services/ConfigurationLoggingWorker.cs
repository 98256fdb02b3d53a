/*
 * Writes a snapshot of plugin, host and configuration details to the log. The snapshot is logged
 * once when the loop starts, then about ten seconds after each local midnight. It is also logged
 * on each configuration reload whose file SHA-1 differs from the last hash stored by the reload
 * callback. StartAsync registers the reload callback before the base class starts the loop. The
 * message combines versions, restaurant and terminal identity, IPv4 addresses, the main-terminal
 * flag and the bound configuration.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Configurations.Services
{
    public sealed class ConfigurationLoggingWorker : BackgroundService
    {
        private IConfiguration _configuration;
        private readonly ILogger _logger;

        /// <summary>
        /// The SHA-1 of the configuration file as last logged by the reload callback. Its 20 bytes
        /// match the SHA-1 length. The daily logs do not update it.
        /// </summary>
        private byte[] _configFileHash;

        public ConfigurationLoggingWorker(IConfiguration configuration)
        {
            _configuration = configuration;
            _logger = LogHost.GetLogger<ConfigurationLoggingWorker>();
            _configFileHash = new byte[20];
        }
        
        public override Task StartAsync(CancellationToken cancellationToken)
        {
            // ChangeToken.OnChange fetches a fresh reload token after each firing, so the callback
            // runs on every reload rather than only the first.
            ChangeToken.OnChange(
                _configuration.GetReloadToken, 
                OnConfigurationChanged
            );

            return base.StartAsync(cancellationToken);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // The first snapshot is logged immediately, before any delay.
                _logger.LogInformation(CreateConfigurationLogMessage());
                
                var now = DateTime.Now;
                
                // Example: at 22:30 this waits 1h30 until midnight, then ten more seconds, so the
                // next log appears at 00:00:10. Cancellation throws out of Delay and ends the
                // loop.
                await Task
                    .Delay(now.Date.AddDays(1).Subtract(now), stoppingToken)
                    .ConfigureAwait(false);

                // The extra ten seconds keeps the next DateTime.Now past midnight. Otherwise a
                // slightly early wake-up would compute a near-zero wait and log twice.
                await Task
                    .Delay(TimeSpan.FromSeconds(10), stoppingToken)
                    .ConfigureAwait(false);
            }
        }
        
        private void OnConfigurationChanged()
        {
            // Reads the whole file on every reload signal. Comparing hashes keeps repeated signals
            // for the same content from logging more than once.
            using var fileStream = File.OpenRead(PluginInfo.ConfigFilePath);

            using var sha1 = SHA1.Create();
            var hash = sha1.ComputeHash(fileStream);

            var fileChanged = !_configFileHash.SequenceEqual(hash);

            if (fileChanged)
            {
                _logger.LogInformation("Configuration reloaded.");
                _logger.LogInformation(CreateConfigurationLogMessage());
                // Stored only after logging succeeds. If building the message throws, the next
                // reload with the same content is compared against the old hash again.
                _configFileHash = hash;
            }
        }

        private string CreateConfigurationLogMessage()
        {
            // Host details are read each time a message is built, so every log reflects current
            // values.
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            var terminal = PluginContext.Operations.GetHostTerminal();
            var isMain = Program.IsMain.ToString();

            return new StringBuilder()
                .AppendLine("Plugin configuration")
                .AppendLine("Plugin version: " + PluginInfo.Version)
                .AppendLine("Iiko version: " + PluginInfo.FrontVersion)
                .AppendLine("Os version: " + RuntimeInformation.OSDescription)
                .AppendLine("Framework version: " + RuntimeInformation.FrameworkDescription)
                .AppendLine("Restaurant Name: " + restaurant.CompanyName)
                .AppendLine("TerminalsGroup Id: " + terminalGroup.Id)
                .AppendLine("TerminalsGroup Name: " + terminalGroup.Name)
                .AppendLine("Terminal Id: " + terminal.Id)
                .AppendLine("Terminal Name: " + terminal.Name)
                .AppendLine("Terminal v4 IP addresses: " + GetIpV4Addresses())
                .AppendLine("Is main terminal: " + isMain)
                .AppendConfiguration(_configuration.Get<Configuration>() ?? throw new DeserializeConfigurationException())
                .ToString();
        }
        
        /// <summary>
        /// Addresses are joined with ", " into a single log line.
        /// </summary>
        private static string GetIpV4Addresses() => 
            string.Join(", ", TerminalIpAdresses.GetIpsSupportedForConnection(NetworkInterface.GetAllNetworkInterfaces()));
    }
}
