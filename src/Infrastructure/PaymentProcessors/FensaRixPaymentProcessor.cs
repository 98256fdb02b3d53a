/*
 * Runs the loyalty payment flow for an order. GetPaymentData fetches the guest's discount and
 * bonus data, builds the actions the loyalty window may offer, shows that window and turns the
 * chosen action into a BonusPaymentItem stored on the plugin order. It loops again when the guest
 * is changed. Bonus spend is capped by the bonus limit, which SetBonusLimitIfNeeded may overwrite
 * with per-organization data when organizations are configured and the order is at Bill status.
 * When the payment item later lands on the front order, OnPaymentAdded reads the stored
 * BonusPaymentItem and fixes the item's sum so it stays within what is left to pay.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.ExternalData;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.PaymentProcessors.Helpers;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.LoyaltyActionsWindow;
using FensaRix.Infrastructure.Services.ScopedServiceFactory;
using FensaRix.Infrastructure.UI;
using FensaRix.Infrastructure.UI.LoyaltyActionsWindow;
using FensaRix.Resources;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.PaymentProcessors
{
    [Singletone]
    public class FensaRixPaymentProcessor : PluginPaymentProcessorBase
    {
        /// <summary>
        /// The same key is returned as PaymentSystemKey and matched in TryFindPaymentType to find
        /// the front payment type bound to this processor.
        /// </summary>
        internal const string FensaRixPaymentSystemKey = "FensaRix";
        private readonly Func<List<Organization>> _organizations;
        private readonly IScopedServiceFactory _scopedServiceFactory;
        private readonly ILoyaltyActionsWindowService _loyaltyActionsWindowService;

        public override string PaymentSystemKey => FensaRixPaymentSystemKey;
        public override string PaymentSystemName => "FensaRix";

        public FensaRixPaymentProcessor(
            ILogger<FensaRixPaymentProcessor> logger,
            IOptionsMonitor<List<Organization>> organizationsMonitor,
            IFensaRixRepository fensaRixRepository,
            IScopedServiceFactory scopedServiceFactory,
            IOrderCacheService orderCache,
            ILoyaltyActionsWindowService loyaltyActionsWindowService) : base(logger, fensaRixRepository, orderCache)
        {
            _scopedServiceFactory = scopedServiceFactory;
            _loyaltyActionsWindowService = loyaltyActionsWindowService;
            // Reads CurrentValue on every call, so later changes to the configured organization
            // list are seen without rebuilding this processor.
            _organizations = () => organizationsMonitor.CurrentValue;
        }

        protected override async Task GetPaymentData(IPluginOrder pluginOrder, IPaymentType paymentType,
            ViewManagerController viewManagerController)
        {
            // Only ChangeGuest repeats the loop: ProcessLoyaltyAction clears the client, and the
            // next pass calls PrepareClientLoyalty again for a new guest. Apply actions return
            // with the payment item stored, and Save and RemoveGuest cancel the payment action.
            while (true)
            {
                var clientLoyalty = await PrepareClientLoyalty(pluginOrder, viewManagerController)
                    .ConfigureAwait(false);

                if (pluginOrder.Client == null)
                    throw new InvalidOperationException($"Client cannot be null");

                var availableActions = BuildAvailableActions(pluginOrder.Client.IsCheckinedFromPaymentScreen,
                    clientLoyalty);

                var userAction = _loyaltyActionsWindowService.ShowLoyaltyActionsWindow(pluginOrder.Client,
                    availableActions);

                Logger.LogInformation("User selected '{UserAction}' on LoyaltyActionsWindow", userAction);

                // Runs before the switch so the payment item is stored, or the client cleared,
                // whichever way the loop then goes. Undefined or unknown actions throw
                // ArgumentOutOfRangeException here and never reach the switch.
                ProcessLoyaltyAction(pluginOrder, paymentType, userAction, clientLoyalty);
                switch (userAction)
                {
                    case LoyaltyWindowAction.ApplyDiscount:
                    case LoyaltyWindowAction.ApplyBonuses:
                    case LoyaltyWindowAction.ApplyDiscountAndBonuses:
                        return;

                    case LoyaltyWindowAction.Save:
                    case LoyaltyWindowAction.RemoveGuest:
                        throw new PaymentActionCancelledException();

                    case LoyaltyWindowAction.ChangeGuest:
                        continue;
                }
            }
        }

        /// <summary>
        /// Gets guest info from a freshly scoped IGuestInfoHelper whose strategy is set from the
        /// order, and asks the repository for the discount on the front order for that client id.
        /// It then writes both into the client's existing Loyalty object, so the returned object is
        /// the one held by pluginOrder.Client.
        /// </summary>
        private async Task<Loyalty> PrepareClientLoyalty(IPluginOrder pluginOrder,
            ViewManagerController viewManagerController)
        {
            var guestInfo = await _scopedServiceFactory.UpdateScopeAndGetScopedService<IGuestInfoHelper>()
                .SetStrategy(pluginOrder)
                .Get(viewManagerController).ConfigureAwait(false);

            var discountResult = await FensaRixRepository.GetDiscountAsync(pluginOrder.GetFrontOrder(),
                guestInfo.ClientId).ConfigureAwait(false);

            if (pluginOrder.Client == null)
                throw new InvalidOperationException($"Client cannot be null");

            var loyalty = pluginOrder.Client.Loyalty;
            loyalty.Update(discountResult, guestInfo);

            // The organization bonus limit is applied only when at least one organization is
            // configured and the front order is in Bill status; otherwise the limit set by Update
            // stays.
            if (_organizations().Any() &&
                pluginOrder.GetFrontOrder().Status == OrderStatus.Bill)
            {
                SetBonusLimitIfNeeded(pluginOrder, loyalty);
            }

            return loyalty;
        }

        /// <summary>
        /// Asks PaymentSumByOrganization for a limit based on the front order. A null result keeps
        /// the current limit and only logs it with the organization name.
        /// </summary>
        private void SetBonusLimitIfNeeded(IPluginOrder pluginOrder, Loyalty clientLoyalty)
        {
            var paymentSumByOrganization = new PaymentSumByOrganization(pluginOrder.GetFrontOrder());
            var bonusLimit = paymentSumByOrganization.Get(out var organizationName);
            if (bonusLimit != null)
            {
                clientLoyalty.Balance.Bonus.Limit = bonusLimit.Value;
                Logger.LogInformation(
                    "Organization: {OrganizationName}. ExternalDataBonusesLimit: {BonusLimit}", organizationName,
                    clientLoyalty.Balance.Bonus.Limit);
            }
            else
            {
                Logger.LogInformation(
                    "Organization: {OrganizationName}. ExternalData not found. Current bonus limit: {BonusLimit}",
                    organizationName,
                    clientLoyalty.Balance.Bonus.Limit);
            }
        }

        /// <summary>
        /// Payment actions come first, then guest actions, then Save. Example: discount 0, bonus
        /// limit 200 and a check-in from the payment screen give ApplyBonuses, RemoveGuest,
        /// ChangeGuest, Save.
        /// </summary>
        public List<LoyaltyWindowAction> BuildAvailableActions(bool isCheckinedFromPaymentScreen,
            Loyalty clientLoyalty)
        {
            var availableActions = new List<LoyaltyWindowAction>();

            AddPaymentActionsIfNeeded(clientLoyalty, availableActions);

            if (isCheckinedFromPaymentScreen)
            {
                availableActions.Add(LoyaltyWindowAction.RemoveGuest);
                availableActions.Add(LoyaltyWindowAction.ChangeGuest);
            }

            // Save is offered only when there is no discount. With discount 50 and limit 0, the
            // list is just ApplyDiscount, plus the guest actions for a payment-screen check-in.
            if (clientLoyalty.DiscountSum == 0)
                availableActions.Add(LoyaltyWindowAction.Save);

            return availableActions;
        }

        private static void AddPaymentActionsIfNeeded(Loyalty clientLoyalty,
            List<LoyaltyWindowAction> actions)
        {
            // A null Loyalty, Balance or Bonus, a negative discount or a negative limit matches no
            // case and adds nothing.
            switch (clientLoyalty?.DiscountSum)
            {
                case > 0 when clientLoyalty.Balance?.Bonus is {Limit: 0}:
                    actions.Add(LoyaltyWindowAction.ApplyDiscount);
                    break;

                case 0 when clientLoyalty.Balance?.Bonus is {Limit: 0}:
                    break;

                // With both a discount and a positive limit, the combined action is listed before
                // discount alone.
                case > 0 when clientLoyalty.Balance?.Bonus is {Limit: > 0}:
                    actions.Add(LoyaltyWindowAction.ApplyDiscountAndBonuses);
                    actions.Add(LoyaltyWindowAction.ApplyDiscount);
                    break;

                case 0 when clientLoyalty.Balance?.Bonus is {Limit: > 0}:
                    actions.Add(LoyaltyWindowAction.ApplyBonuses);
                    break;
            }
        }

        /// <summary>
        /// Each apply action stores one BonusPaymentItem through AddOrReplace, replacing any
        /// earlier one. ApplyDiscount stores the discount, ApplyBonuses stores the capped bonus
        /// amount, and ApplyDiscountAndBonuses stores their total. Example: a discount of 50 and
        /// capped bonuses of 120 give an item of 170.
        /// </summary>
        public void ProcessLoyaltyAction(IPluginOrder pluginOrder, IPaymentType paymentType,
            LoyaltyWindowAction userAction, Loyalty clientLoyalty)
        {
            switch (userAction)
            {
                case LoyaltyWindowAction.ApplyDiscount:
                    pluginOrder.PaymentItems.AddOrReplace(new BonusPaymentItem(clientLoyalty.DiscountSum, paymentType));
                    break;
                case LoyaltyWindowAction.ApplyBonuses:
                    pluginOrder.PaymentItems.AddOrReplace(new BonusPaymentItem(
                        CalculateApplicableBonusPayment(pluginOrder, clientLoyalty),
                        paymentType));
                    break;
                case LoyaltyWindowAction.ApplyDiscountAndBonuses:
                    pluginOrder.PaymentItems.AddOrReplace(new BonusPaymentItem(
                        CalculateApplicableBonusPayment(pluginOrder, clientLoyalty) + clientLoyalty.DiscountSum,
                        paymentType));
                    break;
                // Both guest actions clear the client; GetPaymentData then cancels for RemoveGuest
                // and asks for a new guest for ChangeGuest.
                case LoyaltyWindowAction.RemoveGuest:
                    pluginOrder.Client = null;
                    break;

                case LoyaltyWindowAction.ChangeGuest:
                    pluginOrder.Client = null;
                    break;

                case LoyaltyWindowAction.Save:
                    break;
                case LoyaltyWindowAction.Undefined:
                default:
                    throw new ArgumentOutOfRangeException(nameof(userAction));
            }
        }

        /// <summary>
        /// Bonuses may cover what remains after the discount and any prepayments, never more than
        /// the limit and never below zero. Example: ResultSum 1000, discount 100, prepay 300 and
        /// limit 800 give min(800, 600) = 600. With prepay 950 the remainder is -50 and the result
        /// is 0.
        /// </summary>
        public decimal CalculateApplicableBonusPayment(IPluginOrder pluginOrder, Loyalty clientLoyalty)
        {
            var frontOrder = pluginOrder.GetFrontOrder();
            var prepayPaymentsSum = frontOrder.Payments
                .Where(x => x.IsPrepay)
                .Sum(x => x.Sum);

            var sumToPayExceptDiscount = frontOrder.ResultSum - clientLoyalty.DiscountSum - prepayPaymentsSum;

            return Math.Max(0, Math.Min(clientLoyalty.Balance.Bonus.Limit, sumToPayExceptDiscount));
        }

        /// <summary>
        /// The base calls this before GetPaymentData. Either failure throws
        /// PaymentActionFailedException, which the base logs and rethrows, so the loyalty window is
        /// not shown.
        /// </summary>
        protected override void ValidateOrder(IPluginOrder pluginOrder)
        {
            CheckPaymentSumOverflow(pluginOrder.GetFrontOrder());
            if (pluginOrder.HasTopUpDeposit())
            {
                Logger.LogInformation(
                    "FensaRix payment not added - cannot apply a discount or bonus when paying for a gift certificate.");
                throw new PaymentActionFailedException(Translate.CantApplyDiscountOrBonusesCertificate);
            }
        }

        protected override void OnPaymentAdded(IPluginOrder pluginOrder, IPaymentItem paymentItem,
            IOperationService operationService)
        {
            // Chooses the sum to fix for the stored bonus item. DeliveryByCourier and
            // DeliveryByClient orders use ResultSum minus non-prepay payments of other payment
            // types, and other orders use GetLeftToPaySum. A stored sum within that amount is
            // kept; otherwise the amount left is rounded down. Example: stored 170 and 150.75 left
            // give 150.
            decimal GetSumToAdd(PaymentItem pluginPaymentItem)
            {
                var iikoOrderType = pluginOrder.GetFrontOrder().OrderType;
                var isDeliveryOrder = iikoOrderType != null && (iikoOrderType.OrderServiceType ==
                                                                OrderServiceTypes.DeliveryByCourier ||
                                                                iikoOrderType.OrderServiceType ==
                                                                OrderServiceTypes.DeliveryByClient);

                decimal sumLeftToPay;
                if (isDeliveryOrder)
                {
                    var otherPaymentItemsSum = pluginOrder.GetFrontOrder().Payments
                        .Where(x => x.Type.Kind != PaymentTypeKind.Prepay &&
                                     x.Type.Id != pluginPaymentItem.PaymentType.Id)
                        .Sum(x => x.Sum);
                    sumLeftToPay = pluginOrder.GetFrontOrder().ResultSum -
                                   otherPaymentItemsSum;
                }
                else
                {
                    sumLeftToPay =
                        pluginOrder.GetLeftToPaySum();
                }

                return pluginPaymentItem.Sum <= sumLeftToPay
                    ? pluginPaymentItem.Sum
                    : Math.Floor(sumLeftToPay);
            }

            if (pluginOrder.Client == null)
                throw new InvalidOperationException($"Client cannot be null");

            // The discount part is passed to ChangePaymentItemSum together with the fixed sum and
            // the item's stored sum.
            var paySum = pluginOrder.Client.Loyalty.DiscountSum;

            var bonusPaymentItems = pluginOrder.PaymentItems.GetAll().OfType<BonusPaymentItem>().ToList();

            // Single() throws if more than one BonusPaymentItem is stored, and the base then
            // deletes the added payment. With no stored item, the added payment is set to zero.
            if (bonusPaymentItems.Any())
            {
                var bonusPaymentItem = bonusPaymentItems.Single();
                var sumToAdd = GetSumToAdd(bonusPaymentItem);

                operationService.ChangePaymentItemSum(sumToAdd, paySum, bonusPaymentItem.Sum, paymentItem,
                    pluginOrder.GetFrontOrder(),
                    Constants.GodCredentials);
                Logger.LogInformation("Payment '{PaymentTypeName}' fixed at {SumToAdd}.",
                    bonusPaymentItem.PaymentType.Name, sumToAdd);
            }
            else
            {
                operationService.ChangePaymentItemSum(0, 0, 0, paymentItem, pluginOrder.GetFrontOrder(),
                    Constants.GodCredentials);
            }
        }

        /// <summary>
        /// Returns null when no payment type carries this key. SingleOrDefault throws if more than
        /// one does.
        /// </summary>
        internal static IPaymentType TryFindPaymentType()
        {
            return PluginContext.Operations.GetPaymentTypes()
                .SingleOrDefault(x => PluginContext.Operations.GetPaymentSystemKey(x) == FensaRixPaymentSystemKey);
        }
    }
}
