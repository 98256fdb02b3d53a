/*
 * Attaches a gift-card top-up to a plugin order. The entry point that takes the operation service
 * first looks up the first active payment type of the top-up processor. If there is none it
 * returns without changing anything; otherwise it posts a reminder notification and calls the
 * second overload. That overload asks the cashier for certificate input and fetches guest info for
 * the front order. It then fetches a discount for the returned client, stores a new GiftCard on
 * the order, and adds or replaces a zero-amount top-up payment item. The discount call depends on
 * the guest lookup's ClientId, so the two calls must run in this order.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.PaymentProcessors;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.UI;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace FensaRix.Domain.Services.TopUp
{
    [Transient(typeof(ITopUpService))]
    public class TopUpService : ITopUpService
    {
        private readonly IFensaRixRepository _fensaRixRepository;

        public TopUpService(IFensaRixRepository fensaRixRepository)
        {
            _fensaRixRepository = fensaRixRepository;
        }

        public async Task AddTopUp(IPluginOrder pluginOrder, IOperationService operationService, IViewManager viewManager)
        {
            // This is null when the top-up processor has no active payment type. In that case no
            // message is shown and the order is untouched.
            var paymentType = GetTopUpPaymentType(operationService);

            if (paymentType is null)
            {
                return;
            }

            operationService.AddNotificationMessage(
                Translate.RememberToAddAppropraitePayment, PluginInfo.Name);

            await AddTopUp(
                    pluginOrder,
                    paymentType,
                    new ViewManagerController(viewManager))
                .ConfigureAwait(false);
        }

        private static IPaymentType GetTopUpPaymentType(IOperationService operationService)
        {
            // The processor is resolved from the static service provider at call time.
            // GetRequiredService throws if it is not registered.
            var processor = Program.Services.GetRequiredService<GiftCardTopUpPaymentProcessor>();
            // If several payment types are active, the first one wins; if none are, the result is
            // null.
            return operationService.GetActivePaymentTypes(processor).FirstOrDefault();
        }

        public async Task AddTopUp(IPluginOrder pluginOrder, IPaymentType paymentType,
            ViewManagerController viewManagerController)
        {
            var clientInput = viewManagerController.ShowGiftCertificateInputDialog();

            viewManagerController.Manager
                .ChangeProgressBarMessage(Translate.WillRecieveGiftCardData);

            // The lookup is keyed by the cashier's input and by the id of the underlying front
            // order.
            var giftCardInfo = await _fensaRixRepository
                .GetGuestInfoAsync(clientInput.ToGuestInfoRequest(), pluginOrder.GetFrontOrder().Id)
                .ConfigureAwait(false);

            // This is reached only after the lookup returns. A repository exception skips the
            // notification and leaves the order's gift card and payment items unchanged.
            PluginContext.Operations
                .AddNotificationMessage(Translate.GiftCertificateFoundOnSystem, PluginInfo.Name);
            
            // Needs giftCardInfo.ClientId, so it must follow the guest lookup.
            var discountResult = await _fensaRixRepository
                .GetDiscountAsync(pluginOrder.GetFrontOrder(), giftCardInfo.ClientId);
            
            // Replaces any gift card already on the order with one built from both lookup results.
            pluginOrder.GiftCard = new GiftCard(giftCardInfo, discountResult);

            // The item starts with a zero amount and the payment type found earlier.
            pluginOrder.PaymentItems.AddOrReplace(new TopUpPaymentItem(decimal.Zero, paymentType));
        }
    }
}
