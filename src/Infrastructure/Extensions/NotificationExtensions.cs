/*
 * Wraps notification and observable subscriptions so that an exception thrown by a handler is
 * caught instead of reaching the front's notification pipeline. The exception is logged only when
 * the delegate's target object is a FrontNotification; otherwise it is swallowed without a log
 * entry.
 */
using FensaRix.Infrastructure.FrontNotifications;
using Resto.Front.Api;
using System;

namespace FensaRix.Infrastructure.Extensions
{
    public static class NotificationExtensions
    {
        public static IDisposable SafeSubscribe<T>(this INotification<T> notification, Action<T> handler)
        {
            return notification.Subscribe(x => SafeExecute(handler, x));
        }

        public static IDisposable SafeSubscribe<TIn, TOut>(this INotification<TIn, TOut> notification, Func<TIn, TOut> handler)
        {
            return notification.Subscribe(x =>
            {
                try
                {
                    return handler(x);
                }
                catch (Exception e)
                {
                    (handler.Target as FrontNotification)?.LogError(e);
                    // A failing request handler answers with the default of TOut, for example null
                    // when TOut is a reference type such as a cheque.
                    return default;
                }
            });
        }

        public static IDisposable SafeSubscribe<T>(this IObservable<T> observable, Action<T> handler)
        {
            return observable.Subscribe(x => SafeExecute(handler, x));
        }

        private static void SafeExecute<T>(Action<T> handler, T parameter)
        {
            try
            {
                handler(parameter);
            }
            catch (Exception e)
            {
                (handler.Target as FrontNotification)?.LogError(e);
            }
        }
    }
}
