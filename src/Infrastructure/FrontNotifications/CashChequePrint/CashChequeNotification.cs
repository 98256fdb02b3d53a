/*
 * Answers the front's cash cheque printing request for an order with an extra guest block, or with
 * null when nothing should be added. Handle skips closed orders, records the order id in the
 * cheque cache and takes the cached plugin order. It asks the creator for the block only when the
 * order has a client and the configuration turns guest printing on. Any exception is logged under
 * the order id, and null is returned.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.Orders.CashCheque;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;
using Resto.Front.Api.Data.Cheques;
using System;
using System.Reactive;
using static FensaRix.Infrastructure.Extensions.NotificationExtensions;
using static FensaRix.Infrastructure.Extensions.OrderExtensions;
using static Resto.Front.Api.Data.Orders.OrderStatus;

namespace FensaRix.Infrastructure.FrontNotifications.CashChequePrint
{
    [Transient]
    public class CashChequeNotification : FrontNotification
    {
        private readonly IOrderCacheService _orderCache;
        private readonly IOptionsMonitor<Configuration> _configuration;
        private readonly ICashChequeCreator _cashChequeCreator;
        private readonly ICashChequeCacheService _cashChequeCacheService;
        private readonly IOperationService _operationService;

        public CashChequeNotification(INotificationService notificationService, IOrderCacheService orderCache, IOptionsMonitor<Configuration> configuration, ICashChequeCreator cashChequeCreator, ICashChequeCacheService cashChequeCacheService, IOperationService operationService)
            : base(notificationService)
        {
            _orderCache = orderCache;
            _configuration = configuration;
            _cashChequeCreator = cashChequeCreator;
            _cashChequeCacheService = cashChequeCacheService;
            _operationService = operationService;
            Logger = LogHost.GetLogger<CashChequeNotification>();
        }

        public override ILogger Logger { get; }

        protected override IDisposable Subscribe(INotificationService notificationService)
        {
            // Handle returns a cheque, so this uses the request and response overload of
            // SafeSubscribe, whose fallback is also null.
            return notificationService.CashChequePrinting.SafeSubscribe(Handle);
        }

        public CashCheque Handle(Guid orderId)
        {
            try
            {
                var storedOrder = _operationService.GetOrderById(orderId);
                // A closed order gets no addition and is not recorded in the cheque cache either.
                if (storedOrder.Status == Closed)
                    return null;

                return HandlePayCashChequeForOrder(orderId);
            }
            catch (Exception e)
            {
                using (Logger.BeginScope(orderId.ToString()))
                {
                    LogError(e);
                }

                return null;
            }
        }

        private CashCheque HandlePayCashChequeForOrder(Guid orderId)
        {
            // This scope covers only the single log entry, tagging it with the order id.
            using (Logger.BeginScope(orderId.ToString()))
            {
                Logger.LogInformation($"{nameof(CashChequeNotification)}");
            }

            // The id is recorded before the order lookup, so it stays in the cache even if
            // building the cheque fails later.
            _cashChequeCacheService.Add(orderId);

            var pluginOrder = _orderCache.GetOrCreate(orderId);

            return GetCashChequeForOrder(pluginOrder);
        }

        public CashCheque GetCashChequeForOrder(IPluginOrder pluginOrder)
        {
            // This check runs before creation because the creator reads the client's name and
            // loyalty data without null checks.
            if (!NeedToPrintGuestInfo(pluginOrder)) return null;

            return _cashChequeCreator.Create(pluginOrder);
        }

        private bool NeedToPrintGuestInfo(IPluginOrder pluginOrder)
        {
            return pluginOrder.Client != null
                && _configuration.CurrentValue.PrintGuestInfoOnCashCheque;
        }
    }
}
