/*
 * Keeps a client's loyalty state, overwriting balance, discount sum, level, message and gifts from
 * each discount result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Extensions;

namespace FensaRix.Domain.Entities.Client;

public class Loyalty
{
    public Balance Balance { get; } = new();
    public string Level { get; private set; } = string.Empty;
    public Guid FrontDiscountId { get; private set; }
    public decimal DiscountSum { get; private set; }
    public string Message { get; private set; }
    public DiscountType DiscountType { get; private set; }
    public List<ProductGift> ProductGifts { get; private set; } = new();

    public void Update(DiscountResult discountResult, GuestInfo guestInfo)
    {
        FrontDiscountId = guestInfo.DiscountId;
        // An empty discount id from guest info means a bonus discount, otherwise a loyalty
        // discount.
        DiscountType = FrontDiscountId == Guid.Empty ? DiscountType.BonusDiscount : DiscountType.LoyaltyDiscount;
        Balance.Update(discountResult);
        DiscountSum = discountResult.SumDiscount.RoundByConfigValue();
        Level = discountResult.LoyaltyLevel;
        Message = discountResult.PrintMessage;
       
        // Gifts are replaced only when the result lists some, so an empty result keeps the
        // previous gifts.
        if (discountResult.ProductGift.Any())
            ProductGifts = discountResult.ProductGift;
    }

    /// <summary>
    /// Sets the sum as given, without the config rounding that Update applies.
    /// </summary>
    public void SetDiscountSum(decimal discountSum)
    {
        DiscountSum = discountSum;
    }
}
