/*
 * Checks that the machine can reach the internet and then that the API host name resolves, reading
 * both addresses from the live configuration on each call. A failed or erroring ping adds an error
 * message in the front UI and throws NoInternetConnectionException. Only after a successful ping
 * is the API host resolved through DNS, with any failure or empty result wrapped in
 * DomainResolveException.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Resto.Front.Api;
using FensaRix.Resources;
using FensaRix.Application.Api.Exceptions.NetworkExceptions;

namespace FensaRix.Infrastructure.Services.InternetConnection
{
    [Transient(typeof(IInternetConnectionService))]
    public class InternetConnectionService : IInternetConnectionService
    {
        private readonly IOptionsMonitor<Configuration> _configurationMonitor;
        private readonly ILogger<InternetConnectionService> _logger;

        /// <summary>
        /// Ping timeout in milliseconds.
        /// </summary>
        private const int _pingTimeout = 1000;

        public InternetConnectionService(IOptionsMonitor<Configuration> configurationMonitor)
        {
            _configurationMonitor = configurationMonitor;
            _logger = LogHost.GetLogger<InternetConnectionService>();
        }

        public async Task CheckInternetConnection()
        {
            // IsInternetAvailable never returns false, because failure throws, so the DNS step
            // runs only with a working connection.
            if (await IsInternetAvailable().ConfigureAwait(false))
            {
                await IsDomainResolved(_configurationMonitor.CurrentValue.FensaRixApiAddress).ConfigureAwait(false);
            }
        }

        private async Task<bool> IsInternetAvailable()
        {
            _logger.LogInformation("Checking for the active Internet connection");
            using Ping ping = new Ping();
            try
            {
                // CurrentValue is read on each call, so configuration changes apply without
                // recreating the service.
                var responseStatus = await ping.SendPingAsync(_configurationMonitor.CurrentValue.InternetCheckAddress, _pingTimeout);
                var internetAvailable = responseStatus.Status == IPStatus.Success;
                ValidatePingResponse(internetAvailable);

                return internetAvailable;
            }
            catch (Exception ex) when (ex is not NoInternetConnectionException)
            {
                PluginContext.Operations.AddErrorMessage(Translate.NoInternetConnection, PluginInfo.Name);
                throw new NoInternetConnectionException("Internet connection is unavailable", ex);
            }
        }

        private void ValidatePingResponse(bool internetAvailable)
        {
            _logger.LogWarning($@"Internet {(internetAvailable ? "available" : "not available")}");
            if (!internetAvailable)
            {
                PluginContext.Operations.AddErrorMessage(Translate.NoInternetConnection, PluginInfo.Name);
                throw new NoInternetConnectionException("Internet connection is unavailable");
            }
        }

        private async Task IsDomainResolved(string strDomain)
        {
            // Only the host part of the configured URL is resolved. The Uri constructor runs
            // outside the try, so a relative or malformed address throws UriFormatException to the
            // caller unwrapped.
            var hostName = new Uri(strDomain).Host;
            try
            {
                var adresses = await Dns.GetHostAddressesAsync(hostName);
                // Resolving to an empty address list is treated as a failure as well.
                if (adresses.Length == 0)
                {
                    throw new DomainResolveException($"Domain name '{hostName}' resolved, but no associated IP addresses found.");
                }
                _logger.LogInformation($"Domain name '{hostName}' resolved.");
            }
            catch (Exception ex) when (ex is not DomainResolveException)
            {
                throw new DomainResolveException($"Domain name '{hostName}' could not be resolved.", ex);
            }
        }
    }
}
