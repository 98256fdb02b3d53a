/*
 * Holds a discount response with the guest's balances, limits, discounts and gifts. It can also
 * turn the gift entries into the numbers of active products.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using FensaRix.Domain.Enums;
using Resto.Front.Api;

namespace FensaRix.Domain.Entities;

public class DiscountResult
{
    public DiscountResponseStatus Status { get; set; }
    public string ErrorMessage { get; set; }
    
    public int OrderNumber { get; set; }
    
    /// <summary>
    /// Read from and written to the JSON key "FIO".
    /// </summary>
    [JsonProperty("FIO")]
    public string Fio { get; set; }
    public string Phone { get; set; }
    public string CardNumber { get; set; }
    public decimal BonusBalance { get; set; }
    public decimal DepositBalance { get; set; }
    public decimal MaxBonus { get; set; }
    public decimal MaxDeposit { get; set; }
    public decimal SumDiscount { get; set; }
    public string PrintMessage { get; set; }
    public string LoyaltyLevel { get; set; }
    public List<OrderDiscount> OrderDiscount { get; set; }
    public List<ProductGift> ProductGift { get; set; }
    
    /// <summary>
    /// Free gifts for bonus program (skus) 
    /// </summary>
    public List<string> GetFreeProducts(IOperationService operationService)
    {
        // Returns null rather than an empty list when there are no gifts, so callers must check
        // for null.
        if (ProductGift == null || !ProductGift.Any())
            return null;

        // Keeps active products with a nonzero Type whose Id matches some gift's ProductId. Each
        // product appears at most once, however many gifts name it.
        return operationService.GetActiveProducts()
            .Where(x => x.Type != 0)
            .Where(x => ProductGift.Exists(g => g.ProductId == x.Id))
            .Select(x => x.Number)
            .ToList();
    }
}
