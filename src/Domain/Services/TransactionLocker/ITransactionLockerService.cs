/*
 * Blocks a client for transactions on a given front order and unlocks it again. Checks by client
 * id report whether any block exists, or whether a given order holds it.
 */
using System;
using FensaRix.Domain.Entities.Client;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Services.TransactionLocker
{
    public interface ITransactionLockerService
    {
        void BlockClientForTransactions(IPluginClient client, IOrder order);
        void UnlockClient(IPluginClient client, IOrder order);
        bool CheckClientBlock(int clientId);
        bool IsClientBlockedByOrder(int clientId, Guid orderId);
    }
}
