using System;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Продукт в подарок
/// </summary>
public class ProductGift
{
    /// <summary>
    /// Id продукта
    /// </summary>
    public Guid? ProductId { get; set; }

    /// <summary>
    /// Название продукта
    /// </summary>
    public string ProductName { get; set; }
    
    /// <summary>
    /// Количество
    /// </summary>
    public decimal Amount { get; set; }
}
