/*
 * Serializable snapshot of a gift card. The parameterless constructor serves JSON deserialization,
 * and the other constructor takes FensaRixId, the names and Wallet from an IGiftCard into
 * init-only properties.
 */
using System.Text.Json.Serialization;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.GiftCard;

namespace FensaRix.Infrastructure.Models.GiftCard
{
    public class GiftCardModel
    {
        [JsonConstructor]
        public GiftCardModel()
        {
        }

        public GiftCardModel(IGiftCard giftCard)
        {
            FensaRixId = giftCard.FensaRixId;
            FullName = giftCard.FullName;
            FirstName = giftCard.FirstName;
            LastName = giftCard.LastName;
            Wallet = giftCard.Wallet;
        }

        public int FensaRixId { get; init; }
        public string FullName { get; init; }
        public string FirstName { get; init; }
        public string LastName { get; init; }
        public Wallet Wallet { get; init; }
    }
}
