/*
 * Runs when the cashier opens the payment screen. It loads the cached plugin order and refreshes
 * its client. If the order holds gift certificate dishes and no gift card is attached yet, it adds
 * a top-up. If a client is attached, it tries to convert the FensaRix discount into a bonus
 * payment. An order that has both a client and gift certificate dishes gets a warning message and
 * no conversion. Async services are awaited synchronously, so the front thread stays blocked until
 * they finish.
 */
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.TopUp;
using FensaRix.Infrastructure.Base;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.PaymentItems;
using FensaRix.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.OperationContexts;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class NavigatingToPaymentScreenNotification : FrontNotification
{
    private readonly IOrderCacheService _orderCache;
    private readonly IOptionsMonitor<Configuration> _configuration;
    private readonly IPaymentItemsService _paymentItemsService;
    private readonly ITopUpService _topUpService;

    public NavigatingToPaymentScreenNotification(INotificationService notificationService,
        IOrderCacheService orderCache, IOptionsMonitor<Configuration> configuration,
        IPaymentItemsService paymentItemsService, ITopUpService topUpService) : base(notificationService)
    {
        _orderCache = orderCache;
        _configuration = configuration;
        _paymentItemsService = paymentItemsService;
        _topUpService = topUpService;
    }
    
    public override ILogger Logger { get; } = LogHost.GetLogger<NavigatingToPaymentScreenNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.NavigatingToPaymentScreen.SafeSubscribe(tuple =>
        {
            Handle(tuple.Item1, tuple.Item2, tuple.Item3, tuple.Item4);
        });
    }

    private void Handle(IOrder order, IPointOfSale pointOfSale, IOperationService operationService,
        IViewManager viewManager)
    {
        try
        {
            Logger.LogInformation(nameof(NavigatingToPaymentScreenNotification));
            // Logs the first customer id, or null when the order has no customers.
            Logger.LogInformation("CustomerId: " + (order.CustomerIds.Any() ? (object)order.CustomerIds[0] : null));

            var pluginOrder = _orderCache.GetOrCreate(order.Id);
            HandleOrder(pluginOrder, operationService, viewManager);
        }
        catch (Exception exception)
        {
            LogError(exception);
        }
    }

    public void HandleOrder(Domain.Entities.Order.IPluginOrder pluginOrder, IOperationService operationService,
        IViewManager viewManager)
    {
        // When Program.IsMain is false, the thread is blocked for one second before the order is
        // read.
        if (Program.IsMain == false)
        {
            Task.Delay(1000).GetAwaiter().GetResult();
        }

        // The client is refreshed before the Client and GiftCard checks below, so those checks see
        // the current state.
        pluginOrder.UpdateClient();
        using (Logger.BeginScope(pluginOrder.GetScopeName()))
        {
            var hasGiftCard = pluginOrder.HasGiftCertificatesDishes();
            // A top-up is added only once: after it succeeds, GiftCard is expected to be set, so a
            // later visit to the payment screen skips this step.
            if (hasGiftCard && pluginOrder.GiftCard is null)
            {
                _topUpService.AddTopUp(pluginOrder, operationService, viewManager).GetAwaiter().GetResult();
            }
            
            if (pluginOrder.Client is not null)
            {
                // Discounts and bonuses are not allowed on gift certificate orders, so the method
                // warns the cashier and stops before the conversion.
                if (hasGiftCard)
                {
                    operationService.AddWarningMessage(Translate.CantApplyDiscountOrBonusesGiftcard, PluginInfo.Name);
                    return;
                }

                _paymentItemsService.TryConvertFensaRixDiscountToBonusPayment(pluginOrder, operationService);
            }
            else
            {
                // Without a client, nothing is converted and only the anonymous card setting is
                // logged.
                Logger.LogInformation($"AnonimousCard = {_configuration.CurrentValue.AnonymousCardEnabled}");
            }
        }
    }
}
