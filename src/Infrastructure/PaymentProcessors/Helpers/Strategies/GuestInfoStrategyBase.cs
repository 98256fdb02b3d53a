/*
 * Shared flow for getting guest information. Create chooses the strategy by whether the order has
 * a client, and GetInfo runs that strategy's PrepareInfo and then checks the result. GetInfo
 * stores the view manager controller before calling PrepareInfo, because subclasses read
 * ViewManagerController and it throws while unset. After PrepareInfo the order must carry a
 * client. If the transaction locker blocks that client's FensaRixId, payment stops with
 * PaymentActionFailedException.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.TransactionLocker;
using FensaRix.Infrastructure.UI;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Resources;

namespace FensaRix.Infrastructure.PaymentProcessors.Helpers.Strategies
{
    public abstract class GuestInfoStrategyBase
    {
        protected readonly IPluginOrder PluginOrder;
        protected readonly IFensaRixRepository FensaRixRepository;
        private ViewManagerController _viewManagerController;
        
        protected abstract ILogger Logger { get; }

        protected GuestInfoStrategyBase(IPluginOrder pluginOrder, IFensaRixRepository fensaRixRepository)
        {
            PluginOrder = pluginOrder;
            FensaRixRepository = fensaRixRepository;
        }

        public static GuestInfoStrategyBase Create(IPluginOrder pluginOrder, IFensaRixRepository fensaRixRepository)
        {
            return pluginOrder.Client != null ? new ClientInOrderStrategy(pluginOrder, fensaRixRepository) : new OrderWithoutClientStrategy(pluginOrder, fensaRixRepository);
        }

        public async Task<GuestInfo> GetInfo(ViewManagerController viewManagerController, ITransactionLockerService lockerService)
        {
            using (Logger.BeginScope(PluginOrder.GetScopeName()))
            {
                ViewManagerController = viewManagerController;
                var guestInfo = await PrepareInfo().ConfigureAwait(false);

                // OrderWithoutClientStrategy assigns the client inside PrepareInfo, so this throws
                // only when a strategy returns without one.
                if (PluginOrder.Client is null)
                {
                    throw new InvalidOperationException("Client cannot be null");
                }

                if (lockerService.CheckClientBlock(PluginOrder.Client.FensaRixId))
                {
                    throw new global::Resto.Front.Api.Exceptions.PaymentActionFailedException(
                        string.Format(Translate.CustomerHasPendingTransaction, PluginOrder.Client.FullName));
                }

                return guestInfo;
            }
        }

        protected abstract Task<GuestInfo> PrepareInfo();

        /// <summary>
        /// Set on each GetInfo call; the strategy keeps the last controller afterwards.
        /// </summary>
        protected ViewManagerController ViewManagerController
        {
            get => _viewManagerController ?? throw new InvalidOperationException($"{nameof(ViewManagerController)} cannot be null");
            set => _viewManagerController = value;
        }
    }
}
