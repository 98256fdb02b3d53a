/*
 * Persists transactions in a JSON flat-file collection matched by order id, with add, remove and
 * two in-place updates. Each write runs through ExecuteRepositoryActionRepetitively, which retries
 * the action up to eight times with a half-second pause. If the action never reports success, it
 * throws NotExecutedTransactionRepositoryException. Add deletes any record for the same order
 * before inserting, so writes through Add keep one record per order id. Remove also evicts the
 * order from the order cache and the cash-cheque cache. GetAll asks the local data source for the
 * collection on each call.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using JsonFlatFileDataStore;
using Resto.Front.Api.Data.Orders;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.Orders.CashCheque;
using FensaRix.Infrastructure.DataSources;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace FensaRix.Infrastructure.Repositories.TransactionsRepository
{
    [Transient(typeof(ITransactionsRepository))]
    public class TransactionsRepository : ITransactionsRepository
    {
        private readonly ITransactionsLocalDataSource _transactionsLocalDataSource;
        private readonly ILogger<TransactionsRepository> _logger;
        private readonly IOrderCacheService _cacheService;
        private readonly ICashChequeCacheService _cashChequeCacheService;

        public TransactionsRepository(ITransactionsLocalDataSource transactionsLocalDataSource, IOrderCacheService cacheService, ICashChequeCacheService cashChequeCacheService)
        {
            _transactionsLocalDataSource = transactionsLocalDataSource;
            _cacheService = cacheService;
            _cashChequeCacheService = cashChequeCacheService;

            _logger = LogHost.GetLogger<TransactionsRepository>();
        }

        public async Task Add(Transaction transaction)
        {
            var exceptionMessage = $"Can't add order [#{transaction.Order.Number} '{transaction.Order.Id}'] to transactions";

            await ExecuteRepositoryActionRepetitively(async () =>
                {
                    // Existing records for this order are deleted first, so re-adding the same
                    // order replaces it instead of duplicating it.
                    if (GetAll().Find(x => x.Order.Id == transaction.Order.Id).Any())
                    {
                        await GetAll().DeleteManyAsync(x => x.Order.Id == transaction.Order.Id)
                            .ConfigureAwait(false);
                    }

                    // The insert result becomes the success flag. If the delete succeeded but the
                    // insert failed, the retry finds nothing to delete and simply inserts again.
                    return await GetAll().InsertOneAsync(transaction).ConfigureAwait(false);

                }, exceptionMessage)
                .ConfigureAwait(false);
        }

        public async Task Remove(Transaction transaction)
        {
            var exceptionMessage = $"Can't delete order [#{transaction.Order.Number} '{transaction.Order.Id}'] from transactions";
            await ExecuteRepositoryActionRepetitively(async () =>
                {
                    // Cache evictions sit inside the retried action, so they repeat on each retry
                    // and take effect even when the file delete then fails.
                    _cacheService.Remove(transaction.Order.Id);
                    _cashChequeCacheService.Remove(transaction.Order.Id);
                    // If the delete reports false, the whole action, cache evictions included, is
                    // retried and in the end throws.
                    return await GetAll().DeleteOneAsync(t => t.Order.Id == transaction.Order.Id).ConfigureAwait(false);
                }, exceptionMessage)
                .ConfigureAwait(false);
        }

        public async Task UpdateTransactionError(Transaction transaction, string errorMessage, ErrorType errorType,
            IPluginOrder pluginOrder)
        {
            var exceptionMessage = $"Can't update transaction error in order [#{transaction.Order.Number} '{transaction.Order.Id}'] in transactions";  
           
            await ExecuteRepositoryActionRepetitively(async () =>
                {
                    // The error is set on the caller's transaction object before writing, so it
                    // stays changed in memory even if the update never succeeds. The local-time
                    // timestamp is refreshed on each retry.
                    transaction.TransactionError = new TransactionError(errorMessage, errorType, DateTime.Now, pluginOrder);

                    // Replaces the stored record matching the order id with the whole transaction
                    // object.
                    return await GetAll().UpdateOneAsync(
                        t => t.Order.Id == transaction.Order.Id,
                        transaction).ConfigureAwait(false);
                }, exceptionMessage)
                .ConfigureAwait(false);
        }

        public async Task UpdateTransactionOrderInfo(Transaction transaction, IOrder order)
        {
            var exceptionMessage = $"Can't update order [#{transaction.Order.Number} '{transaction.Order.Id}'] in transactions";
            await ExecuteRepositoryActionRepetitively(async () =>
                {
                    // Copies the number and close time from the front order onto the transaction,
                    // then rewrites the stored record.
                    transaction.Order.Number = order.Number;
                    transaction.Order.CloseTime = order.CloseTime;
                    return await GetAll().UpdateOneAsync(
                        t => t.Order.Id == transaction.Order.Id,
                        transaction).ConfigureAwait(false);
                }, exceptionMessage)
                .ConfigureAwait(false);
        }


        /// <summary>
        ///     Requires the delegate function to return True if successful it has completed, otherwise False
        /// </summary>
        private async Task ExecuteRepositoryActionRepetitively(Func<Task<bool>> function, string exceptionMessage)
        {
            var success = false;
            var currentTimesToRun = 8; // on every error wait 0.5 seconds, so we will wait 4 seconds overall
            do
            {
                try
                {
                    // A thrown exception and a false result are handled alike: both are logged,
                    // use up one attempt and wait 500 ms.
                    success = await function().ConfigureAwait(false);

                    if (!success)
                    {
                        throw new NotExecutedTransactionRepositoryException(exceptionMessage);
                    }
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception, exceptionMessage);
                    currentTimesToRun--;
                    // The delay also follows the last failed attempt, so a complete failure takes
                    // eight attempts and about 4 s of waiting before the final throw.
                    await Task.Delay(500).ConfigureAwait(false);
                }
            } while (!success && currentTimesToRun > 0);

            // The exception from the last attempt is not rethrown; callers get only this
            // message-only exception.
            if (!success)
            {
                throw new NotExecutedTransactionRepositoryException(exceptionMessage);
            }
        }

        /// <summary>
        /// Public so callers can query the collection directly; each write method calls it anew for
        /// every operation.
        /// </summary>
        public IDocumentCollection<Transaction> GetAll()
        {
            return _transactionsLocalDataSource.GetTransactionsFromFile();
        }
    }
}
