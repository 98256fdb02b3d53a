/*
 * Config entry with an organization name and its cooking section names; both default to empty.
 */
using System.Collections.Generic;
using FensaRix.Infrastructure.Configurations.Attributes;

namespace FensaRix.Infrastructure.Configurations;

public class Organization
{
    [NameInLog("Name")]
    public string Name { get; set; } = string.Empty;
    
    [NameInLog("Cooking Sections")]
    public List<string> CookingSections { get; set; } = new();
}
