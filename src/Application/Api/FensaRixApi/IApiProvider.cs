/*
 * Contract for the calls to the FensaRix API. Closing a transaction and getting a discount take
 * the front order as well as the request data, and the CloseTransaction and GetDiscount handlers
 * pass the same order they built the request from. Returning an order takes the order's service
 * type instead of the order.
 */
using System.Threading.Tasks;
using FensaRix.Application.Dtos;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.PluginRegistration;

namespace FensaRix.Application.Api.FensaRixApi
{
    public interface IApiProvider
    {
        Task<DefaultResponse> UpdateDiscounts(UpdateDiscountsRequest data);
        Task<NewClientsResponse> GetNewClients(int maxResponseClients);
        Task<DefaultResponse> RegisterPluginToken(PluginToken pluginToken);
        Task<DefaultResponse> CloseTransactionAsync(CloseTransactionRequest data, Resto.Front.Api.Data.Orders.IOrder iikoOrder);
        Task<GuestInfo> GetGuestInfo(FensaRixOperations.GetGuestInfo.Request data);
        Task<DiscountResult> GetDiscount(GetDiscountRequest data, Resto.Front.Api.Data.Orders.IOrder iikoOrder);
        Task<DefaultResponse> UpdateProductsAndCategories(DishesRequest data);
        Task<DefaultResponse> ReturnOrder(ReturnOrderRequest data, Resto.Front.Api.Data.Organization.OrderServiceTypes orderType);
        Task<DefaultResponse> SendLogs(FileDto fileDto);
    }
}
