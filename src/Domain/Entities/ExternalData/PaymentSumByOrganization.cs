/*
 * Reads a stored decimal for an order, keyed by the organization that owns the order's kitchen.
 */
using System;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Domain.Entities.ExternalData;

public class PaymentSumByOrganization(IOrder order) : AbstractExternalData<decimal?>(order.Id)
{
    private IOrder _order = order;
    protected override string Key => "fensaRix.guestBillBonus_";

    /// <summary>
    /// Takes the kitchen of the first non-deleted cooking item and finds the first configured
    /// organization listing it among its cooking sections; that name becomes the key postfix. With
    /// no match it throws InvalidOperationException.
    /// </summary>
    public decimal? Get(out string currentOrganizationName)
    {
        var kitchenName = _order.Items
            .Where(x => x.Deleted is false)
            .OfType<IOrderCookingItem>()
            .FirstOrDefault()?.Kitchen.Name;
       
        currentOrganizationName = Configuration.Organizations.FirstOrDefault(y => y.CookingSections.Any(p => p == kitchenName))?.Name;

        if (currentOrganizationName == null)
        {
            throw new InvalidOperationException("currentOrganizationName not set in Plugin config or kitchen '" + kitchenName + "' not exist.");
        }
        return RetrieveAndDeserialize(currentOrganizationName);
    }
    
    /// <summary>
    /// Resolved on each access, so configuration reloads are seen.
    /// </summary>
    private static Configuration Configuration => Program.Services.GetRequiredService<IOptionsMonitor<Configuration>>().CurrentValue;
}
