/*
 * Holds a guest's gift-card identity and wallet. It can be built empty for JSON deserialization,
 * copied field by field from a stored GiftCardModel, or assembled from front guest info plus a
 * discount result.
 */
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Models.GiftCard;
using Newtonsoft.Json;
using FensaRix.Domain.Entities.Client;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities.GiftCard;

public class GiftCard : IGiftCard
{
    public int FensaRixId { get; set; }
    public string FullName { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Wallet Wallet { get; set; }

    [JsonConstructor]
    public GiftCard()
    {
    }

    public GiftCard(GiftCardModel giftCardModel)
    {
        FensaRixId = giftCardModel.FensaRixId;
        FullName = giftCardModel.FullName;
        FirstName = giftCardModel.FirstName;
        LastName = giftCardModel.LastName;
        Wallet = giftCardModel.Wallet;
    }

    public GiftCard(GuestInfo guestInfo, DiscountResult discountResult)
    {
        FensaRixId = guestInfo.ClientId;
        FullName = guestInfo.Fio;
        FirstName = guestInfo.FirstName;
        LastName = guestInfo.LastName;
        // A new wallet is built from the discount result: its maximum deposit becomes the limit
        // and its deposit balance becomes the current sum.
        Wallet = new Wallet
        {
            Limit = discountResult.MaxDeposit,
            Sum = discountResult.DepositBalance,
        };
    }
}
