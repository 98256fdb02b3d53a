/*
 * Repository of FensaRix guest, bonus and discount data for front orders. Guest info is fetched
 * either by client or by a GetGuestInfo request, which the alias Request names; both calls take an
 * order id that defaults to an empty Guid. A discount can be computed for the whole order or for a
 * given set of order items.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api.Data.Orders;
using Request = FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo.Request;

namespace FensaRix.Infrastructure.Repositories.FensaRixRepository
{
    public interface IFensaRixRepository
    {
        Task<GuestInfo> GetGuestInfoAsync(IPluginClient client, Guid orderId = default);
        Task<GuestInfo> GetGuestInfoAsync(Request request, Guid orderId = default);
        Task<decimal> GetBonusBalance(IOrder iikoOrder, int clientId);
        Task<DiscountResult> GetDiscountAsync(IOrder iikoOrder, int clientId);
        Task<DiscountResult> GetDiscountAsync(IOrder iikoOrder, IEnumerable<OrderItemEntity> orderItems, int clientId);
        Task GetGuestInfoAndDiscountWithUpdates(IPluginOrder pluginOrder);
        Task PayOrderAsync(IPluginOrder pluginOrder);
    }
}
