/*
 * SetStrategy returns an IGuestInfoHelper, so it can be chained before Get, which fetches guest
 * info using a view manager controller.
 */
using System.Threading.Tasks;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.UI;

namespace FensaRix.Infrastructure.PaymentProcessors.Helpers
{
    public interface IGuestInfoHelper
    {
        Task<GuestInfo> Get(ViewManagerController viewManagerController);
        IGuestInfoHelper SetStrategy(IPluginOrder pluginOrder);
    }
}
