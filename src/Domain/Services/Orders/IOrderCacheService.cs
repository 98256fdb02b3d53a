/*
 * Cache of plugin orders keyed by order id. GetOrCreate always yields an order, while TryGetOrder
 * only looks one up.
 */
using System;
using FensaRix.Domain.Entities.Order;

namespace FensaRix.Domain.Services.Orders
{
    public interface IOrderCacheService
    {
        void AddOrUpdate(IPluginOrder pluginOrder);
        void Remove(Guid orderId);
        bool TryGetOrder(Guid orderId, out IPluginOrder pluginOrder);
        IPluginOrder GetOrCreate(Guid orderId);
        void UpdateLoyalty(IPluginOrder pluginOrder);
    }
}
