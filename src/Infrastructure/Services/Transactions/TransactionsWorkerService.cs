/*
 * Rebuilds a plugin order from a stored transaction. It creates a PluginOrder with the order id
 * and the transaction's gift card. When the transaction has a client with a non-zero FensaRixId,
 * it loads that client from the repository. If that lookup reports the entity or card as not
 * found, it logs the error. It then clears the client and gift card when they lack a FensaRixId.
 * The two anonymous-configuration methods are public and can also be called on their own.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.FensaRixClientRepository;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.Services.Transactions
{
    [Transient(typeof(ITransactionsWorkerService))]
    public class TransactionsWorkerService : ITransactionsWorkerService
    {
        private readonly IFensaRixClientRepository _fensaRixClientRepository;

        private readonly ILogger<TransactionsWorkerService> _logger;

        public TransactionsWorkerService(IFensaRixClientRepository fensaRixClientRepository)
        {
            _fensaRixClientRepository = fensaRixClientRepository;
            _logger = LogHost.GetLogger<TransactionsWorkerService>();
        }

        public async Task<IPluginOrder> RecreatePluginOrder(IOrder order, Transaction transaction)
        {
            var pluginOrder = new PluginOrder(order.Id)
            {
                GiftCard = transaction.GiftCard,
            };

            if (transaction.Client != null)
            {
                // Awaited without ConfigureAwait(false), so the continuation resumes on the
                // captured context.
                await SetClientForOrder(transaction.Client, pluginOrder);
            }

            return pluginOrder;
        }

        public async Task SetClientForOrder(Client transactionClient, IPluginOrder pluginOrder)
        {
            // Only EntityNotFoundException, or an exception whose message contains the fixed
            // card-not-found text, is caught; any other failure propagates to the caller.
            try
            {
                if (IsFensaRixClient(transactionClient))
                {
                    pluginOrder.Client = await _fensaRixClientRepository.Get(transactionClient.FrontId, pluginOrder.GetFrontOrder().Id)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception e) when (e is EntityNotFoundException || e.Message.Contains("Карта не найдена"))
            {
                _logger.LogError(e, "Cannot get FensaRix guest info");
                // The failed lookup assigned nothing, so this clears only the client and gift card
                // already on the order that lack a FensaRixId.
                ConfigureAnonymousOrder(pluginOrder);
            }
        }

        private static bool IsFensaRixClient(Client transactionClient)
        {
            // A FensaRixId of 0 marks a client unknown to the loyalty system; such clients are
            // never looked up.
            return transactionClient.FensaRixId != 0;
        }

        private void ConfigureAnonymousOrder(IPluginOrder pluginOrder)
        {
            ConfigureAnonymousClient(pluginOrder);
            ConfigureAnonymousGiftCard(pluginOrder);
        }

        public void ConfigureAnonymousClient(IPluginOrder pluginOrder)
        {
            var client = pluginOrder.Client;
            // A client with a non-zero FensaRixId is kept; otherwise its name, card and main phone
            // are logged before it is dropped.
            if (client != null && client.FensaRixId == 0)
            {
                _logger.LogInformation("Client has no FensaRixId, will be set to null:\n" +
                                            $"Client '{client.FullName}', Card '{client.CardNumber}', Phone '{client.Phones.FirstOrDefault(x => x.IsMain)?.Value}'");
                pluginOrder.Client = null;
            }
        }
        public void ConfigureAnonymousGiftCard(IPluginOrder pluginOrder)
        {
            var giftCard = pluginOrder.GiftCard;
            // Same rule as for the client: only a gift card with FensaRixId 0 is removed.
            if (giftCard != null && giftCard.FensaRixId == 0)
            {
                _logger.LogInformation("GiftCard has no FensaRixId, will be set to null:\n" +
                                            $"GiftCard '{giftCard.FullName}'");
                pluginOrder.GiftCard = null;
            }
        }
    }
}
