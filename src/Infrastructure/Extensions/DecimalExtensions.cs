/*
 * Formats a decimal as a plain number with two decimal places, using the current culture's group
 * and decimal separators.
 */
using System.Globalization;

namespace FensaRix.Infrastructure.Extensions
{
    public static class DecimalExtensions
    {
        public static string ToNumericFormat(this decimal value)
        {
            return value.ToString("N2", CultureInfo.CurrentCulture);
        }
    }
}
