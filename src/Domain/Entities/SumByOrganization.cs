using System.Collections.Generic;
using FensaRix.Domain.Entities.PluginRegistration;
using FensaRix.Infrastructure.Configurations;

namespace FensaRix.Domain.Entities;

/// <summary>
/// Сумма заказа по организации
/// </summary>
public class SumByOrganization
{
    private SumByOrganization(Organization organization)
    {
        Name = organization.Name;
        // The organization's list instance is shared, not copied, so changes to it show up in both
        // objects.
        CookingSections = organization.CookingSections;
    }
    
    /// <summary>
    /// Название организации
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Список секций приготовления
    /// </summary>
    public List<string> CookingSections { get; }
    
    /// <summary>
    /// Итоговая сумма организации
    /// </summary>
    public decimal SumToPay { get; set; }

    /// <summary>
    /// SumToPay starts at 0 and is left for the caller to fill.
    /// </summary>
    public static SumByOrganization Create(Organization organization)
    {
        return new SumByOrganization(organization);
    }
}
