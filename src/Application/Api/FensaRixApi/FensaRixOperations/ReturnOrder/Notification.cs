/*
 * MediatR notification that reports a returned front order to FensaRix. The handler builds a
 * return body from the host terminals group id, the order id and the order's result sum, then
 * sends it through the API provider. It throws when FensaRix answers with a non-success status.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.ReturnOrder
{
    public class Notification : INotification
    {
        public Notification(IOrder iikoOrder)
        {
            IikoOrder = iikoOrder;
        }

        /// <summary>
        /// Private, yet readable by the nested Handler, since nested types can reach the private
        /// members of the type that contains them.
        /// </summary>
        private IOrder IikoOrder { get; }

        public class Handler : INotificationHandler<Notification>
        {
            private readonly IApiProvider _apiProvider;

            public Handler(IApiProvider apiProvider)
            {
                _apiProvider = apiProvider;
            }

            public async Task Handle(Notification notification, CancellationToken cancellationToken)
            {
                var returnRequest =
                    new ReturnOrderRequest(
                        PluginContext.Operations.GetHostTerminalsGroup().Id,
                        notification.IikoOrder.Id,
                        notification.IikoOrder.ResultSum);

                // Orders with no order type are sent as courier delivery.
                var response = await _apiProvider
                    .ReturnOrder(returnRequest, notification.IikoOrder.OrderType?.OrderServiceType ??
                        Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByCourier)
                    .ConfigureAwait(false);

                // A null response is ignored; only a non-success status throws, carrying the
                // server's error message.
                if (response != null)
                    if (response.Status != ResponseStatus.Success)
                        throw new FensaRixResponseException(response.ErrorMessage);
            }
        }
    }
}
