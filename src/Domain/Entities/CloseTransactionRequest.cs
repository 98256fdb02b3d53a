/*
 * Builds the payload that describes a paid order, filling it from the front order, the plugin
 * order and a discount result. The constructor first copies the order's ids, number, sums, items
 * and payment time. It then runs three adjusting steps in a fixed order. First, payment items
 * write their write-off sums into this object and a configured discount may replace the bonus
 * write-off. Next, the client's loyalty discount may override the discounted sum. Last, a gift
 * card may replace the deposit client id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities;

public class CloseTransactionRequest
{
    public Guid OrganizationId { get; set; }
    public Guid ParentOrderId { get; set; }
    public Guid OrderId { get; set; }
    public int ClientId { get; set; }
    public int DepositClientId { get; set; }
    public Guid DiscountId { get; set; }
    public int OrderNumber { get; set; }
    public string OrderDate { get; set; }
    public decimal OrderSum { get; set; }
    public decimal OrderSumWithDiscount { get; set; }
    public decimal BonusWriteOff { get; set; }
    public decimal DepositWriteOff { get; set; }

    /// <summary>
    /// Newtonsoft serializes this list under the JSON name "Order" rather than the property name.
    /// </summary>
    [JsonProperty("Order")]
    public IReadOnlyList<OrderItem> OrderItems { get; set; }

    public CloseTransactionRequest(IPluginOrder pluginOrder, int clientId, DiscountResult discountResponse)
    {
        var frontOrder = pluginOrder.GetFrontOrder();

        OrganizationId = PluginContext.Operations.GetHostTerminalsGroup().Id;
        ParentOrderId = frontOrder.Id;
        OrderId = frontOrder.Id;
        OrderNumber = frontOrder.Number;
        OrderDate = GetPaymentDate(frontOrder);
        ClientId = clientId;
        // These are defaults: SetDiscount and SetDepositClientId below may replace DiscountId and
        // DepositClientId, so they must run after these assignments.
        DiscountId = Guid.Empty;
        DepositClientId = clientId;
        OrderSum = frontOrder.FullSum;
        OrderSumWithDiscount = frontOrder.ResultSum;
        OrderItems = frontOrder.GetOrderItemsForRequest();

        // The discount result is passed down to the payment items and to the bonus conversion,
        // where its MaxBonus caps the converted sum.
        SetWriteOffSum(pluginOrder, discountResponse);
        SetDiscount(pluginOrder, frontOrder);
        SetDepositClientId(pluginOrder);
    }

    private void SetWriteOffSum(IPluginOrder pluginOrder, DiscountResult discountResponse)
    {
        // Refreshes the payment items from the current front order before they are read, so the
        // write-offs reflect its latest payments.
        pluginOrder.PaymentItems.UpdateItems(pluginOrder.GetFrontOrder());
        var hasTopUps = pluginOrder.PaymentItems
            .GetAll()
            .OfType<TopUpPaymentItem>()
            .Any();
        
        // If any top-up item is present, no payment item sets its write-off, so both write-offs
        // stay 0 unless the conversion below sets BonusWriteOff.
        if (!hasTopUps)
            foreach (var paymentItem in pluginOrder.PaymentItems.GetAll())
            {
                paymentItem.SetWriteOffSumForRequest(this, discountResponse);
            }
        
        TryConvertPhDiscountIntoBonuses(pluginOrder, discountResponse);
    }

    private void TryConvertPhDiscountIntoBonuses(IPluginOrder pluginOrder, DiscountResult discountResponse)
    {
        var id = Program.Services
            .GetRequiredService<IOptionsMonitor<Configuration>>()
            .CurrentValue
            .DeliveriesDiscountId;

        // Skipped when the configured discount id is Guid.Empty or the order has no client.
        if (id == Guid.Empty || pluginOrder.Client == null)
            return;
        
        var phDiscount = pluginOrder.TryGetAppliedDiscount(id);
        
        var discountSum = phDiscount?.DiscountSum;
        // Example: an applied discount of 150 with MaxBonus 200 sets BonusWriteOff to 150,
        // replacing whatever the payment items wrote. With MaxBonus 100, or a null result (treated
        // as 0), the value is left alone.
        if (discountSum != null && discountSum <= (discountResponse?.MaxBonus ?? 0))
            BonusWriteOff = discountSum.Value;
    }

    private void SetDiscount(IPluginOrder pluginOrder, IOrder frontOrder)
    {
        if (pluginOrder.Client == null)
            return;
        
        DiscountId = pluginOrder.Client.Loyalty.FrontDiscountId;
        // Example: FullSum 1000 and loyalty DiscountSum 150 give 850. A DiscountSum of 0 or less
        // keeps the front order's ResultSum.
        OrderSumWithDiscount = pluginOrder.Client.Loyalty.DiscountSum > 0 ?
            frontOrder.FullSum - pluginOrder.Client.Loyalty.DiscountSum :
            OrderSumWithDiscount;
    }

    private void SetDepositClientId(IPluginOrder pluginOrder)
    {
        if (pluginOrder.GiftCard != null)
            DepositClientId = pluginOrder.GiftCard.FensaRixId;
    }
    
    private static string GetPaymentDate(IOrder order)
    {
        // Delivery orders use their bill time and other orders their close time. A missing time
        // throws, so the constructor fails for an order without one.
        var time = order is IDeliveryOrder deliveryOrder ? deliveryOrder.BillTime : order.CloseTime;

        if (time == null)
            throw new InvalidOperationException("Order contains no payment time");

        // Uses a fixed year-month-day layout with a 24-hour clock.
        return time.Value.ToString("yyyy-MM-dd HH:mm:ss");
    }
}
