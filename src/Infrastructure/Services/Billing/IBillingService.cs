/*
 * Tracks billing for a given BillingTrackTrigger.
 */
using System.Threading.Tasks;
using FensaRix.Domain.Enums;

namespace FensaRix.Infrastructure.Services.Billing
{
    public interface IBillingService
    {
        Task Track(BillingTrackTrigger billingTrackTrigger);
    }
}
