/*
 * Turns plugin events into MediatR messages for the FensaRix operations. Each method logs its own
 * name, resolves a mediator from the scoped service factory, and then does one of two things. It
 * either sends a request to its handler and gets the handler's result back, or publishes a
 * notification to its handlers. The two GetGuestInfo overloads chain: the client-based one picks
 * an identifier and then defers to the request-based one, which stamps the order id before
 * sending.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using FensaRix.Application.Dtos.Api;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.ScopedServiceFactory;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations
{
    [Transient(typeof(IFensaRixMediator))]
    public class FensaRixMediator : IFensaRixMediator
    {
        private readonly IScopedServiceFactory _scopedServiceFactory;
        /// <summary>
        /// Taken from LogHost rather than injected.
        /// </summary>
        private readonly ILogger<FensaRixMediator> _logger;

        public FensaRixMediator(IScopedServiceFactory scopedServiceFactory)
        {
            _scopedServiceFactory = scopedServiceFactory;
            _logger = LogHost.GetLogger<FensaRixMediator>();
        }

        public Task UpdateDiscounts()
        {
            _logger.LogInformation(nameof(UpdateDiscounts));
            var notification = new UpdateDiscounts.Notification();
            return GetScopedMediator().Publish(notification);
        }

        public Task<DefaultResponse> CloseTransaction(IPluginOrder pluginOrder)
        {
            _logger.LogInformation(nameof(CloseTransaction));
            // Sent as a request, so the caller receives the handler's DefaultResponse.
            return GetScopedMediator().Send(new CloseTransaction.Request(pluginOrder));
        }

        public Task<GuestInfo> GetGuestInfo(IPluginClient client, Guid orderId)
        {
            GetGuestInfo.Request request;

            // A card number wins over a phone. Only when the card number is null or empty is the
            // first phone used, and with no phones Phone stays null.
            if (!string.IsNullOrEmpty(client.CardNumber))
                request = new GetGuestInfo.Request { CardNumber = client.CardNumber };
            else
                request = new GetGuestInfo.Request { Phone = client.Phones.FirstOrDefault()?.Value };
            
            return GetGuestInfo(request, orderId);
        }

        public Task<GuestInfo> GetGuestInfo(GetGuestInfo.Request request, Guid orderId = default)
        {
            _logger.LogInformation(nameof(GetGuestInfo));
            // Overwrites any OrderId already on the request; when the argument is omitted the id
            // is Guid.Empty.
            request.OrderId = orderId;
            return GetScopedMediator().Send(request);
        }
        
        public Task<DiscountResult> GetDiscount(IOrder iikoOrder, int clientId)
        {
            _logger.LogInformation(nameof(GetDiscount));
            return GetScopedMediator().Send(new GetDiscount.Request(iikoOrder, clientId));
        }

        public Task ReturnOrder(IOrder iikoOrder)
        {
            _logger.LogInformation(nameof(ReturnOrder));
            var notification = new ReturnOrder.Notification(iikoOrder);
            // Published, so the caller gets no response, and an exception thrown by the handler
            // surfaces through the returned task.
            return GetScopedMediator().Publish(notification);
        }

        public Task GetNewClients(CancellationToken cancellationToken)
        {
            _logger.LogInformation(nameof(GetNewClients));
            var notification = new GetNewClients.Notification();
            // The token reaches the handlers; the new-clients handler uses it for the delay
            // between its polls.
            return GetScopedMediator().Publish(notification, cancellationToken);
        }

        private IMediator GetScopedMediator() => _scopedServiceFactory.UpdateScopeAndGetScopedService<IMediator>();
    }
}
