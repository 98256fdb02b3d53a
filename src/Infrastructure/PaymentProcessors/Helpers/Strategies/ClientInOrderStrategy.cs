/*
 * Strategy for an order that already has a client: it fetches that client's guest data from the
 * repository and writes it back onto the same client.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Resources;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.PaymentProcessors.Helpers.Strategies
{
    public class ClientInOrderStrategy : GuestInfoStrategyBase
    {
        public ClientInOrderStrategy(IPluginOrder pluginOrder, IFensaRixRepository fensaRixRepository) : base(pluginOrder, fensaRixRepository)
        {
        }

        /// <summary>
        /// Resolved through LogHost on every access rather than kept in a field.
        /// </summary>
        protected override ILogger Logger => LogHost.GetLogger<ClientInOrderStrategy>();

        protected override async Task<GuestInfo> PrepareInfo()
        {
            // Create picks this strategy only when Client is set, so this check matters only for
            // code that builds the strategy directly for an order without one.
            var client = PluginOrder.Client ?? throw new InvalidOperationException("Client is null. Selected wrong strategy");
            Logger.LogInformation($"Brd client '{client.FullName} with cardNumber='{client.CardNumber}', phone='{client.Phones.FirstOrDefault()?.Value}'");
            ViewManagerController.Manager.ChangeProgressBarMessage(Translate.LookingForGuest);
            // The request carries the front order's Id as well as the client.
            var guestInfo = await FensaRixRepository.GetGuestInfoAsync(client, PluginOrder.GetFrontOrder().Id).ConfigureAwait(false);
            
            client.UpdateGuestInfo(guestInfo);
            return guestInfo;
        }
    }
}
