using System;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Скидки по продуктам
/// </summary>
public class OrderDiscount
{
    /// <summary>
    /// Id продукта
    /// </summary>
    public Guid? ProductId { get; set; }

    /// <summary>
    /// Количество
    /// </summary>
    public decimal Amount { get; set; }

    /// <summary>
    /// Размер скидки
    /// </summary>
    public decimal Discount { get; set; }
}
