/*
 * Builds the payment figures printed on an order's bill: the amount due per organization, bonuses,
 * the prepaid part and the discount. ChequeDataService has two entry points. One uses only the
 * order's items and payments. The other also reads loyalty data for every organization from the
 * repository and the client's loyalty settings. Both sum non-deleted product items and their
 * non-deleted modifiers per configured organization, subtract prepay payments from the order
 * total, log the result in a scope keyed by the order id, and return a ChequeData record whose
 * bonus values are derived on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities.Client;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Repositories.LoyaltyDataRepository;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Services.Attributes;
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;

namespace FensaRix.Infrastructure.Services.BillPrinting.ChequeData;

public record ChequeData
{
    /// <summary>
    /// Null when no client is given; then BonusesWallet is a new Wallet, LoyaltyMessage is null and
    /// ClientFullName is empty.
    /// </summary>
    private readonly IPluginClient? _client;
    
    public ChequeData(IPluginClient? client = null) => _client = client;
        
    public Dictionary<Organization, decimal> SumToPayByOrganizations { get; init; } = new();
    public Dictionary<Organization, decimal> BonusesByOrganizations { get; init; } = new();

    public bool HasPrepaySum { get; init; }

    public decimal TotalSumToPay { get; init; }
        
    /// <summary>
    /// Example: TotalSumToPay 500 with CanPayByBonuses 200 gives 300.
    /// </summary>
    public decimal TotalSumToPayMinusBonuses => TotalSumToPay - CanPayByBonuses;
        
    public decimal DiscountSum { get; init; }

    /// <summary>
    /// Clamps the bonus limit to the range from zero to the total. Example: limit 800 and total 500
    /// give 500; a total of -20, when prepayments exceed the bill, gives 0.
    /// </summary>
    public decimal CanPayByBonuses => Math.Max(
        decimal.Zero,
        Math.Min(BaseBonusLimit, TotalSumToPay)
    );
    
    public Wallet BonusesWallet => _client?.Loyalty.Balance.Bonus ?? new Wallet();

    public string? LoyaltyMessage => _client?.Loyalty.Message;
    
    public string ClientFullName => _client?.FullName ?? string.Empty;

    private decimal BaseBonusLimit
    {
        get
        {
            // Falls back to the wallet limit when there are no per-organization bonuses or when
            // any prepayment exists. Otherwise it sums the per-organization bonuses, so 100 and 50
            // give 150.
            if (!BonusesByOrganizations.Any() || HasPrepaySum)
            {
                return BonusesWallet.Limit;
            }

            return BonusesByOrganizations.Sum(x => x.Value);
        }
    }

    /// <summary>
    /// Replaces the record's generated ToString, so the log line shows the dictionaries by
    /// organization name and includes the derived bonus values.
    /// </summary>
    public override string ToString()
    {
        var sumToPayByOrganizationsStr = string.Join(
            ",",
            SumToPayByOrganizations.Select(x => $"{x.Key.Name}-{x.Value}")
        );
        
        var bonusesByOrganizationsStr = string.Join(
            ",",
            BonusesByOrganizations.Select(x => $"{x.Key.Name}-{x.Value}")
        );
        
        return $"SumToPayByOrganizations = [{sumToPayByOrganizationsStr}], " +
               $"BonusesByOrganizations = [{bonusesByOrganizationsStr}], " +
               $"{nameof(HasPrepaySum)} = {HasPrepaySum}, " +
               $"{nameof(TotalSumToPay)} = {TotalSumToPay}, " +
               $"{nameof(TotalSumToPayMinusBonuses)} = {TotalSumToPayMinusBonuses}, " +
               $"{nameof(DiscountSum)} = {DiscountSum}, " +
               $"{nameof(CanPayByBonuses)} = {CanPayByBonuses}, " +
               $"{nameof(BonusesWallet)} = [Sum = {BonusesWallet.Sum}, Limit = {BonusesWallet.Limit}], " +
               $"LoyaltyMessage = {LoyaltyMessage}, " +
               $"ClientFullName = {ClientFullName}";
    }
}

[Transient(typeof(IChequeDataService))]
public class ChequeDataService : IChequeDataService
{
    private readonly IOptionsMonitor<Configuration> _configuration;
    private readonly ILoyaltyDataRepository _loyaltyDataRepository;
    private readonly ILogger<ChequeDataService> _logger = LogHost.GetLogger<ChequeDataService>();

    public ChequeDataService(
        IOptionsMonitor<Configuration> configuration,
        ILoyaltyDataRepository loyaltyDataRepository
    )
    {
        _configuration = configuration;
        _loyaltyDataRepository = loyaltyDataRepository;
    }
    
    /// <summary>
    /// Without a client there are no discounts or bonuses, DiscountSum stays 0 and the bonus limit
    /// comes from an empty wallet.
    /// </summary>
    public ChequeData GetChequeData(IOrder order)
    {
        var chequeData = new ChequeData
        {
            SumToPayByOrganizations = CalculateSumToPayByOrganizations(order),
            HasPrepaySum = HasPrepaySum(order),
            TotalSumToPay = order.ResultSum - GetPrepaySum(order),   
        };
        
        // The scope is opened after the data is built, so only the log line below carries the
        // order id.
        using var _ = _logger.BeginScope(order.Id.ToString());

        _logger.LogInformation("Cheque data for printing: '{chequeData}'", chequeData);
        
        return chequeData;
    }
    
    public ChequeData GetChequeData(IOrder order, IPluginClient client, IOperationService operationService)
    {
        var loyaltyData = _loyaltyDataRepository.GetLoyaltyDataForAllOrganizations(
            order.Id,
            operationService
        );

        // Both dictionaries share the organization keys returned by the repository, and every
        // value is rounded with RoundByConfigValue.
        var discountsByOrganizations = loyaltyData.ToDictionary(
            x => x.Key, 
            x => x.Value.discount.RoundByConfigValue()
        );
        
        var bonusesSumByOrganizations = loyaltyData.ToDictionary(
            x => x.Key, 
            x => x.Value.bonuses.RoundByConfigValue()
        );
        
        // The discount subtracted from the total comes from the client's loyalty settings. The
        // per-organization discounts only reduce the per-organization sums.
        var discountSum = CalculateDiscountSum(client.Loyalty);

        var chequeData = new ChequeData(client)
        {
            SumToPayByOrganizations = CalculateSumToPayByOrganizations(order, discountsByOrganizations),
            BonusesByOrganizations = bonusesSumByOrganizations,
            HasPrepaySum = HasPrepaySum(order),
            TotalSumToPay = order.ResultSum - discountSum - GetPrepaySum(order),
            DiscountSum = discountSum,   
        };
        
        using var _ = _logger.BeginScope(order.Id.ToString());

        _logger.LogInformation("Cheque data for printing: '{chequeData}'", chequeData);

        return chequeData;
    }

    private decimal GetPrepaySum(IOrder order)
    {
        return order.Payments
                .Where(x => x.IsPrepay)
                .Sum(x => x.Sum);
    }

    private Dictionary<Organization, decimal> CalculateSumToPayByOrganizations(
        IOrder order,
        Dictionary<Organization, decimal>? discountsByOrganizations = null
    )
    {
        var orderItems = GetNotDeletedOrderItems(order);

        // Keys are the configured organizations, not the ones in the loyalty data. An organization
        // missing from the discount dictionary gets the default KeyValuePair value, so its
        // discount is 0.
        return _configuration.CurrentValue.Organizations.ToDictionary(
            organization => organization,
            organization =>
            {
                // A null argument becomes an empty dictionary, so every organization gets discount
                // 0.
                var discountsDictionary = discountsByOrganizations ?? new Dictionary<Organization, decimal>();
                var discountSum = discountsDictionary
                    .FirstOrDefault(x => x.Key == organization)
                    .Value;

                return CalculateSumToPay(organization, orderItems, discountSum);
            });
    }
    
    private static List<OrderItemEntity> GetNotDeletedOrderItems(IOrder order)
    {
        // Only product items are kept, and modifiers are taken only from product items that are
        // not deleted.
        var topLevelOrderItems = order.Items.Where(x => !x.Deleted).OfType<IOrderProductItem>().ToList();
        var modifiers = topLevelOrderItems
            .SelectMany(productItem => productItem.AssignedModifiers.Where(modifierItem => !modifierItem.Deleted))
            .ToList();
            
        var orderItems = new List<OrderItemEntity>();
        
        orderItems.AddRange(topLevelOrderItems.Select(x => new OrderItemEntity(x)));
        orderItems.AddRange(modifiers.Select(x => new OrderItemEntity(x)));

        return orderItems;
    }

    /// <summary>
    /// The result can be negative when an organization's discount exceeds its items' total.
    /// </summary>
    private static decimal CalculateSumToPay(
        Organization organization,
        IEnumerable<OrderItemEntity> orderItems,
        decimal discountSum
    ) =>
        orderItems
            .Where(x => x.IsBelongsToOrganization(organization))
            .ToList()
            .Sum(x => x.ResultSum) - discountSum;
    
    /// <summary>
    /// True when the prepay payments sum to a non-zero value; prepayments that cancel out to zero
    /// count as none.
    /// </summary>
    private static bool HasPrepaySum(IOrder order) => order.Payments.Where(x => x.IsPrepay).Sum(x => x.Sum) != 0;

    private static decimal CalculateDiscountSum(Loyalty clientLoyalty)
    {
        // With the LoyaltyDiscount type no separate discount is subtracted, so this returns zero.
        if (clientLoyalty.DiscountType == DiscountType.LoyaltyDiscount)
        {
            return decimal.Zero;
        }

        return clientLoyalty.DiscountSum;
    }
}
