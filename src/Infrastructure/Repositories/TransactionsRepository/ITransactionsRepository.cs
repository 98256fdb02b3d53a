/*
 * Store of transactions in a JSON flat-file document collection. It adds and removes transactions,
 * records an error message with its ErrorType and plugin order, and updates a transaction's order
 * info from a front order.
 */
using System.Threading.Tasks;
using JsonFlatFileDataStore;
using Resto.Front.Api.Data.Orders;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities.Order;

namespace FensaRix.Infrastructure.Repositories.TransactionsRepository
{
    public interface ITransactionsRepository
    {
        Task Add(Transaction transaction);
        Task Remove(Transaction transaction);
        Task UpdateTransactionError(Transaction transaction, string errorMessage, ErrorType errorType, IPluginOrder pluginOrder);
        Task UpdateTransactionOrderInfo(Transaction transaction, IOrder order);
        IDocumentCollection<Transaction> GetAll();
    }
}
