/*
 * Returns the text of an enum value's Description attribute, or the value's own name when its
 * member has no such attribute. The public method first checks that the runtime type is an enum
 * and then looks up the member by its ToString name.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace FensaRix.Infrastructure.Extensions
{
    public static class EnumFriendlyNameExtension
    {
        public static string GetDescription<T>(this T enumerationValue) where T : struct
        {
            var type = GetValueType(enumerationValue);

            return GetDescription(enumerationValue, type);
        }

        private static string GetDescription<T>(T enumerationValue, Type type) where T : struct
        {
            // An undefined numeric value or a combination of flags produces a name with no
            // matching member, so GetMember returns an empty array and the plain ToString text is
            // returned.
            var memberInfo = type.GetMember(enumerationValue.ToString());
            var attrs = memberInfo.FirstOrDefault()
                                  ?.GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attrs?.Any() != true)
            {
                return enumerationValue.ToString();
            }

            return ((DescriptionAttribute)attrs?[0]).Description;
        }

        private static Type GetValueType<T>(T enumerationValue) where T : struct
        {
            var type = enumerationValue.GetType();
            EnsureValueIsEnum();
            return type;

            void EnsureValueIsEnum()
            {
                if (!type.IsEnum)
                {
                    throw new ArgumentException(
                        "EnumerationValue must be of Enum type",
                        nameof(enumerationValue));
                }
            }
        }
    }
}
