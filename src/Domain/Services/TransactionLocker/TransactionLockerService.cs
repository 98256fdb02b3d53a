/*
 * Keeps a process-wide map from client id to the id of the order that locked that client. Blocking
 * adds an entry only if the client has none, so the first order keeps the lock. Unlocking removes
 * the entry whichever order holds it, and logs only when something was removed. The two checks
 * read the map without changing it.
 */
using System;
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Services.TransactionLocker
{
    [Singletone(typeof(ITransactionLockerService))]
    public class TransactionLockerService : ITransactionLockerService
    {
        /// <summary>
        /// Static, so every instance shares one map. The concurrent dictionary lets calls arrive
        /// from different threads.
        /// </summary>
        private static ConcurrentDictionary<int, Guid> LockedClients { get; } = new();
        
        private readonly ILogger<TransactionLockerService> _logger = LogHost.GetLogger<TransactionLockerService>();
        
        public void BlockClientForTransactions(IPluginClient client, IOrder order)
        {
            using var _ = _logger.BeginScope(order.GetScopeName());
            
            // TryAdd never overwrites. If client 42 is locked by order A and order B then blocks,
            // the entry stays A, yet the message below is still logged.
            LockedClients.TryAdd(client.FensaRixId, order.Id);
            _logger.LogInformation($"Client '{client.FullName}' ({client.FensaRixId}) blocked for any transactions before closing order");
        }

        public void UnlockClient(IPluginClient client, IOrder order)
        {
            // Removes the lock whichever order set it, not only the order passed in. The order is
            // used only for the log scope.
            if (!LockedClients.TryRemove(client.FensaRixId, out var _))
            {
                return;
            }
            
            using var _ = _logger.BeginScope(order.GetScopeName());
            _logger.LogInformation($"Client '{client.FullName}' ({client.FensaRixId}) unlocked for transactions.");
        }

        public bool CheckClientBlock(int clientId) => LockedClients.TryGetValue(clientId, out var _);
        
        /// <summary>
        /// Example: with 42 mapped to A, IsClientBlockedByOrder(42, A) is true, (42, B) is false,
        /// and CheckClientBlock(42) is true.
        /// </summary>
        public bool IsClientBlockedByOrder(int clientId, Guid orderId) => 
            LockedClients.TryGetValue(clientId, out var lockedOrderId) && lockedOrderId == orderId;
    }
}
