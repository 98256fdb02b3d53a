/*
 * MediatR request that closes the transaction of a plugin order on the FensaRix API. If the order
 * has a client, the handler first asks for a fresh discount and fresh guest info for the front
 * order, then updates the client's loyalty with both. Only after that does it build the close
 * request from the order, the client id and that discount. Without a client no discount is
 * requested, so the close request gets a null discount and client id 0.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.CloseTransaction
{
    public class Request : IRequest<DefaultResponse>
    {
        public Request(IPluginOrder pluginOrder)
        {
            PluginOrder = pluginOrder;
        }

        private IPluginOrder PluginOrder { get; }

        public class Handler : IRequestHandler<Request, DefaultResponse>
        {
            private readonly IApiProvider _apiProvider;
            private readonly IFensaRixMediator _fensaRixMediator;

            public Handler(IApiProvider apiProvider, IFensaRixMediator fensaRixMediator)
            {
                _apiProvider = apiProvider;
                _fensaRixMediator = fensaRixMediator;
            }

            public async Task<DefaultResponse> Handle(Request request, CancellationToken cancellationToken)
            {
                var frontOrder = request.PluginOrder.GetFrontOrder();
                // FensaRixId is an int, so with no client the null-conditional falls back to
                // default and 0 is sent as the client id.
                var clientId = request.PluginOrder.Client?.FensaRixId ?? default;

                DiscountResult discountResult = null;
                if (request.PluginOrder.Client != null)
                {
                    discountResult = await _apiProvider.GetDiscount(new GetDiscountRequest(frontOrder, clientId), frontOrder)
                        .ConfigureAwait(false);
                    var guestInfo = await _fensaRixMediator.GetGuestInfo(request.PluginOrder.Client, frontOrder.Id).ConfigureAwait(false);
                    request.PluginOrder.Client.Loyalty.Update(discountResult, guestInfo);
                }

                var closeRequest = new CloseTransactionRequest(request.PluginOrder, clientId, discountResult);

                return await _apiProvider.CloseTransactionAsync(closeRequest, frontOrder).ConfigureAwait(false);
            }
        }
    }
}
