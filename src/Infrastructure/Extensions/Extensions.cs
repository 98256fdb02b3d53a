/*
 * Holds decimal rounding and formatting helpers, plus a mapping from the front's discount type to
 * the domain Discount. Configuration is resolved from the global service provider on every access,
 * so RoundByConfigValue always uses the current Rounding value.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using FensaRix.Domain.Entities;
using FensaRix.Infrastructure.Configurations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using System;

namespace FensaRix.Infrastructure.Extensions
{
    public static class Extensions
    {
        private static Configuration Configuration => Program.Services
                              .GetRequiredService<IOptionsMonitor<Configuration>>()
                              .CurrentValue;

        public static Discount FromIikoDiscountType(this IDiscountType discountType)
        {
            return new Discount
            {
                DiscountId = discountType.Id,
                DiscountName = discountType.Name
            };
        }

        public static decimal RoundUp(this decimal number, int digits)
        {
            // With digits=2 the divider is 100, so 1.231 becomes ceiling(123.1)=124 and then 1.24.
            // Ceiling moves negative numbers toward zero, so -1.239 gives -1.23.
            var divider = Convert.ToDecimal(Math.Pow(10, digits));
            return Math.Ceiling(number * divider) / divider;
        }

        public static decimal RoundByConfigValue(this decimal number) => number.RoundDownToMultiple(Configuration.Rounding);

        public static string GetSumWithCurrencySymbol(this decimal number)
        {
            var currency = PluginContext.Operations.GetHostRestaurant().Currency;
            return number.ToString("C2", currency.FormatInfo);
        }
        public static decimal RoundDownToMultiple(this decimal value, decimal multiple)
        {
            if (multiple != 0)
            {
                // Floor moves toward negative infinity: 17.3 with multiple 5 gives floor(3.46)=3,
                // which is 15. A zero multiple leaves the value unrounded.
                return System.Math.Floor(value / multiple) * multiple;
            }

            return value;
        }
    }
}
