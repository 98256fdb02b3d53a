using System;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Позиция заказа
/// </summary>
public class OrderItem
{
    /// <summary>
    /// Id продукта
    /// </summary>
    public Guid ProductId { get; set; }
    
    /// <summary>
    /// Название/Артикул
    /// </summary>
    public string ProductName { get; set; }

    /// <summary>
    /// Id категории
    /// </summary>
    public Guid? CategoryId { get; set; }
    
    /// <summary>
    /// Название категории
    /// </summary>
    public string CategoryName { get; set; }

    /// <summary>
    /// Цена продукта
    /// </summary>
    public decimal Price { get; set; }

    /// <summary>
    /// Цена продукта со скидкой
    /// </summary>
    public decimal PriceWithDiscount { get; set; }

    /// <summary>
    /// Количество
    /// </summary>
    public decimal Amount { get; set; }
}
