/*
 * Handles changes to delivery orders by turning a configured front discount into a bonus payment.
 * The configuration is read on every event through the options monitor, so a changed discount id
 * takes effect without resubscribing. When no discount id is set, the handler does nothing.
 * Failures are caught inside the handler and are never passed back to the event source.
 */
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.PaymentItems;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Orders;
using System;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class DeliveryOrderChangedFrontNotification : FrontNotification
{
    private readonly IOptionsMonitor<Configuration> _configuration;
    private readonly IPaymentItemsService _paymentItemsService;

    public DeliveryOrderChangedFrontNotification(INotificationService notificationService,
        IOptionsMonitor<Configuration> configuration, IPaymentItemsService paymentItemsService) : base(notificationService)
    {
        _configuration = configuration;
        _paymentItemsService = paymentItemsService;
    }

    public override ILogger Logger { get; } = LogHost.GetLogger<DeliveryOrderChangedFrontNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.DeliveryOrderChanged.SafeSubscribe(eventArgs =>
        {
            // The operation service comes from the plugin context at event time rather than from
            // the constructor.
            Handle(eventArgs.Entity, PluginContext.Operations);
        });
    }

    private void Handle(IDeliveryOrder deliveryOrder, IOperationService operationService)
    {
        try
        {
            Guid discountId = _configuration.CurrentValue.DeliveriesDiscountId;
            // An empty Guid means no delivery discount is configured, so the conversion is
            // skipped.
            if (discountId == default)
            {
                return;
            }

            // The front delivery order is wrapped so the payment items service can work on the
            // plugin order type.
            var order = new PluginDeliveryOrder(deliveryOrder);
            _paymentItemsService.TryConvertFrontDiscountToBonusPayment(order, discountId, operationService);
        }
        catch (EntityAlreadyInUseException)
        {
        }
        catch (Exception exception)
        {
            // Any other failure is logged through the base class. An EntityAlreadyInUseException
            // is swallowed above without logging.
            LogError(exception);
        }
    }
}
