/*
 * Adds a top-up to a plugin order in one of two ways. One uses the front's operation service and
 * view manager; the other uses a chosen payment type and the plugin's own view manager controller.
 */
using System.Threading.Tasks;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.UI;
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;

namespace FensaRix.Domain.Services.TopUp
{
    public interface ITopUpService
    {
        Task AddTopUp(IPluginOrder pluginOrder, IOperationService operationService, IViewManager viewManager);
        Task AddTopUp(IPluginOrder pluginOrder, IPaymentType paymentType, ViewManagerController viewManagerController);
    }
}
