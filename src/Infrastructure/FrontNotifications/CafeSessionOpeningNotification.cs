/*
 * Reacts to the cafe session opening by logging the event and recording a billing track call with
 * the session-opening trigger. The handler keeps no state and returns nothing.
 */
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.Billing;
using Microsoft.Extensions.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.UI;
using System;

namespace FensaRix.Infrastructure.FrontNotifications;

[Transient]
public class CafeSessionOpeningNotification : FrontNotification
{
    private readonly IBillingService _billingService;

    public CafeSessionOpeningNotification(
        INotificationService notificationService,
        IBillingService billingService)
        : base(notificationService)
    {
        _billingService = billingService;
    }

    public override ILogger Logger { get; } = LogHost.GetLogger<CafeSessionOpeningNotification>();

    protected override IDisposable Subscribe(INotificationService notificationService)
    {
        // The notification payload is discarded; the handler needs nothing from it.
        return notificationService.CafeSessionOpening.SafeSubscribe(_ =>
        {
            Handle();
        });
    }

    private void Handle()
    {
        Logger.LogInformation(nameof(CafeSessionOpeningNotification));
        // The session-opening trigger tells the billing service which event caused this call.
        _billingService.Track(BillingTrackTrigger.CafeSessionOpening);
    }
}
