/*
 * Read-only view of a gift card: the guest's first and last names plus the wallet.
 */
using FensaRix.Domain.Entities.Client;

namespace FensaRix.Domain.Entities.GiftCard;

public interface IGiftCard : IGuestInfoEntity
{
    string FirstName { get; }
    string LastName { get; }
    Wallet Wallet { get; }
}
