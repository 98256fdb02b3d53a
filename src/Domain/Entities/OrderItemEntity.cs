using System.Linq;
using FensaRix.Infrastructure.Configurations;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Entity позиции заказа
/// </summary>
public record OrderItemEntity
{
    /// <summary>
    /// Продукт
    /// </summary>
    public IProduct Product { get; set; }
    
    /// <summary>
    /// ResultSum
    /// </summary>
    public decimal ResultSum { get; set; }
    
    /// <summary>
    /// Цена
    /// </summary>
    public decimal Price { get; set; }
    
    /// <summary>
    /// Количество
    /// </summary>
    public decimal Amount { get; set; }
    
    /// <summary>
    /// Секция кухни
    /// </summary>
    public IRestaurantSection Kitchen { get; set; }

    /// <summary>
    /// Entity позиции заказа
    /// </summary>
    /// <param name="orderProductItem"></param>
    public OrderItemEntity(IOrderProductItem orderProductItem)
    {
        // The values are read once, so later changes to the order item are not seen here.
        // IsBelongsToOrganization reads Kitchen.Name, so Kitchen must be non-null when it is
        // called.
        Product = orderProductItem.Product;
        ResultSum = orderProductItem.ResultSum;
        Price = orderProductItem.Price;
        Amount = orderProductItem.Amount;
        Kitchen = orderProductItem.Kitchen;
    }

    /// <summary>
    /// Entity позиции заказа
    /// </summary>
    /// <param name="orderModifierItem"></param>
    public OrderItemEntity(IOrderModifierItem orderModifierItem)
    {
        // Modifiers get the same shape as products, so both kinds of item can go into one list and
        // be summed the same way.
        Product = orderModifierItem.Product;
        ResultSum = orderModifierItem.ResultSum;
        Price = orderModifierItem.Price;
        Amount = orderModifierItem.Amount;
        Kitchen = orderModifierItem.Kitchen;
    }

    /// <summary>
    /// Проверить, что позиция заказа относится к организации
    /// </summary>
    /// <param name="organization">Организация</param>
    /// <returns>True - позиция заказа относится к организации</returns>
    public bool IsBelongsToOrganization(Organization organization)
        => organization.CookingSections.Any(x => x == Kitchen.Name);
}
