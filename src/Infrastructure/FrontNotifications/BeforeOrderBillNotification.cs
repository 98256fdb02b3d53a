/*
 * Recalculates loyalty data when an order's bill is about to be printed and stores it per
 * organization. Handle runs HandleNotificationAsync under a Polly policy that retries on
 * EntityModifiedException. Each attempt clears the order's saved error and refreshes the client
 * and loyalty of an order that is already cached. It then gets or creates the cached order and
 * saves one loyalty entry per organization returned by the calculation service. Any failure that
 * survives the retries is logged as critical and saved through ErrorRepository against the order.
 */
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Polly;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.ErrorRepository;
using FensaRix.Infrastructure.Repositories.LoyaltyDataRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.LoyaltyDataCalculator;
using Resto.Front.Api;
using Resto.Front.Api.Exceptions;

namespace FensaRix.Infrastructure.FrontNotifications
{
    [Transient]
    public class BeforeOrderBillNotification : FrontNotification
    {
        private readonly ILoyaltyDataCalculationService _loyaltyDataCalculationService;
        private readonly IOrderCacheService _orderCache;
        private readonly ILoyaltyDataRepository _loyaltyDataRepository;
        private readonly ErrorRepository _errorRepository;
        public BeforeOrderBillNotification(INotificationService notificationService,
                                           ILoyaltyDataCalculationService loyaltyDataCalculationService,
                                           IOrderCacheService orderCache, 
                                           ILoyaltyDataRepository loyaltyDataRepository, ErrorRepository errorRepository) : base(notificationService)
        {
            _loyaltyDataCalculationService = loyaltyDataCalculationService;
            _orderCache = orderCache;
            _loyaltyDataRepository = loyaltyDataRepository;
            _errorRepository = errorRepository;
            Logger = LogHost.GetLogger<BeforeOrderBillNotification>();
        }

        public override ILogger Logger { get; }

        protected override IDisposable Subscribe(INotificationService notificationService)
        {
            return notificationService.BeforeOrderBill.SafeSubscribe(Handle);
        }

        private void Handle((global::Resto.Front.Api.Data.Orders.IOrder order, 
            global::Resto.Front.Api.Data.Security.IUser user, 
            global::Resto.Front.Api.IOperationService operationService,
            global::Resto.Front.Api.UI.IViewManager viewManager) obj)
        {
            try
            {
                using (Logger.BeginScope(obj.order.Id.ToString()))
                {
                    Logger.LogInformation("Handle");
                }
                // Three retries after the first try, one second apart: up to four runs and about
                // three seconds of waiting before an EntityModifiedException is given up. Each
                // retry repeats all of HandleNotificationAsync, including the error clear and the
                // client update.
                var retryPolicy = Policy
                    .Handle<EntityModifiedException>()
                    .WaitAndRetry(3, _ => TimeSpan.FromSeconds(1));
                // Blocks on the async work so that Polly's synchronous Execute sees its
                // exceptions, and the catch below runs before Handle returns.
                retryPolicy.Execute(()=> HandleNotificationAsync(obj.order.Id, obj.operationService).GetAwaiter().GetResult());
            }
            catch (Exception e)
            {
                // Catches everything, including an EntityModifiedException left after the last
                // retry, so no exception leaves Handle; the message is kept for the order through
                // SaveError.
                Logger.LogCritical(e, "Critical error, cannot split order by organizations. WriteOff Bonuses will be zero: ");
                _errorRepository.SaveError(obj.order.Id, e.Message, obj.operationService);
            }
        }

        private async Task HandleNotificationAsync(Guid orderId, IOperationService operationService)
        {
            // Cleared first, so an error stored by an earlier bill is gone once this attempt
            // succeeds; if a later step throws, the catch in Handle saves a new one.
            _errorRepository.TryClear(orderId, operationService);
            
            HandleRepeatingChequePrinting(orderId);
            
            var pluginOrder = _orderCache.GetOrCreate(orderId);
            await SetBonusesForOrderByOrganizations(pluginOrder, operationService).ConfigureAwait(false);
        }

        private void HandleRepeatingChequePrinting(Guid orderId)
        {
            // Only an order already in the cache is refreshed here; an order seen for the first
            // time is created by GetOrCreate below without this step.
            if (_orderCache.TryGetOrder(orderId, out var pluginOrder))
            {
                using (Logger.BeginScope(pluginOrder.GetScopeName()))
                {
                    Logger.LogInformation(pluginOrder.Client?.GetInfo() ?? "Client was null");
                }

                pluginOrder.UpdateClient();
                _orderCache.UpdateLoyalty(pluginOrder);
            }
        }

        private async Task SetBonusesForOrderByOrganizations(IPluginOrder pluginOrder, IOperationService operationService)
        {
            var overwriteDictionary = await  _loyaltyDataCalculationService.CalculateLoyaltyDataByOrganizations(pluginOrder).ConfigureAwait(false);
            foreach (var keyValuePair in overwriteDictionary)
            {
                // Each key/value pair from the calculation is saved separately under the front
                // order's Id; an empty result saves nothing.
                _loyaltyDataRepository.SaveLoyaltyForOrganization(pluginOrder.GetFrontOrder().Id, keyValuePair, operationService);
            }
        }
    }
}
