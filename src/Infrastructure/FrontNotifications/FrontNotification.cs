/*
 * Base for front notification handlers: it holds the notification service and exposes a public
 * Subscribe that hands it to the subclass's own subscription. It also gives subclasses one place
 * to log handler errors.
 */
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;

namespace FensaRix.Infrastructure.FrontNotifications;

public abstract class FrontNotification
{
    public abstract ILogger Logger { get; }
    private readonly INotificationService _notificationService;

    protected abstract IDisposable Subscribe(INotificationService notificationService);

    protected FrontNotification(INotificationService notificationService)
    {
        _notificationService = notificationService;
    }

    /// <summary>
    /// The returned IDisposable belongs to the caller, and disposing it ends the subscription.
    /// </summary>
    public IDisposable Subscribe() => Subscribe(_notificationService);

    public void LogError(Exception exception)
    {
        string errorMessage = $"Error was occured while processing {this.GetType().Name} notification";
        // The inner exception is logged when there is one, so a wrapping exception does not hide
        // the real cause.
        Logger.LogError(exception.InnerException ?? exception, errorMessage);
    }
}
