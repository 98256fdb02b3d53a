namespace FensaRix.Domain.Enums;

public enum DiscountType
{
    /// <summary>
    /// Discount counted by FensaRix (no front discount type): paid as bonuses
    /// </summary>
    BonusDiscount,

    /// <summary>
    /// Discount applied in the front by its discount type
    /// </summary>
    LoyaltyDiscount,

    External = BonusDiscount,
    Internal = LoyaltyDiscount
}
