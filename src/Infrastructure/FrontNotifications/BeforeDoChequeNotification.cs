/*
 * Checks each order just before its cheque is done and records whether the order may later be
 * refunded. Handle looks the front order up in the plugin's order cache and stops at that point
 * when the cache has no such order. It throws OperationCanceledException when gift-certificate
 * dishes are present but no gift card was entered. Otherwise it stores a refund flag through
 * RefundCanBeSent for the operation service passed with the event. The flag is false only when the
 * configuration disables anonymous cards and the order carries neither a client nor a gift card
 * with a nonzero FensaRixId.
 */
using System;
using System.Reactive.Disposables;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.RefundCanBeSentRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Extensions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.UI;

namespace FensaRix.Infrastructure.FrontNotifications
{
    [Transient]
    public class BeforeDoChequeNotification : FrontNotification
    {
        private readonly IOptionsMonitor<Configuration> _configuration;
        private readonly IOrderCacheService _orderCache;

        public BeforeDoChequeNotification(INotificationService notificationService, IOptionsMonitor<Configuration> configuration, IOrderCacheService orderCache) : base(notificationService)
        {
            _configuration = configuration;
            _orderCache = orderCache;
            Logger = LogHost.GetLogger<BeforeDoChequeNotification>();
        }

        public override ILogger Logger { get; }
        /// <summary>
        /// Read through IOptionsMonitor on every access, so a reloaded configuration is used by the
        /// next cheque without recreating this object.
        /// </summary>
        private Configuration Configuration => _configuration.CurrentValue;

        protected override IDisposable Subscribe(INotificationService notificationService)
        {
            return notificationService.BeforeDoCheque.Subscribe(Handle);
        }

        private void Handle((IOrder order, IOperationService operationService, IViewManager viewManager) obj)
        {
            try
            {
                var order = obj.order;
                using (Logger.BeginScope(order.GetScopeName()))
                {
                    Logger.LogInformation("BeforeDoCheque");
                }
                _orderCache.TryGetOrder(order.Id, out var pluginOrder);
                // An order the cache doesn't know gets no refund flag at all; the method returns
                // before RefundCanBeSent is touched.
                if (pluginOrder == null)
                {
                    return;
                }

                if (pluginOrder.HasGiftCertificatesDishes() && pluginOrder.GiftCard == null)
                {
                    // The exception filter below lets this exception through, so it leaves Handle
                    // and reaches the notification source instead of only being logged.
                    throw new OperationCanceledException(Translate.NeedToInputCardToTopUp);
                }

                RefundCanBeSent.SetValueFor(order.Id, obj.operationService, !OrderCanNotBeRefund(pluginOrder));
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                LogError(ex);
            }
        }

        private bool OrderCanNotBeRefund(IPluginOrder pluginOrder)
        {
            // Example: AnonymousCardEnabled false, a client with FensaRixId 0 and no gift card
            // give true here, so SetValueFor receives false; with anonymous cards enabled this is
            // false whatever guests are attached.
            return AnonimousCardDisabled() && OrderHasNoGuests(pluginOrder);
        }

        private bool AnonimousCardDisabled()
        {
            return !Configuration.AnonymousCardEnabled;
        }

        private bool OrderHasNoGuests(IPluginOrder pluginOrder)
        {
            // A client or gift card counts as a guest only when it is present and has a nonzero
            // FensaRixId; a client whose FensaRixId is 0 counts the same as no client.
            return (pluginOrder.Client is null || pluginOrder.Client.FensaRixId == 0) && (pluginOrder.GiftCard is null || pluginOrder.GiftCard.FensaRixId == 0);
        }
    }
}
