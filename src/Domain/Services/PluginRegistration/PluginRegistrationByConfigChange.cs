/*
 * Re-runs token registration whenever any of the three configured tokens changes at runtime. On
 * start it takes a snapshot of the current Token, PickupToken and DeliveryToken values and then
 * subscribes to option changes. Each change notification compares the new configuration with that
 * snapshot. Only when at least one token differs does it call the registration service
 * synchronously and then store the new values as the snapshot. StopAsync does no work.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Domain.Services.PluginRegistration
{
    public class PluginRegistrationByConfigChange : IHostedService
    {
        private IPluginRegistrationService _registrationService;
        private IOptionsMonitor<Configuration> _configuration;
        private readonly ILogger<PluginRegistrationByConfigChange> _logger;
        /// <summary>
        /// The three fields below hold the token values as of the last successful registration or
        /// startup. They are the baseline for the change comparison.
        /// </summary>
        private string _token;
        private string _pickupToken;
        private string _deliveryToken;

        public PluginRegistrationByConfigChange(
            IPluginRegistrationService registrationService, 
            IOptionsMonitor<Configuration> configuration)
        {
            _registrationService = registrationService;
            _configuration = configuration;
            _logger = LogHost.GetLogger<PluginRegistrationByConfigChange>();
        }

        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The snapshot is taken before subscribing, so the first notification is compared with
            // the startup values rather than with unset fields.
            SaveCurrentTokens(_configuration.CurrentValue);
            
            _configuration.OnChange(OnConfigurationChange);
            return Task.CompletedTask;
        }

        private void OnConfigurationChange(Configuration config)
        {
            if (AnyTokenChanged(config))
            {
                ReregisterTokens(config);
            }
        }

        private void ReregisterTokens(Configuration config)
        {
            _logger.LogInformation("Start register new tokens");
            
            // This blocks the change callback's thread until registration finishes. The snapshot
            // is saved only after it returns. If registration throws, the old values stay, so a
            // later notification with the same new tokens still counts as a change.
            _registrationService.RegisterTokens().GetAwaiter().GetResult();
            SaveCurrentTokens(config);
        }

        private void SaveCurrentTokens(Configuration config)
        {
            _token = config.Token;
            _pickupToken = config.PickupToken;
            _deliveryToken = config.DeliveryToken;
        }
        
        /// <summary>
        /// Strings are compared by value. A reload that edits only PickupToken triggers
        /// registration. A reload that changes other settings but leaves all three tokens equal
        /// does not.
        /// </summary>
        private bool AnyTokenChanged(Configuration config) => 
            config.Token != _token || config.PickupToken != _pickupToken || config.DeliveryToken != _deliveryToken;

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }
    }
}
