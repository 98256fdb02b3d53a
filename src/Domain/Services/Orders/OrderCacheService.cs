/*
 * Holds plugin-side order state in memory, keyed by the front order id, and mirrors it to a
 * repository. At construction the cache is filled from the repository, keeping only orders the
 * front can still find. A timer then writes the cache back every five seconds, and Dispose stops
 * the timer and writes once more. Callers read and change entries through TryGetOrder,
 * GetOrCreate, AddOrUpdate and Remove. UpdateLoyalty refreshes a client's guest and discount data
 * through the mediator.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Models.GiftCard;
using FensaRix.Infrastructure.Models.PluginClient;
using FensaRix.Infrastructure.Models.PluginOrder;
using FensaRix.Infrastructure.Repositories.PluginOrdersCacheRepository;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Domain.Services.Orders
{
    [Singletone(typeof(IOrderCacheService))]
    public class OrderCacheService : IOrderCacheService, IDisposable
    {
        /// <summary>
        /// The dictionary is static, so every instance of the service shares it; the concurrent
        /// type lets the timer thread read it while callers write to it.
        /// </summary>
        private static ConcurrentDictionary<Guid, IPluginOrder> CachedOrders { get; } = new ConcurrentDictionary<Guid, IPluginOrder>();

        private readonly IPluginOrdersCacheRepository _pluginOrdersCacheRepository;
        private readonly IFensaRixMediator _fensaRixMediator;

        private readonly Timer _savePluginOrdersTimer;

        private readonly ILogger<OrderCacheService> _logger = LogHost.GetLogger<OrderCacheService>();

        public OrderCacheService(
            IPluginOrdersCacheRepository pluginOrdersCacheRepository,
            IFensaRixMediator fensaRixMediator
        )
        {
            _pluginOrdersCacheRepository = pluginOrdersCacheRepository;
            _fensaRixMediator = fensaRixMediator;

            LoadPluginOrders();

            // Loading finishes before the timer is created, so every save sees the restored
            // orders. A due time of zero makes the first save run at once, and later saves follow
            // every five seconds.
            _savePluginOrdersTimer = new Timer(_ => { SavePluginOrders(); }, null, TimeSpan.Zero, TimeSpan.FromSeconds(5));
        }

        private void LoadPluginOrders() {
            
            foreach (var pluginOrderModel in _pluginOrdersCacheRepository.GetAll())
            {
                // Stored orders that the front no longer returns are left out of the cache, so
                // later saves do not write them again.
                if (PluginContext.Operations.TryGetOrderById(pluginOrderModel.Id) != null) {
                    var pluginOrder = CreatePluginOrder(pluginOrderModel);
                    CachedOrders.TryAdd(pluginOrderModel.Id, pluginOrder);
                } else {
                    using (_logger.BeginScope(pluginOrderModel.Id.ToString()))
                    {
                        _logger.LogInformation("Order was not found on front while loading from db to cache");
                    }
                }
            }
        }
        
        
        private PluginOrder CreatePluginOrder(PluginOrderModel pluginOrderModel)
        {
            return new PluginOrder(pluginOrderModel.Id)
            {
                Client = pluginOrderModel.Client == null ? null : new PluginClient(pluginOrderModel.Client),
                GiftCard = pluginOrderModel.GiftCard == null ? null : new GiftCard(pluginOrderModel.GiftCard),
                PaymentItems = pluginOrderModel.PaymentItems
            };
        }

        private void SavePluginOrders()
        {
            try
            {
                // ToList fixes the set of models before anything is written, and the same list
                // supplies the ids passed to ClearUncachedPluginOrders.
                var pluginOrders = CachedOrders.Select(pluginOrder => CreatePluginOrderModel(pluginOrder.Key, pluginOrder.Value)).ToList();
                _pluginOrdersCacheRepository.Upsert(pluginOrders);
                _pluginOrdersCacheRepository.ClearUncachedPluginOrders(pluginOrders.Select(x => x.Id).ToList());
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed: this runs in a thread-pool timer callback,
                // where an unhandled exception would end the process, and the next tick simply
                // tries again.
                _logger.LogError(ex, "Failed to save plugin orders from cache to database");
            }
        }

        private PluginOrderModel CreatePluginOrderModel(Guid pluginOrderId, IPluginOrder pluginOrder)
        {
            return new PluginOrderModel
            {
                Id = pluginOrderId,
                Client = pluginOrder.Client == null ? null : new PluginClientModel(pluginOrder.Client),
                GiftCard = pluginOrder.GiftCard == null ? null : new GiftCardModel(pluginOrder.GiftCard),
                PaymentItems = new PaymentItemsWrapper(pluginOrder.PaymentItems.GetAll())
            };
        }

        public void AddOrUpdate(IPluginOrder pluginOrder)
        {
            using (_logger.BeginScope(pluginOrder.GetScopeName()))
            {
                // Entries are keyed by the front order's id, so adding the same order again
                // replaces the stored object instead of adding a second entry.
                if (CachedOrders.ContainsKey(pluginOrder.GetFrontOrder().Id))
                    Update(pluginOrder);
                else
                {
                    CachedOrders.TryAdd(pluginOrder.GetFrontOrder().Id, pluginOrder);
                    _logger.LogInformation("Order added");
                }
            }
        }

        public void Remove(Guid orderId)
        {
            if (CachedOrders.ContainsKey(orderId))
            {
                CachedOrders.TryRemove(orderId, out var pluginOrder);

                using (_logger.BeginScope(pluginOrder.GetScopeName()))
                {
                    _logger.LogInformation("Order deleted");
                }
            }
            else
            {
                using (_logger.BeginScope(orderId.ToString()))
                {
                    _logger.LogInformation("Order not found.");
                }
            }
        }

        public bool TryGetOrder(Guid orderId, out IPluginOrder pluginOrder)
        {
            return CachedOrders.TryGetValue(orderId, out pluginOrder);
        }

        public IPluginOrder GetOrCreate(Guid orderId)
        {
            // Only a missing order is built here; an existing entry is returned as it is, without
            // a loyalty refresh.
            if (!CachedOrders.TryGetValue(orderId, out var pluginOrder))
            {
                pluginOrder = new PluginOrder(orderId);
                // The loyalty lookup runs only when the new order has a client whose FensaRixId is
                // 0; a null client skips it.
                if (pluginOrder.Client?.FensaRixId == 0)
                    UpdateFensaRixIdForClient(pluginOrder);
                AddOrUpdate(pluginOrder);
            }

            return pluginOrder;
        }

        private void Update(IPluginOrder pluginOrder)
        {
            CachedOrders[pluginOrder.GetFrontOrder().Id] = pluginOrder;
            _logger.LogInformation("Order updated");
        }

        private void UpdateFensaRixIdForClient(IPluginOrder pluginOrder)
        {
            // With a null client the comparison is null != 0, which is true, so the method returns
            // early.
            if (pluginOrder.Client?.FensaRixId != 0)
                return;

            UpdateLoyalty(pluginOrder);
        }

        public void UpdateLoyalty(IPluginOrder pluginOrder)
        {
            if (pluginOrder.Client == null) return;

            // Both mediator calls block synchronously. The guest info is fetched first because its
            // ClientId is an input to the discount request.
            var guestInfo = _fensaRixMediator.GetGuestInfo(pluginOrder.Client, pluginOrder.GetFrontOrder().Id).GetAwaiter().GetResult();
            pluginOrder.Client.UpdateGuestInfo(guestInfo);
            pluginOrder.Client.Loyalty.Update(_fensaRixMediator.GetDiscount(pluginOrder.GetFrontOrder(), guestInfo.ClientId).GetAwaiter().GetResult(), guestInfo);
        }

        public void Dispose()
        {
            // The timer is disposed before the final save, so no new periodic tick starts
            // alongside it.
            _savePluginOrdersTimer.Dispose();
            SavePluginOrders();
        }
    }
}
