/*
 * Kind of discount: bonus or loyalty.
 */
namespace FensaRix.Domain.Enums;

public enum DiscountType
{
    BonusDiscount,
    LoyaltyDiscount
}
