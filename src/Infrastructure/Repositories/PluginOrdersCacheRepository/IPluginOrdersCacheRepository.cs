/*
 * Store of plugin order models: upsert a batch, read them all, or clear them by a list of order
 * ids.
 */
using System;
using System.Collections.Generic;
using FensaRix.Infrastructure.Models.PluginOrder;

namespace FensaRix.Infrastructure.Repositories.PluginOrdersCacheRepository
{
    public interface IPluginOrdersCacheRepository
    {
        void Upsert(List<PluginOrderModel> pluginOrderModels);
        void ClearUncachedPluginOrders(List<Guid> pluginOrderIds);
        List<PluginOrderModel> GetAll();
    }
}
