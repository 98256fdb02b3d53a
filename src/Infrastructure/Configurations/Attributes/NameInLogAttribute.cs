/*
 * Turns configuration objects into readable log text. Properties marked with the attribute are
 * found by reflection, and each attribute carries a formatter built from its friendly name.
 * FormatProperties asks each marked property's formatter for a line or block. The formatter picks
 * the output by value: null gives an empty value and bool gives Enabled or Disabled. A collection
 * gives a header with indented items, an object with marked properties gives a header with its
 * nested properties, and anything else gives its ToString text. Nesting recurses back through
 * FormatProperties with two-space padding.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace FensaRix.Infrastructure.Configurations.Attributes
{
    /// <summary>
    /// Custom attribute to configure configuration log format
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NameInLogAttribute : Attribute
    {
        private readonly NameInLogFormatter _formatter;
        
        public NameInLogAttribute(string friendlyName)
        {
            _formatter = new NameInLogFormatter(friendlyName);
        }
        
        /// <summary>
        /// Padding is prepended only to the first line of each property's output. Example: Outer
        /// holds Inner, which holds X = 1; Outer's block comes out as "Outer", then "  Inner", then
        /// "  X: 1". Deeper levels therefore share one indent.
        /// </summary>
        public static void FormatProperties(
            object settingsInstance, 
            IEnumerable<PropertyInfo> properties, 
            StringBuilder builder,
            string padding = null)
        {
            foreach (var property in properties)
            {
                // Reads through the property getter, so any exception the getter throws propagates
                // out of the formatting.
                var value = property.GetValue(settingsInstance);
                builder.Append(padding);
                builder.AppendLine(GetFormatter(property).Invoke(value));
            }
        }
        
        /// <summary>
        /// Considers public instance properties only, because GetProperties is called without
        /// binding flags.
        /// </summary>
        public static IEnumerable<PropertyInfo> GetProperties(Type typeWithAttribute) => 
            typeWithAttribute
                .GetProperties()
                .Where(x => x.IsDefined(typeof(NameInLogAttribute)));

        private static Func<object, string> GetFormatter(PropertyInfo property) => 
            property.GetCustomAttribute<NameInLogAttribute>()._formatter.Format;
    }

    public class NameInLogFormatter
    {
        private readonly string _name;
        private const string _childPropertyPadding = "  ";

        public NameInLogFormatter(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Arm order matters. A string is not an ICollection, so it reaches FormatObject and prints
        /// via ToString. Example: null gives "Name: " and true gives "Name: Enabled".
        /// </summary>
        public string Format(object value) =>
            value switch
            {
                null => FormatValue(string.Empty),
                bool boolValue => FormatBool(boolValue),
                ICollection collection => FormatCollection(collection),
                _ => FormatObject(value)
            };

        private string FormatBool(bool boolValue) => FormatValue(boolValue ? "Enabled" : "Disabled");

        private string FormatCollection(ICollection collection)
        {
            // Example: an empty list under the name Servers gives "Servers: Empty".
            if (collection.Count == 0)
            {
                return FormatValue("Empty");
            }

            var builder = new StringBuilder();
            builder.AppendLine(_name);
            
            foreach (var item in collection)
            {
                // Marked properties are resolved from each item's runtime type, so a mixed
                // collection is formatted item by item.
                var properties = NameInLogAttribute.GetProperties(item.GetType()).ToList();
                if (properties.Any())
                {
                    NameInLogAttribute.FormatProperties(
                        item,
                        properties,
                        builder,
                        _childPropertyPadding
                    );
                    continue;
                }
                
                builder.Append(_childPropertyPadding);
                // Example: a list holding "a" and "b" under the name Hosts gives "Hosts", "  a", "
                // b".
                builder.AppendLine(item.ToString());
            }

            // Trailing newlines are trimmed so the caller's AppendLine does not leave a blank line
            // after the block.
            return builder.ToString().TrimEnd('\r', '\n');
        }

        private string FormatObject(object value)
        {
            var properties = NameInLogAttribute.GetProperties(value.GetType());

            if (properties.Any())
            {
                var builder = new StringBuilder();
                builder.AppendLine(_name);
                NameInLogAttribute.FormatProperties(
                    value,
                    properties,
                    builder,
                    _childPropertyPadding
                );
                
                return builder.ToString().TrimEnd('\r', '\n');
            }
            
            // Used for objects with no marked properties, including strings and numbers.
            return FormatValue(value.ToString());
        }

        private string FormatValue(string value) => _name + ": " + value;
    }
}
