/*
 * Reacts to the front's OrderStorned notice by sending an order return through the mediator,
 * unless the fiscal cheque task processor has already handled that order. The processor's
 * StorningFiscalOrders dictionary is shared state. An entry there marks the order as handled, and
 * this handler removes the entry, so a later notice for the same order is sent through the
 * mediator again.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Application.Api.FensaRixApi.FensaRixOperations;
using FensaRix.Infrastructure.ChequeTaskProcessors;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using System;
using System.Reactive;
using static FensaRix.Infrastructure.Extensions.NotificationExtensions;
using static FensaRix.Infrastructure.Extensions.OrderExtensions;

namespace FensaRix.Infrastructure.FrontNotifications
{
    [Transient]
    public class OrderStorningNotification : FrontNotification
    {
        private readonly IFensaRixMediator _fensaRixMediator;
        private readonly ChequeTaskProcessor _chequeTaskProcessor;

        public OrderStorningNotification(INotificationService notificationService, IFensaRixMediator fensaRixMediator, ChequeTaskProcessor chequeTaskProcessor)
            : base(notificationService)
        {
            _fensaRixMediator = fensaRixMediator;
            _chequeTaskProcessor = chequeTaskProcessor;
            Logger = LogHost.GetLogger<OrderStorningNotification>();
        }

        public override ILogger Logger { get; }

        protected override IDisposable Subscribe(INotificationService notificationService)
        {
            // Only the order from the notice tuple is used.
            return notificationService.OrderStorned.SafeSubscribe(x => Handle(x.Item1));
        }

        private void Handle(IOrder order)
        {
            try
            {
                using (Logger.BeginScope(order.GetScopeName()))
                {
                    Logger.LogInformation($"{nameof(OrderStorningNotification)}");
                    if (_chequeTaskProcessor.StorningFiscalOrders.ContainsKey(order.Id))
                    {
                        Logger.LogInformation($"Order storning already processed by fiscal {nameof(ChequeTaskProcessor)}");
                        _chequeTaskProcessor.StorningFiscalOrders.TryRemove(order.Id, out _);

                        return;
                    }
                    // Blocks on the return call so that its failure reaches the catch below,
                    // inside this handler.
                    _fensaRixMediator.ReturnOrder(order).GetAwaiter().GetResult();
                }
            }
            catch (Exception e)
            {
                // Logs the inner exception when there is one, so a wrapped mediator error shows
                // its own cause.
                Logger.LogError(e.InnerException ?? e, $"Failed to publish {nameof(OrderStorningNotification)} notification");
            }
        }
    }
}
