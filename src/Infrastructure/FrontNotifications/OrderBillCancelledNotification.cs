/*
 * Logs the name of the user who cancelled an order bill, inside a log scope keyed by the order id.
 * It changes no state and calls no other service.
 */
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class OrderBillCancelledNotification : FrontNotification
{

    public OrderBillCancelledNotification(INotificationService notificationService)
        : base(notificationService)
    {
    }
    
    public override ILogger Logger { get; } = LogHost.GetLogger<OrderBillCancelledNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.OrderBillCancelled.SafeSubscribe(Handle);
    }

    private void Handle((Resto.Front.Api.Data.Orders.IOrder order, Resto.Front.Api.Data.Security.IUser user) notificationValue)
    {
        // The scope uses the Guid itself rather than its string form, unlike the other handlers.
        using (Logger.BeginScope(notificationValue.order.Id))
        {
            Logger.LogInformation($"User '{notificationValue.user.Name}' cancelled order bill.");
        }
    }
}
