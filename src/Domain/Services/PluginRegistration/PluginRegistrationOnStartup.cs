/*
 * Hosted service that triggers plugin registration and warm-up once, when the host starts.
 * StartAsync awaits StartPlugin, so host startup waits until registration and warm-up finish.
 * StartPlugin handles its own errors by shutting the plugin down, and stopping needs no work.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Domain.Services.PluginRegistration
{
    public class PluginRegistrationOnStartup : IHostedService
    {
        private readonly IPluginRegistrationService _pluginRegistrationService;

        private readonly ILogger _logger;

        /// <inheritdoc />
        public PluginRegistrationOnStartup(IPluginRegistrationService pluginRegistrationService)
        {
            _pluginRegistrationService = pluginRegistrationService;
            _logger = LogHost.GetLogger<PluginRegistrationOnStartup>();
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            _logger.LogInformation("Service started");

            await _pluginRegistrationService.StartPlugin(cancellationToken).ConfigureAwait(false);
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
