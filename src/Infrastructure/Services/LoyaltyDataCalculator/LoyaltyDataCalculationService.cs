/*
 * Computes bonus limits and discounts for an order, split by organization. Orders with no client,
 * with no organizations configured, or with a nonzero prepayment get an empty result. Otherwise,
 * non-deleted product items and their non-deleted modifiers are grouped by matching each item's
 * kitchen name against every organization's cooking sections. The repository is asked once for the
 * client's bonus balance and once per matching organization for a discount. Each organization's
 * bonus is capped so the running total stays within a non-negative balance, and results are logged
 * per organization.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Domain.Entities.Order;
using FensaRix.Infrastructure.Repositories.FensaRixRepository;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Logging;
using FensaRix.Domain.Entities;
using Resto.Front.Api.Data.Orders;
using System.Text;

namespace FensaRix.Infrastructure.Services.LoyaltyDataCalculator
{
    [Transient(typeof(ILoyaltyDataCalculationService))]
    public class LoyaltyDataCalculationService : ILoyaltyDataCalculationService
    {
        private readonly IOptionsMonitor<Configuration> _configuration;
        private readonly IFensaRixRepository _fensaRixRepository;
        private readonly ILogger<LoyaltyDataCalculationService> _logger;

        public LoyaltyDataCalculationService(IOptionsMonitor<Configuration> configuration, IFensaRixRepository fensaRixRepository)
        {
            _configuration = configuration;
            _fensaRixRepository = fensaRixRepository;
            _logger = LogHost.GetLogger<LoyaltyDataCalculationService>();
        }

        public Task<Dictionary<Organization, (decimal maxBonus, decimal discountSum)>> CalculateLoyaltyDataByOrganizations(IPluginOrder pluginOrder)
        {
            using var scope = _logger.BeginScope(pluginOrder.GetScopeName());
            // The client check comes first, so an order without a client skips the prepay check,
            // its logging and the calculation.
            return pluginOrder.Client != null && NeedToCalculateBonuses(pluginOrder) 
                ? CalculateLoyaltyData(pluginOrder.Client.FensaRixId, pluginOrder.GetFrontOrder()) 
                : Task.FromResult(new Dictionary<Organization, (decimal maxBonus, decimal discountSum)>());
        }

        /// <summary>
        /// Public so callers can test the same precondition. Returns false when no organizations
        /// are configured or when a prepayment is present.
        /// </summary>
        public bool NeedToCalculateBonuses(IPluginOrder order)
            => _configuration.CurrentValue.Organizations.Any() && !HasPrepaySum(order.GetFrontOrder());

        private bool HasPrepaySum(IOrder order)
        {
            // Prepayments are summed, so amounts that cancel out count as no prepay: +50 and -50
            // give 0, and the order is still calculated.
            var prepaySum = order.Payments.Where(x => x.IsPrepay).Sum(x => x.Sum);
            var shouldBeSkipped = prepaySum != decimal.Zero;
            _logger.LogInformation(shouldBeSkipped 
                ? $"Order #{order.Number} has prepay = {prepaySum}" 
                : $"Order #{order.Number} has no prepay");

            return shouldBeSkipped;
        }

        private async Task<Dictionary<Organization, (decimal maxBonus, decimal discountSum)>> CalculateLoyaltyData(
            int clientId,
            IOrder order)
        {
            // Fetched once per order; every organization's cap below is computed against this
            // single balance.
            var bonusesBalance = await _fensaRixRepository.GetBonusBalance(order, clientId)
                                                                  .ConfigureAwait(false);

            var loyaltyDataByOrganizations = new Dictionary<Organization, (decimal maxBonus, decimal discountSum)>();            
            // SplitOrderItems yields lazily, so groups are built and logged as the loop advances,
            // and organizations with no items are never queried.
            foreach (var (organization, itemsForOrganization) in SplitOrderItems(order.Items))
            {
                // Bonuses already granted to earlier organizations, in configuration order, so
                // earlier organizations get first claim on the balance.
                var currentBonusesTotalSum = loyaltyDataByOrganizations.Sum(x => x.Value.maxBonus);
                var discount = await _fensaRixRepository
                                    .GetDiscountAsync(order, itemsForOrganization, clientId)
                                    .ConfigureAwait(false);
                var bonus = GetMaxBonus(currentBonusesTotalSum, bonusesBalance, discount.MaxBonus);
                // Organization keys must be distinct, because Dictionary.Add throws
                // ArgumentException on a duplicate key.
                loyaltyDataByOrganizations.Add(organization, (bonus, discount.SumDiscount));
            }

            LogLoyaltyData(loyaltyDataByOrganizations);

            return loyaltyDataByOrganizations;
        }

        private IEnumerable<(Organization organization, List<OrderItemEntity> itemsForOrganization)> SplitOrderItems(IEnumerable<IOrderRootItem> orderItems)
        {
            var orderProductItemsNotDeleted = GetNotDeletedOrderProductItems(orderItems);
            var orderModifierItemsNotDeleted = GetNotDeletedOrderModifierItems(orderProductItemsNotDeleted);

            return SplitOrderItemsByOrganizations(orderProductItemsNotDeleted, orderModifierItemsNotDeleted);
        }

        /// <summary>
        /// Deleted root items are filtered out first, then only product items are kept. ToList
        /// fixes the result, which is enumerated again for modifiers and mapping.
        /// </summary>
        private static IEnumerable<IOrderProductItem> GetNotDeletedOrderProductItems(IEnumerable<IOrderRootItem> orderProductItems)
            => orderProductItems.Where(x => !x.Deleted).OfType<IOrderProductItem>().ToList();

        /// <summary>
        /// Modifiers are taken only from surviving products, so modifiers of deleted products are
        /// excluded along with deleted modifiers.
        /// </summary>
        private static IEnumerable<IOrderModifierItem> GetNotDeletedOrderModifierItems(IEnumerable<IOrderProductItem> orderProductItems)
            => orderProductItems.SelectMany(x => x.AssignedModifiers.Where(e => !e.Deleted)).ToList();

        public IEnumerable<(Organization organization, List<OrderItemEntity> itemsForOrganization)> SplitOrderItemsByOrganizations(
            IEnumerable<IOrderProductItem> orderProductItems, IEnumerable<IOrderModifierItem> orderModifierItems)
        {
            // Products and modifiers are flattened into one list, so each modifier is matched by
            // the Kitchen of its own OrderItemEntity, independently of its parent's entry.
            var orderItems = orderProductItems.Select(x => new OrderItemEntity(x))
                                              .Concat(orderModifierItems.Select(x => new OrderItemEntity(x))).ToList();
            foreach (var organization in _configuration.CurrentValue.Organizations)
            {
                // An item whose kitchen is listed by several organizations lands in each of their
                // groups; an item matching none is in no group.
                var itemsForOrganization = orderItems.Where(x => organization.CookingSections.Contains(x.Kitchen.Name))
                                                     .ToList();
                if (itemsForOrganization.Any())
                {
                    LogOrderItemsForOrganizations(organization, itemsForOrganization);

                    yield return (organization, itemsForOrganization);
                }
            }
        }

        /// <summary>
        /// Each organization's items are logged as a separate entry, with product names indented
        /// under the organization name.
        /// </summary>
        private void LogOrderItemsForOrganizations(Organization organization, List<OrderItemEntity> orderItemsForOrganization)
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine("Items by organizations:")
                   .AppendLine($"{organization.Name}:");
            foreach (var item in orderItemsForOrganization)
            {
                message.AppendLine($"\t{item.Product.Name}");
            }
            _logger.LogInformation(message.ToString());
        }

        /// <summary>
        /// Caps the new bonus so the running total stays within the balance. Example: balance 100,
        /// earlier organizations 70, this one allows 50. The total 120 exceeds 100, so 50 - 120 +
        /// 100 = 30 is granted. Math.Max keeps the result at zero when earlier totals already
        /// exceed the balance.
        /// </summary>
        public static decimal GetMaxBonus(decimal currentBonusesTotalSum, decimal bonusesBalance, decimal sumToAdd)
        {
            var totalMaxBonusesAmount = currentBonusesTotalSum + sumToAdd;
            return totalMaxBonusesAmount <= bonusesBalance
                ? sumToAdd
                : Math.Max(decimal.Zero, sumToAdd - totalMaxBonusesAmount + bonusesBalance);
        }

        private void LogLoyaltyData(
            Dictionary<Organization, (decimal maxBonus, decimal discountSum)> bonusesByOrganizations)
        {
            // Unpacks each entry into organization, bonus and discount so one line is logged per
            // organization.
            foreach (var (organization, maxBonus, discountSum) in bonusesByOrganizations
                                                                       .Select(x => (x.Key, x.Value.maxBonus, x.Value.discountSum)))
            {                
                _logger.LogInformation($"Organization: {organization.Name}. Max bonuses: {maxBonus}. Discount: {discountSum}");
            }
        }
    }
}
