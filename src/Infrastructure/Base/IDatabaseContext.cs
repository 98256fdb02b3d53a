/*
 * LiteDB collections holding stored cash cheques and plugin order models.
 */
using LiteDB;
using FensaRix.Infrastructure.Models.PluginOrder;
using FensaRix.Infrastructure.Repositories.CashChequeCacheRepository;

namespace FensaRix.Infrastructure.Base
{
    public interface IDatabaseContext
    {
        ILiteCollection<CashChequeStorage> CashCheques { get; }
        ILiteCollection<PluginOrderModel> PluginOrders { get; }
    }
}
