/*
 * Renders the web admin settings page. Current configuration values are turned into strings, with
 * text HTML-encoded, and substituted into the settings.html template read from the plugin
 * directory. Each {{Name}} placeholder in the template is replaced by the value of that key, while
 * placeholders with no value stay as they are. Gift dish SKUs and organizations become table rows,
 * each with its own POST form that deletes that entry.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using FensaRix.Infrastructure.Base;

namespace FensaRix.SelfHosting.WebAdmin
{
    public partial class WebAdminModule
    {
        private string GetSettingsView()
        {
            var configuration = _configuration.CurrentValue;
            // Numbers are formatted with the invariant culture and the discount id with format D,
            // so the page does not depend on the server's locale. An organization's cooking
            // sections are joined with semicolons into one cell.
            var values = new Dictionary<string, string>
            {
                ["FensaRixApiAddress"] = Encode(configuration.FensaRixApiAddress),
                ["Token"] = Encode(configuration.Token),
                ["DeliveryToken"] = Encode(configuration.DeliveryToken),
                ["PickupToken"] = Encode(configuration.PickupToken),
                ["PluginHostPort"] = configuration.PluginHostPort.ToString(CultureInfo.InvariantCulture),
                ["Rounding"] = configuration.Rounding.ToString(CultureInfo.InvariantCulture),
                ["AnonymousCardEnabled"] = Checked(configuration.AnonymousCardEnabled),
                ["PrintGuestInfoOnCashCheque"] = Checked(configuration.PrintGuestInfoOnCashCheque),
                ["ClientsImportIntervalInMinutes"] =
                    configuration.ClientsImportIntervalInMinutes.ToString(CultureInfo.InvariantCulture),
                ["DeliveriesDiscountId"] = configuration.DeliveriesDiscountId.ToString("D"),
                ["AllowManualCardEntry"] = Checked(configuration.AllowManualCardEntry),
                ["GiftDishes"] = string.Concat(configuration.GiftDishesSKUs.Select(sku =>
                    $"<tr><td>{Encode(sku)}</td><td>{DeleteForm("/deleteGiftDish", "giftDishSKU", sku)}</td></tr>")),
                ["Organizations"] = string.Concat(configuration.Organizations.Select(organization =>
                    $"<tr><td>{Encode(organization.Name)}</td>" +
                    $"<td>{Encode(string.Join(";", organization.CookingSections))}</td>" +
                    $"<td>{DeleteForm("/deleteOrganization", "organizationName", organization.Name)}</td></tr>"))
            };

            // The template is read from disk on every call, so changes to the file show up on the
            // next request.
            var page = File.ReadAllText(
                Path.Combine(PluginInfo.Directory, "SelfHosting", "WebAdmin", "wwwroot", "settings.html"));

            // Example: {{Token}} becomes the encoded token, while {{Unknown}} misses in
            // TryGetValue and is returned as match.Value, so it stays literally in the page.
            return Regex.Replace(page, @"\{\{(\w+)\}\}",
                match => values.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);
        }

        /// <summary>
        /// Null becomes an empty string before encoding, so a missing setting renders as blank
        /// text.
        /// </summary>
        private static string Encode(string? value) => WebUtility.HtmlEncode(value ?? string.Empty);

        /// <summary>
        /// Returns the checked attribute for a checkbox when true and an empty string otherwise.
        /// </summary>
        private static string Checked(bool value) => value ? "checked" : string.Empty;

        /// <summary>
        /// The hidden field carries the encoded value, so one click on Delete posts that value
        /// under the field name to the action.
        /// </summary>
        private static string DeleteForm(string action, string field, string value) =>
            $"<form method=\"post\" action=\"{action}\">" +
            $"<input type=\"hidden\" name=\"{field}\" value=\"{Encode(value)}\">" +
            "<button type=\"submit\">Delete</button></form>";
    }
}
