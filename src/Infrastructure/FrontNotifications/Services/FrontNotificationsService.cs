/*
 * Finds every concrete FrontNotification type in the executing assembly, resolves each one from
 * the global service provider and starts its subscription. The returned handles are kept so they
 * can be disposed. Registration throws once any handle is stored, and Dispose releases the handles
 * without clearing the list.
 */
using Microsoft.Extensions.DependencyInjection;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace FensaRix.Infrastructure.FrontNotifications.Services
{
    [Singletone(typeof(IFrontNotificationsService))]
    public class FrontNotificationsService : IFrontNotificationsService, IDisposable
    {
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public void RegisterNotificationSubscriptions()
        {
            EnsureSubscriptionsIsEmpty();

            var notificationTypes = GetNotificationTypes();
            foreach (var type in notificationTypes)
            {
                // Each type must be registered in the container, because GetRequiredService throws
                // otherwise. A resolved object that is not a FrontNotification adds a null entry
                // to the list.
                var notification = Program.Services.GetRequiredService(type) as FrontNotification;
                _disposables.Add(notification?.Subscribe());
            }
        }

        private static IEnumerable<TypeInfo> GetNotificationTypes()
        {
            var notificationType = typeof(FrontNotification);
            return GetTypes()
                .Where(x => !x.IsAbstract && notificationType.IsAssignableFrom(x));
        }

        private static IEnumerable<TypeInfo> GetTypes()
        {
            return Assembly.GetExecutingAssembly().GetLoadableTypes();
        }

        private void EnsureSubscriptionsIsEmpty()
        {
            if (_disposables.Any())
            {
                throw new InvalidOperationException($"{nameof(_disposables)} must be empty");
            }
        }

        public void Dispose()
        {
            // Null entries in the list are skipped.
            _disposables.ForEach(x => x?.Dispose());
        }
    }
}
