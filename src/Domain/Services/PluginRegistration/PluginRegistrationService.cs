/*
 * Registers the plugin's tokens with the remote API and, on startup, prepares the plugin for use.
 * StartPlugin runs RegisterTokens, then warm-up, then a billing record, and stops at the first
 * step that fails. The daily timer also calls RegisterTokens on its own. Failures that require it
 * end in a plugin shutdown with the error message.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities.PluginRegistration;
using FensaRix.Domain.Services.PluginRegistration.Preparation;
using FensaRix.Domain.Services.PluginRegistration.PluginTokens;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.Billing;
using FensaRix.Infrastructure.Services.PluginShutdown;

namespace FensaRix.Domain.Services.PluginRegistration
{
    [Transient(typeof(IPluginRegistrationService))]
    public class PluginRegistrationService : IPluginRegistrationService
    {
        private readonly IApiProvider _apiProvider;
        private readonly IPreparationService _preparationService;
        private readonly IBillingService _billingService;
        private readonly IPluginShutdownService _pluginShutdownService;
        private readonly ITokensService _tokensService;

        private readonly ILogger _logger;

        /// <inheritdoc />
        public PluginRegistrationService(IApiProvider apiProvider, IPreparationService preparationService, IBillingService billingService, IPluginShutdownService pluginShutdownService, ITokensService tokensService)
        {
            _apiProvider = apiProvider;
            _preparationService = preparationService;
            _billingService = billingService;
            _pluginShutdownService = pluginShutdownService;
            _tokensService = tokensService;

            _logger = LogHost.GetLogger<PluginRegistrationService>();
        }

        public async Task StartPlugin(CancellationToken cancellationToken)
        {
            try
            {
                // A false result means a shutdown has already been requested, so warm-up and
                // billing are skipped.
                if (!await RegisterTokens().ConfigureAwait(false)) return;

                await _preparationService.WarmUpPlugin(cancellationToken).ConfigureAwait(false);

                _billingService.Track(Enums.BillingTrackTrigger.StartPlugin);
            }
            catch (Exception ex)
            {
                // Any other exception from registration or warm-up is logged, and the plugin is
                // shut down with its message.
                _logger.LogError(ex, "Plugin was not registered correctly");

                _pluginShutdownService.Shutdown(ex.Message);
            }
        }

        public async Task<bool> RegisterTokens()
        {
            try
            {
                // Tokens register concurrently, and validation starts only after all of them have
                // finished. Tokens builds a new list on each access, but the token objects in it
                // are the same.
                await Task.WhenAll(_tokensService.Tokens.Select(RegisterToken));
                _tokensService.Tokens.ForEach(x => x.ValidateRegistration());
                return true;
            }
            catch (NeedToShutdownException e)
            {
                // Only NeedToShutdownException is handled here. Other exceptions reach the caller,
                // which for StartPlugin means logging and shutdown, and for the daily timer means
                // logging.
                _pluginShutdownService.Shutdown(e.Message);
                return false;
            }
        }

        public async Task RegisterToken(PluginToken pluginToken)
        {
            // A token without a configured value makes no API call and runs its own fallback
            // action instead.
            if (pluginToken.IsConfigTokenHasValue)
            {
                pluginToken.RegistrationResult = await _apiProvider.RegisterPluginToken(pluginToken).ConfigureAwait(false);
            }
            else
            {
                pluginToken.PerformNoConfigValueAction();
            }
        }
    }
}
