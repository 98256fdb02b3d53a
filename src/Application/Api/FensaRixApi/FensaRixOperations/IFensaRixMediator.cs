/*
 * Contract for running FensaRix operations. The CloseTransaction handler uses the client-based
 * GetGuestInfo to refresh a guest before closing. The request-based GetGuestInfo takes an optional
 * order id, which defaults to an empty Guid.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations
{
    public interface IFensaRixMediator
    {
        Task UpdateDiscounts();
        Task<DefaultResponse> CloseTransaction(IPluginOrder pluginOrder);
        Task<GuestInfo> GetGuestInfo(IPluginClient client, Guid orderId);
        Task<GuestInfo> GetGuestInfo(GetGuestInfo.Request request, Guid orderId = default);
        Task<DiscountResult> GetDiscount(IOrder iikoOrder, int clientId);
        Task ReturnOrder(IOrder iikoOrder);
        Task GetNewClients(CancellationToken cancellationToken);
    }
}
