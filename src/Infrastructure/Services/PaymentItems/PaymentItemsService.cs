/*
 * Converts an order discount into a bonus payment on the same order. The front-discount path
 * checks that the discount is applied and reads the bonuses already stored in the order's loyalty
 * data. It then deletes the discount, which gives its sum, and refreshes guest info so it can
 * check the sum against the client's bonus limit. If the sum is within the limit, it adds the
 * payment. The other path refreshes guest info first and adds a payment only for a positive
 * bonus-type loyalty discount. Both paths pass the discount sum plus the stored bonuses as the
 * third amount.
 */
using FensaRix.Domain.Entities.Client;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.LoyaltyDataRepository;
using FensaRix.Infrastructure.Repositories.PaymentItems;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using Resto.Front.Api;
using System;

namespace FensaRix.Infrastructure.Services.PaymentItems
{
    [Transient(typeof(IPaymentItemsService))]
    public class PaymentItemsService : IPaymentItemsService
    {
        private readonly IPaymentItemsRepository _paymentItemsRepository;
        private readonly ILoyaltyDataRepository _loyaltyDataRepository;
        private readonly IFensaRixRepository _fensaRixRepository;
        
        private readonly ILogger<PaymentItemsService> _logger;

        public PaymentItemsService(IPaymentItemsRepository paymentItemsRepository, ILoyaltyDataRepository loyaltyDataRepository,
            IFensaRixRepository fensaRixRepository)
        {
            _paymentItemsRepository = paymentItemsRepository;
            _loyaltyDataRepository = loyaltyDataRepository;
            _fensaRixRepository = fensaRixRepository;

            _logger = LogHost.GetLogger<PaymentItemsService>();
        }

        /// <summary>
        /// Returns false without touching the order when no discount with this id is applied, and
        /// true only after the bonus payment has been added.
        /// </summary>
        public bool TryConvertFrontDiscountToBonusPayment(IPluginOrder pluginOrder, Guid discountId, IOperationService operationService)
        {
            if (pluginOrder.TryGetAppliedDiscount(discountId) == null)
            {
                return false;
            }
           
            // The bonuses value from the order's loyalty data is added to the discount sum to form
            // the third amount passed to AddFensaRixPayment.
            var lastOrdersSum = _loyaltyDataRepository.GetLoyaltyDataForOrder(pluginOrder.GetFrontOrder(), operationService).bonuses;
            // The sum returned by deleting the discount becomes the payment amount, so deletion
            // has to run before the payment is built.
            var discountSum = _paymentItemsRepository.DeleteDiscount(pluginOrder, discountId, operationService);
            
            //Get client limit to exclude order canceling after payment addition.
            _fensaRixRepository.GetGuestInfoAndDiscountWithUpdates(pluginOrder).GetAwaiter().GetResult();
            // When Client is null, the lifted comparison with a null limit is false and the
            // payment is still added; example: discountSum 300 with limit 200 gives a warning and
            // false, while limit 500 goes on.
            if (discountSum > pluginOrder.Client?.Loyalty.Balance.Bonus.Limit)
            {
                operationService.AddWarningMessage($"{string.Format(Translate.DiscountCantBeConvertedIntoBonuses, discountSum, pluginOrder.Client.Loyalty.Balance.Bonus.Limit)}.", PluginInfo.Name);
                return false;
            }
            // Example: discountSum 300 and lastOrdersSum 120 pass 300, 300 and 420.
            _paymentItemsRepository.AddFensaRixPayment(pluginOrder, discountSum, discountSum, discountSum + lastOrdersSum, operationService);
            return true;
        }
        
        public void TryConvertFensaRixDiscountToBonusPayment(IPluginOrder pluginOrder, IOperationService operationService)
        {
            _fensaRixRepository.GetGuestInfoAndDiscountWithUpdates(pluginOrder).GetAwaiter().GetResult();
            var client = pluginOrder.Client;
            // The property pattern returns early when the client or its Loyalty is null, the type
            // is not BonusDiscount, or DiscountSum is zero or negative.
            if (client?.Loyalty is not { DiscountType: DiscountType.BonusDiscount, DiscountSum: > 0 })
            {
                return;
            }
            _logger.LogInformation($"Discount amount {client.Loyalty.DiscountSum}");
            
            var discountSum = client.Loyalty.DiscountSum;
            // Example: DiscountSum 150 and stored bonuses 50 give netOrderSumBefore 200.
            var netOrderSumBefore = discountSum + _loyaltyDataRepository.GetLoyaltyDataForOrder(pluginOrder.GetFrontOrder(), operationService).bonuses;
            _paymentItemsRepository.AddFensaRixPayment(pluginOrder, discountSum, discountSum, netOrderSumBefore, operationService);
            operationService.AddNotificationMessage($"{string.Format(Translate.DiscountAppliedForGuest, client.FullName)} {client.Loyalty.DiscountSum.GetSumWithCurrencySymbol()}.", PluginInfo.Name);
        }
    }
}
