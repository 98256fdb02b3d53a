/*
 * Contract that subscribes the plugin to front notifications.
 */
namespace FensaRix.Infrastructure.FrontNotifications.Services
{
    public interface IFrontNotificationsService
    {
        void RegisterNotificationSubscriptions();
    }
}
