using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using FensaRix.Infrastructure.Extensions;
using Resto.Front.Api;
using IIikoOrder = Resto.Front.Api.Data.Orders.IOrder;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Параметры запроса на добавление скидки на заказ
/// </summary>
public class GetDiscountRequest
{
    /// <summary>
    /// Id организации
    /// </summary>
    public Guid OrganizationId { get; set; }

    /// <summary>
    /// Id родительского заказа
    /// </summary>
    public Guid ParentOrderId { get; set; }

    /// <summary>
    /// Id заказа
    /// </summary>
    public Guid OrderId { get; set; }

    /// <summary>
    /// Id клиента
    /// </summary>
    public int ClientId { get; set; }

    /// <summary>
    /// Номер заказа
    /// </summary>
    public int OrderNumber { get; set; }

    /// <summary>
    /// Сумма заказа
    /// </summary>
    public decimal OrderSum { get; set; }

    /// <summary>
    /// Сумма заказа со скидкой
    /// </summary>
    public decimal OrderSumWithDiscount { get; set; }

    /// <summary>
    /// Позиции в заказе
    /// </summary>
    [JsonProperty("Order")]
    public IReadOnlyList<OrderItem> Order { get; set; }

    /// <summary>
    /// Создать объект GetDiscountRequest
    /// </summary>
    /// <param name="iikoOrder">Заказ</param>
    /// <param name="clientId">Id клиента</param>
    public GetDiscountRequest(IIikoOrder iikoOrder, int clientId)
    {
        // Both constructors take the organization id from the host terminals group, not from the
        // order. ParentOrderId and OrderId get the same order id.
        OrganizationId = PluginContext.Operations.GetHostTerminalsGroup().Id;
        ParentOrderId = iikoOrder.Id;
        ClientId = clientId;

        OrderId = iikoOrder.Id;
        OrderNumber = iikoOrder.Number;
        // FullSum is the sum before discounts and ResultSum the sum after them, so the gap between
        // these two fields is the discount already applied.
        OrderSum = iikoOrder.FullSum;
        OrderSumWithDiscount = iikoOrder.ResultSum;
        Order = iikoOrder.GetOrderItemsForRequest();
    }

    /// <summary>
    /// Создать объект GetDiscountRequest
    /// </summary>
    /// <param name="iikoOrder">Заказ</param>
    /// <param name="orderItems">Позиции заказа</param>
    /// <param name="clientId">Id клиента</param>
    public GetDiscountRequest(IIikoOrder iikoOrder, IEnumerable<OrderItemEntity> orderItems, int clientId)
    {
        OrganizationId = PluginContext.Operations.GetHostTerminalsGroup().Id;
        ParentOrderId = iikoOrder.Id;
        ClientId = clientId;

        OrderId = iikoOrder.Id;
        OrderNumber = iikoOrder.Number;
        // Both totals come from the given items only, not the whole order. For example, items 2 ×
        // 100 and 1 × 50 give OrderSum 250. A category-less product gets an empty CategoryName.
        // PriceWithDiscount is ResultSum / Amount, e.g. 90 / 2 = 45, so an item with Amount 0
        // throws DivideByZeroException.
        OrderSum = orderItems.Sum(x => x.Price * x.Amount);
        OrderSumWithDiscount = orderItems.Sum(x => x.ResultSum);
        Order = orderItems.Select(x => new OrderItem
        {
            ProductId = x.Product.Id,
            ProductName = x.Product.Name,
            CategoryId = x.Product.Category?.Id,
            CategoryName = x.Product.Category?.Name ?? string.Empty,
            Price = x.Price.RoundUp(3),
            PriceWithDiscount = (x.ResultSum / x.Amount).RoundUp(3),
            Amount = x.Amount
        }).ToList();
    }
}
