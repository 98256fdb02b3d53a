/*
 * Contract for computing, per configured organization, the largest bonus that may be spent and the
 * discount sum for an order. The implementation returns an empty dictionary when nothing applies.
 */
using FensaRix.Infrastructure.Configurations;
using FensaRix.Domain.Entities.Order;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FensaRix.Infrastructure.Services.LoyaltyDataCalculator
{
    public interface ILoyaltyDataCalculationService
    {
        Task<Dictionary<Organization, (decimal maxBonus, decimal discountSum)>> CalculateLoyaltyDataByOrganizations(IPluginOrder pluginOrder);
    }
}
