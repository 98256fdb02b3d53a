/*
 * Wraps a front order by id and fetches the live order from the plugin context on every call
 * instead of caching it. Alongside the order it tracks the plugin's client, its gift card and a
 * list of plugin payment items. From these it reports whether the order tops up a deposit and
 * computes the sum still to pay. The constructor syncs the client at once, and UpdateClient can be
 * called again to follow changes to the order's customer.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Domain.Entities.Order;

public class PluginOrder : IPluginOrder
{
    private readonly Guid _id;
    
    /// <summary>
    /// The logger and configuration are resolved on every access, so configuration values picked up
    /// by the options monitor apply without rebuilding the order.
    /// </summary>
    private static ILogger Logger => LogHost.GetLogger<PluginOrder>();

    private static Configuration Configuration =>
        Program.Services.GetRequiredService<IOptionsMonitor<Configuration>>().CurrentValue;

    public IPluginClient Client { get; set; }
    public IGiftCard GiftCard { get; set; }

    public PaymentItemsWrapper PaymentItems { get; init; } = new();

    public PluginOrder(Guid orderId)
    {
        _id = orderId;
        UpdateClient();
    }

    public IOrder GetFrontOrder()
    {
        return PluginContext.Operations.GetOrderById(_id);
    }

    public IAppliedDiscountItem TryGetAppliedDiscount(Guid discountId)
    {
        // Returns null when no applied discount has a discount type with this id.
        return GetFrontOrder().AppliedDiscounts.FirstOrDefault(x => x.Discount.DiscountType.Id == discountId);
    }

    public bool HasTopUpDeposit()
    {
        return PaymentItems.GetAll().OfType<TopUpPaymentItem>().Any() || HasGiftCertificatesDishes();
    }

    public bool HasGiftCertificatesDishes()
    {
        // Only product items are compared, by product number against each configured SKU; an empty
        // SKU list gives false.
        return Configuration.GiftDishesSKUs.Any(sku => GetFrontOrder().Items.OfType<IOrderProductItem>().Any(item => item.Product.Number == sku));
    }

    public decimal GetLeftToPaySum()
    {
        // Internal payment types are left out. Example: ResultSum 1000, with an external payment
        // of 300 and an internal one of 200, leaves 700 to pay.
        var paidSum = GetFrontOrder().Payments
            .Where(x => x.Type.Kind != PaymentTypeKind.Internal)
            .Sum(x => x.Sum);
        return GetFrontOrder().ResultSum - paidSum;
    }

    public string GetScopeName()
    {
        return GetFrontOrder().GetScopeName();
    }

    public void UpdateClient()
    {
        var frontOrder = GetFrontOrder();
        switch (frontOrder)
        {
            case IDeliveryOrder deliveryOrder:
                UpdateClientForDeliveryOrder(deliveryOrder);
                break;
            default:
                UpdateClientForNonDeliveryOrder(frontOrder);
                break;
        }
    }

    private void UpdateClientForDeliveryOrder(IDeliveryOrder deliveryOrder)
    {
        // A new PluginClient is created only when the delivery client's id differs from the
        // current one. A delivery order with no client keeps the previous client.
        if (deliveryOrder.Client != null && deliveryOrder.Client.Id != Client?.FrontId)
        {
            Client = new PluginClient(deliveryOrder.Client);
        }
    }

    private void UpdateClientForNonDeliveryOrder(IOrder frontOrder)
    {
        if (frontOrder.CustomerIds.Any())
        {
            var customerId = frontOrder.CustomerIds.FirstOrDefault();
            if (customerId != Client?.FrontId)
            {
                SetNewClient(frontOrder);
            }

            if (Client != null)
            {
                // Once the order has its own customer, the payment-screen check-in mark is
                // cleared.
                Client.IsCheckinedFromPaymentScreen = false;
            }
        }
        else if (!(Client?.IsCheckinedFromPaymentScreen ?? false))
        {
            Client = null;
        }
    }

    private void SetNewClient(IOrder frontOrder)
    {
        var frontClient = PluginContext.Operations.GetClientById(frontOrder.CustomerIds.First());
        Logger.LogInformation(
            $"Front customer count: ({frontOrder.CustomerIds.Count}), first is: '{frontClient.Name} {frontClient.Surname}'");
        Client = new PluginClient(frontClient);
    }
}
