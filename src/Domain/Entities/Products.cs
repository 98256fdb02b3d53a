using System;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Продукты
/// </summary>
public class Products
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
}
