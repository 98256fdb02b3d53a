namespace FensaRix.Domain.Enums;

public enum DiscountType
{
    BonusDiscount,
    LoyaltyDiscount,

    // Loyalty.Update sets BonusDiscount (no front discount type: the discount is paid as bonuses)
    // or LoyaltyDiscount (a front discount type); its readers ask External / Internal.
    External = BonusDiscount,
    Internal = LoyaltyDiscount
}
