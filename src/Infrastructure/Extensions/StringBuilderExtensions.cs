/*
 * Appends the Configuration properties that carry NameInLog to a StringBuilder, formatted by
 * NameInLogAttribute, and returns the same builder for chaining.
 */
using System.Text;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Configurations.Attributes;

namespace FensaRix.Infrastructure.Extensions;

public static class StringBuilderExtensions
{
    public static StringBuilder AppendConfiguration(this StringBuilder stringBuilder, Configuration configuration)
    {
        var propertiesWithNameInLog = NameInLogAttribute.GetProperties(typeof(Configuration));

        NameInLogAttribute.FormatProperties(configuration, propertiesWithNameInLog, stringBuilder);

        return stringBuilder;
    }
}
