/*
 * Captures an order, its client and gift card into a JSON-serializable record and formats short
 * text lines about it for error and user messages. The constructor reads the front order through
 * the plugin order. The three formatters then read Order, Client, GiftCard and TransactionError,
 * tolerating a null client, card or error but needing Order to be set.
 */
using System.Text;
using Resto.Front.Api.Data.Orders;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.Order;
using Newtonsoft.Json;
using FensaRix.Resources;

namespace FensaRix.Application.Dtos.JsonTransaction;

public record Transaction
{
    public Order Order { get; set; }
    public Client Client { get; set; }
    public GiftCard GiftCard { get; set; }
    public TransactionError TransactionError { get; set; }

    [JsonConstructor]
    public Transaction() { }

    public Transaction(IPluginOrder pluginOrder)
    {
        IOrder frontOrder = pluginOrder.GetFrontOrder();
        
        Order = new Order(frontOrder.Id)
        {
            CloseTime = frontOrder.CloseTime,
            Number = frontOrder.Number
        };

        // The card is copied only when it is the concrete GiftCard type; any other implementation
        // leaves GiftCard null.
        if (pluginOrder.GiftCard is GiftCard)
        {
            GiftCard = (GiftCard)pluginOrder.GiftCard;
        }

        if (pluginOrder.Client != null)
        {
            Client = Client.Create(pluginOrder.Client);
        }
    }
    
    /// <summary>
    /// Yields e.g. "№12, &lt;card name&gt;, &lt;sum label&gt;: 150"; a null card or error leaves
    /// its part empty.
    /// </summary>
    public string GetDepositErrorInfo()
    {
        var info = new StringBuilder();
        info.Append("№" + this.Order.Number);
        info.Append(", ");
        info.Append(GiftCard?.FullName);
        info.Append(", ");
        info.Append(Translate.Sum.ToLower() + ": ");
        info.Append(this.TransactionError?.DepositWriteOff);

        return info.ToString();
    }

    /// <summary>
    /// Same layout as the deposit text, using the client name and the bonus write-off.
    /// </summary>
    public string GetBonusErrorInfo()
    {
        var info = new StringBuilder();
        info.Append("№" + this.Order.Number);
        info.Append(", ");
        info.Append(this.Client?.FullName);
        info.Append(", ");
        info.Append(Translate.Sum.ToLower() + ": ");
        info.Append(this.TransactionError?.BonusWriteOff);

        return info.ToString();
    }

    public string GetShortUserInfo()
    {
        var sb = new StringBuilder();
		sb.Append("№" + this.Order.Number);
		sb.Append(", ");

		// With both present, Number 12 gives "№12, <client>/<card>"; with neither, the text stops
		// at "№12, ".
		if (this.Client != null && GiftCard != null)
			AddClientAndDepositInfo();
		else if (this.Client != null && GiftCard == null)
			AddClientInfo();
		else if (this.Client == null && GiftCard != null)
			AddDepositInfo();

		void AddClientAndDepositInfo()
        {
	        sb.Append(this.Client.FullName);
			sb.Append("/");
			sb.Append(GiftCard.FullName);
        }

        void AddClientInfo()
        {
	        sb.Append(this.Client.FullName);
        }

        void AddDepositInfo()
        {
	        sb.Append(GiftCard.FullName);
        }

		return sb.ToString();
    }
}
