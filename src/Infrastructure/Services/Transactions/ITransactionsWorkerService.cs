/*
 * Rebuilds a plugin order from a front order and a stored Transaction, sets the transaction's
 * client on a plugin order, and configures an anonymous client or gift card for it.
 */
using System.Threading.Tasks;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Infrastructure.Services.Transactions
{
    public interface ITransactionsWorkerService
    {
        Task<IPluginOrder> RecreatePluginOrder(IOrder order, Transaction transaction);
        Task SetClientForOrder(Client transactionClient, IPluginOrder pluginOrder);
        void ConfigureAnonymousClient(IPluginOrder pluginOrder);
        void ConfigureAnonymousGiftCard(IPluginOrder pluginOrder);
    }
}
