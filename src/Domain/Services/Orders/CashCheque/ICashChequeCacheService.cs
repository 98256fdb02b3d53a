/*
 * Records order ids so that each can be added, checked and removed.
 */
using System;

namespace FensaRix.Domain.Services.Orders.CashCheque
{
    public interface ICashChequeCacheService
    {
        void Add(Guid orderId);
        bool ContainsOrder(Guid orderId);
        void Remove(Guid orderId);
    }
}
