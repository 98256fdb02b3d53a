/*
 * Supplies the guest bill cheque when the front is about to print a bill. It looks up the cached
 * plugin order by id, or creates it, and asks the bill printing service to build the cheque. Log
 * entries are scoped by order id. Any failure is logged and turned into a null cheque, so the
 * exception does not reach the front.
 */
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.BillPrinting;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using System;
using Resto.Front.Api.Data.Cheques;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class GuestBillPrintingNotification : FrontNotification
{
    private readonly IOrderCacheService _orderCache;
    private readonly BillPrintingService _billPrintingService;

    public GuestBillPrintingNotification(
        INotificationService notificationService,
        IOrderCacheService orderCache,
        BillPrintingService billPrintingService)
        : base(notificationService)
    {
        _orderCache = orderCache;
        _billPrintingService = billPrintingService;
    }
    
    public override ILogger Logger { get; } = LogHost.GetLogger<GuestBillPrintingNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        return notificationService.BillChequePrinting.SafeSubscribe(Handle);
    }

    /// <summary>
    /// Unlike the other handlers here, this one returns a value to the front, and that value is the
    /// cheque to print.
    /// </summary>
    private BillCheque Handle(Guid orderId)
    {
        using (Logger.BeginScope(orderId.ToString()))
        {
            try
            {
                using (Logger.BeginScope(orderId.ToString()))
                {
                    Logger.LogInformation(nameof(GuestBillPrintingNotification));
                }
                
                // GetOrCreate keeps the printed bill based on the same cached order object that
                // the other handlers use.
                var order = _orderCache.GetOrCreate(orderId);
                return _billPrintingService.PrintBill(order, PluginContext.Operations);
            }
            catch (Exception ex)
            {
                LogError(ex);
                // On any exception a null cheque is returned in place of a result.
                return null;
            }
        }
    }
}
