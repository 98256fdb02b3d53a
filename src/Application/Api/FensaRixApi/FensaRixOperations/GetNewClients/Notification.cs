/*
 * MediatR notification that pulls new FensaRix clients in batches of up to 100 and stores each one
 * through the client service. After a batch the handler waits three seconds and calls itself
 * again. Polling goes on until a response or its client list is null, or until the cancellation
 * token cancels the delay.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Services.Client;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetNewClients
{
    public class Notification : INotification
    {
        public class Handler : INotificationHandler<Notification>
        {
            private readonly IApiProvider _apiProvider;
            private readonly IClientService _clientService;
            /// <summary>
            /// Sent as the limit query parameter of each request.
            /// </summary>
            private const int _maxClientsInResponse = 100;
            private readonly ILogger<Handler> _logger;

            public Handler(
                IApiProvider apiProvider,
                IClientService clientService)
            {
                _apiProvider = apiProvider;
                _clientService = clientService;
                _logger = LogHost.GetLogger<Handler>();
            }

            public async Task Handle(Notification notification, CancellationToken cancellationToken)
            {
                var response = await _apiProvider.GetNewClients(_maxClientsInResponse).ConfigureAwait(false);

                if (response?.Clients != null)
                {
                    _logger.LogInformation($"Get {response.Clients.Length} new clients");

                    foreach (var client in response.Clients)
                    {
                        // Converts each API client to a plugin client and creates or updates it.
                        _clientService.CreateOrUpdatePluginClient(ClientInfoAdapter.Convert(client));
                    }

                    // Cancelling the token makes this delay throw, which ends the polling.
                    await Task.Delay(3000, cancellationToken).ConfigureAwait(false);
                    await Handle(notification, cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }
}
