/*
 * Gets guest information for an order through a strategy chosen per order. SetStrategy must run
 * first: it picks the strategy with GuestInfoStrategyBase.Create and returns this, so calls chain
 * as SetStrategy(order).Get(controller). Get without a prior SetStrategy throws
 * InvalidOperationException. The chosen strategy stays on this instance until SetStrategy is
 * called again.
 */
using System;
using System.Threading.Tasks;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Services.TransactionLocker;
using FensaRix.Infrastructure.PaymentProcessors.Helpers.Strategies;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.UI;

namespace FensaRix.Infrastructure.PaymentProcessors.Helpers
{
    [Scoped(typeof(IGuestInfoHelper))]
    public class GuestInfoHelper : IGuestInfoHelper
    {
        private readonly IFensaRixRepository _fensaRixRepository;
        private readonly ITransactionLockerService _lockerService;
        private GuestInfoStrategyBase _strategy;
        
        public GuestInfoHelper(IFensaRixRepository fensaRixRepository, ITransactionLockerService lockerService)
        {
            _fensaRixRepository = fensaRixRepository;
            _lockerService = lockerService; 
        }

        private GuestInfoStrategyBase Strategy
        {
            get => _strategy ?? throw new InvalidOperationException("Should use SetStrategy before");
            set => _strategy = value;
        }

        public Task<GuestInfo> Get(ViewManagerController viewManagerController)
            => Strategy.GetInfo(viewManagerController, _lockerService);

        public IGuestInfoHelper SetStrategy(IPluginOrder pluginOrder)
        {
            Strategy = GuestInfoStrategyBase.Create(pluginOrder, _fensaRixRepository);
            return this;
        }
    }
}
