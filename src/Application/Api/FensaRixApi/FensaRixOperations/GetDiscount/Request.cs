/*
 * MediatR request that carries a front order and a client id. Its handler builds a
 * GetDiscountRequest from both and passes it, together with the same order, to the API provider.
 * It returns that provider task directly without awaiting it, so any failure surfaces to the
 * caller of Handle.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FensaRix.Domain.Entities;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetDiscount
{
    public class Request : IRequest<DiscountResult>
    {
        public Request(IOrder iikoOrder, int clientId)
        {
            IikoOrder = iikoOrder;
            ClientId = clientId;
        }

        private IOrder IikoOrder { get; }

        private int ClientId { get; }

        public class Handler : IRequestHandler<Request, DiscountResult>
        {
            private readonly IApiProvider _apiProvider;

            public Handler(IApiProvider apiProvider)
            {
                _apiProvider = apiProvider;
            }

            public Task<DiscountResult> Handle(Request request, CancellationToken cancellationToken)
            {
                return _apiProvider.GetDiscount(new GetDiscountRequest(request.IikoOrder, request.ClientId), request.IikoOrder);
            }
        }
    }
}
