/*
 * Flattens an order into the list of line items sent in requests. Deleted root items are skipped.
 * Products come first, each followed by its modifiers, then services, then compound items with
 * their components and modifiers. Prices pass through RoundUp(3), and PriceWithDiscount is a
 * per-unit price: the line's ResultSum divided by its amount.
 */
using System.Collections.Generic;
using System.Linq;
using FensaRix.Domain.Entities;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Extensions;

public static class OrderExtensions
{
    /// <summary>
    /// Label for a logging or tracing scope in the form "#number (id)", or empty for a null order.
    /// </summary>
    public static string GetScopeName(this IOrder order)
    {
        if (order == null)
            return string.Empty;

        return $"#{order.Number} ({order.Id})";
    }

    public static IReadOnlyList<OrderItem> GetOrderItemsForRequest(this IOrder order)
    {
        var orderItems = new List<OrderItem>();
        var notDeletedOrderItems = order.Items.Where(x => !x.Deleted).ToList();

        AddOrderProductItems(notDeletedOrderItems, orderItems);
        AddOrderServiceItems(notDeletedOrderItems, orderItems);
        AddOrderCompoundItems(notDeletedOrderItems, orderItems);

        return orderItems;
    }
    
    private static void AddOrderProductItems(List<IOrderRootItem> notDeletedOrderItems,
        List<OrderItem> orderItems)
    {
        foreach (var orderProductItem in notDeletedOrderItems.OfType<IOrderProductItem>())
        {
            // For example, Amount 2 with ResultSum 180 gives a PriceWithDiscount of 90. A zero
            // Amount makes this decimal division throw DivideByZeroException.
            orderItems.Add(new OrderItem
            {
                ProductId = orderProductItem.Product.Id,
                ProductName = orderProductItem.Product.Name,
                CategoryId = orderProductItem.Product.Category?.Id,
                CategoryName = orderProductItem.Product.Category?.Name ?? string.Empty,
                Price = orderProductItem.Price.RoundUp(3),
                PriceWithDiscount = (orderProductItem.ResultSum / orderProductItem.Amount).RoundUp(3),
                Amount = orderProductItem.Amount
            });

            // Null or empty modifier lists are skipped.
            if (orderProductItem.AssignedModifiers?.Count > 0)
                AddOrderModifierItems(orderProductItem.AssignedModifiers, orderItems);
        }
    }

    private static void AddOrderServiceItems(List<IOrderRootItem> notDeletedOrderItems,
        List<OrderItem> orderItems)
    {
        foreach (var orderServiceItem in notDeletedOrderItems.OfType<IOrderServiceItem>())
        {
            // A service line always counts as one unit, so its whole ResultSum is the discounted
            // price.
            orderItems.Add(new OrderItem
            {
                CategoryName = orderServiceItem.Service.Category?.Name ?? string.Empty,
                CategoryId = orderServiceItem.Service.Category?.Id,
                ProductId = orderServiceItem.Service.Id,
                ProductName = orderServiceItem.Service.Name,
                Amount = decimal.One,
                Price = orderServiceItem.Cost.RoundUp(3),
                PriceWithDiscount = orderServiceItem.ResultSum.RoundUp(3),
            });
        }
    }

    private static void AddOrderCompoundItems(
        List<IOrderRootItem> notDeletedOrderItems,
        List<OrderItem> orderItems)
    {
        foreach (var orderCompoundItem in notDeletedOrderItems.OfType<IOrderCompoundItem>())
        {
            // When there is a second half, the amount is split between the two halves. Amount 1
            // gives 0.5 to each, and a half with ResultSum 300 then gets a PriceWithDiscount of
            // 600.
            var amount = orderCompoundItem.SecondaryComponent == null
                ? orderCompoundItem.Amount
                : orderCompoundItem.Amount / 2;

            ProcessOrderCompoundItemComponent(orderCompoundItem.PrimaryComponent, orderItems, amount);
            // A missing secondary component is ignored by the null check in the called method.
            ProcessOrderCompoundItemComponent(orderCompoundItem.SecondaryComponent, orderItems, amount);

            // Common modifiers are added once per compound item, after both components.
            AddOrderModifierItems(orderCompoundItem.CommonModifiers, orderItems);
        }
    }

    private static void ProcessOrderCompoundItemComponent(
        IOrderCompoundItemComponent? component,
        List<OrderItem> orderItems,
        decimal amount)
    {
        if (component == null)
            return;

        orderItems.Add(new OrderItem
        {
            ProductId = component.Product.Id,
            ProductName = component.Product.Name,
            CategoryId = component.Product.Category?.Id,
            CategoryName = component.Product.Category?.Name ?? string.Empty,
            Price = component.Price.RoundUp(3),
            PriceWithDiscount = (component.ResultSum / amount).RoundUp(3),
            Amount = amount
        });

        // Each component's own modifiers directly follow that component in the output.
        AddOrderModifierItems(component.Modifiers, orderItems);
    }

    private static void AddOrderModifierItems(
        IReadOnlyList<IOrderModifierItem> modifiers,
        List<OrderItem> orderItems)
    {
        // Deleted modifiers are dropped here, in addition to the deleted root items the callers
        // filter out.
        foreach (var orderModifierItem in modifiers.Where(m => !m.Deleted))
        {
            // Both Cost and ResultSum are divided by Amount, so both prices are per unit, as for
            // products.
            orderItems.Add(new OrderItem
            {
                ProductId = orderModifierItem.Product.Id,
                ProductName = orderModifierItem.Product.Name,
                CategoryId = orderModifierItem.Product.Category?.Id,
                CategoryName =
                    orderModifierItem.Product.Category?.Name ?? string.Empty,
                Price =
                    (orderModifierItem.Cost / orderModifierItem.Amount).RoundUp(3),
                PriceWithDiscount =
                    (orderModifierItem.ResultSum / orderModifierItem.Amount)
                    .RoundUp(3),
                Amount = orderModifierItem.Amount
            });
        }
    }
}
