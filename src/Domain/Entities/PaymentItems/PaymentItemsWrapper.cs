/*
 * Keeps the plugin's payment items and reconciles them with the front order. AddOrReplace holds
 * one item per payment type id. UpdateItems first adopts plugin-typed payments found on the order,
 * then drops items whose type is no longer paid there and copies sums that were changed there.
 * GetAll returns the live list as read-only, so callers see later changes.
 */
using Microsoft.Extensions.Logging;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Generic;
using System.Linq;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.PaymentProcessors;

namespace FensaRix.Domain.Entities.PaymentItems;

public class PaymentItemsWrapper
{
    private List<PaymentItem> PaymentItems { get; }

    public IReadOnlyList<PaymentItem> GetAll()
    {
        return PaymentItems;
    }

    private static ILogger Logger => LogHost.GetLogger<PaymentItemsWrapper>();

    public PaymentItemsWrapper()
    {
        PaymentItems = new List<PaymentItem>();
    }

    public PaymentItemsWrapper(IEnumerable<PaymentItem> initialItems)
    {
        PaymentItems = initialItems.ToList();
    }

    public void AddOrReplace(PaymentItem paymentItem)
    {
        var foundPaymentItem = PaymentItems.FirstOrDefault(x => x.PaymentType.Id == paymentItem.PaymentType.Id);
        if (foundPaymentItem is null)
        {
            PaymentItems.Add(paymentItem);
        }
        else
        {
            // An existing item of the same type keeps its instance and subclass; only its sum is
            // overwritten.
            foundPaymentItem.Sum = paymentItem.Sum;
        }
    }

    public bool TryRemove(Guid paymentTypeId)
    {
        var foundPaymentItem = PaymentItems.FirstOrDefault(x => x.PaymentType.Id == paymentTypeId);
        if (foundPaymentItem is null)
        {
            return false;
        }

        PaymentItems.Remove(foundPaymentItem);
        return true;
    }

    public void UpdateItems(IOrder iikoOrder)
    {
        var itemsToRemove = new List<PaymentItem>();

        // Adopts plugin-typed payments entered on the front before reconciling, so they are
        // tracked from now on.
        AddPluginPaymentItemsFromOrder(iikoOrder);

        // Removal is deferred through itemsToRemove because a List cannot be modified while it is
        // being enumerated.
        foreach (var paymentItem in PaymentItems)
        {
            if (!paymentItem.CheckExistsOnFrontOrder(iikoOrder, out var frontPaymentItem))
            {
                itemsToRemove.Add(paymentItem);
            }
            else if (paymentItem.Sum != frontPaymentItem.Sum)
            {
                using (Logger.BeginScope(iikoOrder.GetScopeName()))
                {
                    Logger.LogInformation($"Payment item '{frontPaymentItem.Type.Name}' manually changed from '{paymentItem.Sum}' to '{frontPaymentItem.Sum}'");
                }
                paymentItem.Update(frontPaymentItem);
            }
        }

        if (itemsToRemove.Any())
        {
            DeleteItems(itemsToRemove);
        }
    }

    private void AddPluginPaymentItemsFromOrder(IOrder iikoOrder)
    {
        var pluginBonusPaymentType = FensaRixPaymentProcessor.TryFindPaymentType();
        var pluginDepositPaymentTypes = GiftCardPaymentProcessor.FindAllPaymentTypes();
            
        var pluginPaymentItemsFromOrder = iikoOrder.Payments
        .Where(paymentItem => paymentItem.Type.Id == pluginBonusPaymentType?.Id || pluginDepositPaymentTypes
            .Any(depositType => paymentItem.Type.Id == depositType.Id))
        .Where(paymentItem => PaymentItems.All(x => x.PaymentType.Id != paymentItem.Type.Id));

        if (pluginPaymentItemsFromOrder.Any())
        {
            PaymentItems.AddRange(pluginPaymentItemsFromOrder.Select(paymentItem => 
                paymentItem.Type.Id == pluginBonusPaymentType?.Id ?
                    (PaymentItem)new BonusPaymentItem(paymentItem.Sum, paymentItem.Type) : 
                    new DepositPaymentItem(paymentItem.Sum, paymentItem.Type)));
        }
    }

    private void DeleteItems(IEnumerable<PaymentItem> range)
    {
        foreach (var item in range)
        {
            PaymentItems.Remove(item);
        }
    }
}
