/*
 * Pulls new clients from the FensaRix server in a loop and imports them into the front's client
 * base, with the regular new-client polling paused meanwhile. ExecuteAggressiveExport stops
 * regular polling and requests batches of 100 clients with a 5-second pause between batches. When
 * the server returns nothing more, it restarts regular polling with the same cancellation token,
 * and it posts notifications at start and end. Each client is searched by phone prefix. No match
 * creates a front client, and one match updates name, surname, guest info and discount card.
 * Several matches only append a line to warnings.txt in the plugin data folder. Per-client
 * failures are logged and written to the same file, so one bad record does not stop the batch.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FensaRix.Infrastructure.Base;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Domain.Services.Client;
using FensaRix.Domain.Services.NewClients;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Extensions;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.Services.AggressiveExport
{
    [Transient(typeof(IAggressiveExportService))]
    public class AggressiveExportService : IAggressiveExportService
    {
        private INewClientsService _newClientsService;
        private IApiProvider _apiProvider;
        private IClientService _clientService;

        private readonly TimeSpan _delayTime;
        private readonly string _warningsPath;
        private readonly ILogger<AggressiveExportService> _logger;

        private const int _maxResponseClients = 100;

        public AggressiveExportService(INewClientsService newClientsService, IApiProvider apiProvider, IClientService clientService)
        {
            _newClientsService = newClientsService;
            _apiProvider = apiProvider;
            _clientService = clientService;

            _delayTime = TimeSpan.FromSeconds(5);
            _warningsPath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "warnings.txt");
            _logger = LogHost.GetLogger<AggressiveExportService>();
        }

        public async Task ExecuteAggressiveExport()
        {
            var cancellationTokenSource = new CancellationTokenSource();
            PluginContext.Operations.AddNotificationMessage("Starting aggressive export", "FensaRix");

            // Regular polling is awaited to stop before the loop starts, and it is restarted only
            // after the loop ends.
            await _newClientsService.StopGetNewClients();
            await AggressiveGetNewClients(cancellationTokenSource.Token);

            _logger.LogInformation("\"Aggressive export\" stopped");

            // Regular polling restarts with the same token that the batch delays used.
            _newClientsService.GetNewClientsRepeat(cancellationTokenSource.Token);

            PluginContext.Operations.AddNotificationMessage("Stopped aggressive export", "FensaRix");
        }

        private async Task AggressiveGetNewClients(CancellationToken cancellationToken)
        {
            var responseClients = await _apiProvider.GetNewClients(_maxResponseClients).ConfigureAwait(false);

            // The loop ends when the server returns null, a null client list or an empty list. An
            // exception from the API call propagates out of ExecuteAggressiveExport before polling
            // is restarted.
            while (responseClients?.Clients != null && responseClients.Clients.Any())
            {
                foreach (var client in responseClients.Clients)
                {
                    // Imports run one at a time, and each one catches its own errors.
                    AggressiveImport(ClientInfoAdapter.Convert(client));
                }

                await Task.Delay(_delayTime, cancellationToken);

                responseClients = await _apiProvider.GetNewClients(_maxResponseClients).ConfigureAwait(false);
            }
        }

        private void AggressiveImport(IClientInfo clientInfo)
        {
            try
            {
                // The search uses StartsWith, so a stored number that extends this one also
                // matches; for example, searching for 1234 matches stored 1234 and 12345.
                var clients = PluginContext.Operations.SearchClients(Constants.GodCredentials, clientInfo.Phone, SearchType.StartsWith, ClientFields.Phone);

                // More than one match is treated as ambiguous: it is recorded in the warnings
                // file, and this client is skipped.
                if (clients.Count > 1)
                {
                    WriteWarning("Several clients found with same phone number: " + clientInfo.Phone);
                    return;
                }

                if (!clients.Any())
                {
                    _clientService.CreatePluginClient(clientInfo);
                }
                else
                {
                    UpdateGuestInfo(clients.First(), clientInfo);
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message);
                // The server client is serialized and re-parsed only to write it as indented JSON
                // in the warning.
                WriteWarning("Failed to create/update guest (" + exception.Message + "). FensaRix guest:\n" + 
                             JToken.Parse(JsonConvert.SerializeObject(clientInfo)).ToString(Formatting.Indented));
            }
        }

        private void WriteWarning(string text)
        {
            // AppendAllText creates warnings.txt on first write and then keeps adding one line per
            // warning.
            File.AppendAllText(_warningsPath, text + "\n");
        }

        private void UpdateGuestInfo(IClient brdClient, IClientInfo fensaRixClient)
        {
            _clientService.UpdateGuestInfo(brdClient, fensaRixClient);

            // The name is the first name plus the patronymic. TrimEnd drops the trailing space
            // when the patronymic is empty or null; for example, "Anna" + " " + null gives "Anna".
            var fullName = (fensaRixClient.FirstName + " " + fensaRixClient.Patronymic).TrimEnd(' ');

            // Name and surname are each changed only when they differ from the server values.
            if (brdClient.Name != fullName)
            {
                _logger.LogInformation($"Update name for guest '{brdClient.Name}' to '{fullName}'");
                PluginContext.Operations.ChangeClientName(
                    fullName,
                    brdClient,
                    Constants.GodCredentials);
            }

            if (brdClient.Surname != fensaRixClient.LastName)
            {
                _logger.LogInformation($"Update surname for guest '{brdClient.Surname} {brdClient.Name}' to {fensaRixClient.LastName}");
                PluginContext.Operations.ChangeClientSurname(
                    fensaRixClient.LastName,
                    brdClient,
                    Constants.GodCredentials);
            }

            // сохраняем пришедшую с сервера скидочную карту, если она ещё не заведён
            _clientService.CreateOrUpdateDiscountCardIfNeeded(fensaRixClient, null);
        }
    }
}
