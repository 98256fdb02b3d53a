/*
 * Logs the front's notice that an order was split across cash registers. It records the removed
 * order id and the ids of the orders that replaced it. Nothing else is done with the split, and
 * the entries are written under a scope named after the removed id.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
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
    public class OrderSplitByCashRegisterNotification : FrontNotification
    {
        public override ILogger Logger { get; } = LogHost.GetLogger<OrderSplitByCashRegisterNotification>();

        public OrderSplitByCashRegisterNotification(Resto.Front.Api.INotificationService notificationService)
            : base(notificationService)
        {
        }

        protected override IDisposable Subscribe(Resto.Front.Api.INotificationService notificationService)
        {
            // The tuple carries the removed order first and the new order ids second; only the
            // removed order's id is passed on.
            return notificationService.OrderSplittedByCashRegisters.SafeSubscribe(tuple => Handle(tuple.Item1.Id, tuple.Item2));
        }

        private void Handle(Guid deletedId, Guid[] newIds)
        {
            using (Logger.BeginScope(deletedId.ToString()))
            {
                try
                {
                    Logger.LogInformation($"{nameof(OrderSplitByCashRegisterNotification)}");
                    // This inner scope takes the Guid value itself and nests inside the string
                    // scope, so the second entry is logged under both scopes.
                    using (Logger.BeginScope(deletedId))
                    {
                        Logger.LogInformation($"Order splited by cash registers. New id's='{string.Join(", ", newIds)}'");
                    }
                }
                catch (Exception e)
                {
                    LogError(e);
                }
            }
        }
    }
}
