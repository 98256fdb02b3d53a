/*
 * Keeps a persisted cache of plugin order models in the database context's PluginOrders
 * collection. Callers upsert models, read them all back, and prune stored entries against a list
 * of ids that should remain.
 */
using System;
using FensaRix.Infrastructure.Base;
using System.Linq;
using System.Collections.Generic;
using FensaRix.Infrastructure.Models.PluginOrder;
using FensaRix.Infrastructure.Services.Attributes;

namespace FensaRix.Infrastructure.Repositories.PluginOrdersCacheRepository
{
    [Singletone(typeof(IPluginOrdersCacheRepository))]
    public class PluginOrdersCacheRepository : IPluginOrdersCacheRepository
    {
        private readonly IDatabaseContext _databaseContext;

        public PluginOrdersCacheRepository(IDatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
        }

        public void Upsert(List<PluginOrderModel> pluginOrderModels)
        {
            _databaseContext.PluginOrders.Upsert(pluginOrderModels);
        }

        public void ClearUncachedPluginOrders(List<Guid> pluginOrderIds)
        {
            // Deletes every stored order whose id is not in the list, so passing an empty list
            // clears the whole collection.
            _databaseContext.PluginOrders.DeleteMany(x => !pluginOrderIds.Contains(x.Id));
        }

        public List<PluginOrderModel> GetAll()
        {
            return _databaseContext.PluginOrders.FindAll().ToList();
        }
    }
}
