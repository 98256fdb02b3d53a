/*
 * Builds the front CashCheque for a plugin order.
 */
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api.Data.Cheques;

namespace FensaRix.Infrastructure.FrontNotifications.CashChequePrint
{
    public interface ICashChequeCreator
    {
        CashCheque Create(IPluginOrder pluginOrder);
    }
}
