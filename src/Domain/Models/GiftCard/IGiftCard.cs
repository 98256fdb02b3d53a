using FensaRix.Domain.Entities.Client;

namespace FensaRix.Domain.Entities.GiftCard;

public interface IGiftCard : IGuestInfoEntity
{

}
