/*
 * Runs in the background for the host's lifetime and re-registers the plugin's tokens once a day,
 * shortly after 06:00 local time. Each pass waits, calls RegisterTokens, and records a billing
 * event only when registration reports success. Failures are logged, and the loop then waits for
 * the next morning.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Billing;

namespace FensaRix.Domain.Services.PluginRegistration
{
    public class PluginRegistrationByTimer : BackgroundService
    {
        private readonly IBillingService _billingService;
        private readonly IPluginRegistrationService _pluginRegistrationService;

        private readonly ILogger _logger;

        /// <inheritdoc />
        public PluginRegistrationByTimer(IBillingService billingService, IPluginRegistrationService pluginRegistrationService)
        {
            _billingService = billingService;
            _pluginRegistrationService = pluginRegistrationService;
            _logger = LogHost.GetLogger<PluginRegistrationByTimer>();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                // If cancellation comes during the wait, the delay throws, and since this is
                // outside the try block, ExecuteAsync ends.
                await WaitUntilMorning(stoppingToken).ConfigureAwait(false);
                _logger.LogInformation("Wake up! Plugin will re-register tokens");

                try
                {
                    if (await _pluginRegistrationService.RegisterTokens().ConfigureAwait(false))
                    {
                        _billingService.Track(Enums.BillingTrackTrigger.RegistrationByTimer);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Tokens were not registered again");
                }
            }
        }

        private async Task WaitUntilMorning(CancellationToken stoppingToken)
        {
            DateTime start = DateTime.Now;

            int randomSeconds = new Random().Next(0, 600);

            // The target is always the next day's 06:00 plus 0 to 599 random seconds. Started at
            // 14:30 with 120 drawn, the delay runs to 06:02 the next day, about 15.5 hours.
            // Started at 02:00, it waits past that same morning to the following one.
            DateTime end = start.Date.AddDays(1).AddHours(6).AddSeconds(randomSeconds);

            await Task.Delay(end - start, stoppingToken).ConfigureAwait(false);
        }
    }
}
