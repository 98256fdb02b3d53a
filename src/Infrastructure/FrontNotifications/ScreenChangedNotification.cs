/*
 * Keeps the front's current screen in a public static field and logs when the cashier opens an
 * order edit screen. The field is replaced on every ScreenChanged notice, before anything is
 * logged.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Screens;
using System;
using static FensaRix.Infrastructure.Extensions.NotificationExtensions;
using static FensaRix.Infrastructure.Extensions.OrderExtensions;

namespace FensaRix.Infrastructure.FrontNotifications
{
    [Transient]
    public class ScreenChangedNotification : FrontNotification
    {
        /// <summary>
        /// Shared by every instance and thread, and null until the first screen change arrives.
        /// </summary>
        public static IScreen CurrentScreen;

        public override ILogger Logger { get; } = LogHost.GetLogger<ScreenChangedNotification>();

        public ScreenChangedNotification(INotificationService notificationService)
            : base(notificationService)
        {
        }

        protected override IDisposable Subscribe(INotificationService notificationService)
        {
            return notificationService.ScreenChanged.SafeSubscribe(Handle);
        }

        private void Handle(IScreen screen)
        {
            try
            {
                // Assigned first, so the screen is kept even if writing the order scope log
                // throws.
                CurrentScreen = screen;
                LogNavigatingToOrderEditScreen(screen);
            }
            catch (Exception e)
            {
                LogError(e);
            }
        }

        private void LogNavigatingToOrderEditScreen(IScreen screen)
        {
            // Any other kind of screen is stored but not logged.
            if (!(screen is IOrderEditScreen orderEditScreen)) return;

            using (Logger.BeginScope(orderEditScreen.Order.GetScopeName()))
            {
                Logger.LogInformation("Navigating to OrderScreen");
            }
        }
    }
}
