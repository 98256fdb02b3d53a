/*
 * Turns discounts on a plugin order into bonus payments. The variant that takes a discount id
 * reports success as a bool; the FensaRix variant returns nothing.
 */
using System;
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Services.PaymentItems
{
    public interface IPaymentItemsService
    {
        bool TryConvertFrontDiscountToBonusPayment(IPluginOrder pluginOrder, Guid discountId, IOperationService operationService);
        void TryConvertFensaRixDiscountToBonusPayment(IPluginOrder pluginOrder, IOperationService operationService);
    }
}
