/*
 * Strategy for an order with no client. It shows a client input dialog, fetches guest info for
 * that input and attaches a client to the order. It reuses a client found by card number or
 * creates a new one, and marks the client as checked in from the payment screen.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Client;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.UI;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Search;

namespace FensaRix.Infrastructure.PaymentProcessors.Helpers.Strategies
{
    public class OrderWithoutClientStrategy : GuestInfoStrategyBase
    {
        public OrderWithoutClientStrategy(IPluginOrder pluginOrder, IFensaRixRepository fensaRixRepository) : base(pluginOrder, fensaRixRepository)
        {
        }

        protected override ILogger Logger => LogHost.GetLogger<OrderWithoutClientStrategy>();

        protected override async Task<GuestInfo> PrepareInfo()
        {
            // For an order already in Bill status, the admin PIN dialog is shown before the client
            // input dialog.
            if (PluginOrder.GetFrontOrder().Status == OrderStatus.Bill)
            {
                ViewManagerController.ShowAdminPinDialogForOrderInBillStatus(PluginOrder.GetFrontOrder());
            }

            var clientInput = ViewManagerController.ShowClientInputDialog();
            ViewManagerController.Manager.ChangeProgressBarMessage(Translate.WillRecieveTheGuestData);
            var guestInfo = await FensaRixRepository.GetGuestInfoAsync(clientInput.ToGuestInfoRequest(), PluginOrder.GetFrontOrder().Id).ConfigureAwait(false);

            // Searches by the card number the repository returned, using StartsWithOrEquals on the
            // card track. When several clients match, the first is taken, and that can be one
            // whose track only begins with that number.
            IClient client = PluginContext.Operations.SearchClients(Constants.GodCredentials, guestInfo.CardNumber, SearchType.StartsWithOrEquals, ClientFields.CardTrack).FirstOrDefault();
            if (client is null)
            {
                Logger.LogInformation("Guest not found in Brd, will create new.");
                var clientInfo = ClientInfoAdapter.Convert(guestInfo);
                // The service comes from Program.Services at call time, because Create builds this
                // strategy with new rather than through the container.
                PluginOrder.Client = Program.Services.GetRequiredService<IClientService>().CreatePluginClient(clientInfo);
                PluginOrder.Client.UpdateGuestInfo(guestInfo);
            }
            else
            {
                Logger.LogInformation("Guest found in Brd. Name: '{Name}', CardNumber: '{CardNumber}', Phone: '{Phone}'", client.Name, client.CardNumber, client.Phones?.FirstOrDefault()?.Value);
                PluginOrder.Client = new PluginClient(client, guestInfo);
            }

            // Set after both branches, so the client is marked whether it was found or created.
            PluginOrder.Client.IsCheckinedFromPaymentScreen = true;
            
            return guestInfo;
        }
    }
}
