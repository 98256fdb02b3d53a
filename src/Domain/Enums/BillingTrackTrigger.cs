/*
 * Events that trigger a billing record; each value carries a readable Description attribute.
 */
using System.ComponentModel;

namespace FensaRix.Domain.Enums;

public enum BillingTrackTrigger
{
    [Description("Start plugin")]
    StartPlugin,

    [Description("Registration by timer")]
    RegistrationByTimer,

    [Description("Cafe session opening")]
    CafeSessionOpening
}
