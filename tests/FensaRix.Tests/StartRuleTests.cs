/*
 * Checks Configuration's JSON handling with System.Text.Json. An old DecimalPlacesToRoundOff value
 * is turned into a Rounding step and dropped when the object is serialized again.
 * AppendConfiguration prints each setting under a readable label, with collections listed line by
 * line or shown as Empty.
 */
using System.Text;
using System.Text.Json;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using Xunit;

namespace FensaRix.Tests;

public class StartRuleTests
{
    // ConfigScheme rewrites the file as Configuration deserialized and serialized again.
    [Theory]
    [InlineData(0, "\"Rounding\": 1.00,")]
    [InlineData(1, "\"Rounding\": 0.10,")]
    [InlineData(2, "\"Rounding\": 0.00,")]
    [InlineData(-1, "\"Rounding\": 0.00,")]
    public void Old_decimal_places_become_rounding(int decimalPlaces, string expected)
    {
        // The old key wins over the Rounding of 0.5 in the same JSON; per the cases, 0 maps to
        // 1.00, 1 to 0.10, and both 2 and -1 print as 0.00.
        var configuration = JsonSerializer.Deserialize<Configuration>($"{{\"Rounding\": 0.5, \"DecimalPlacesToRoundOff\": {decimalPlaces}}}");

        var content = JsonSerializer.Serialize(configuration, Configuration.SerializerOptions);

        Assert.Contains(expected, content);
        Assert.DoesNotContain("DecimalPlacesToRoundOff", content);
    }

    /// <summary>
    /// Expected fragments span neighbouring settings, so they also fix the print order, and unset
    /// values show defaults such as a 30-minute import interval.
    /// </summary>
    [Theory]
    [InlineData("{\"Token\": \"abc\"}", "Token: abc\nDelivery Token: \n")]
    [InlineData("{\"Token\": null}", "Token: \nDelivery Token: \n")]
    [InlineData("{\"AllowManualCardEntry\": false}", "Anonymous Card Enabled: Enabled\nPrint Guest Info on Cash Cheque: Enabled\n" +
                                                     "Clients Import Interval in Minutes: 30\nAllow Manual Card Entry: Disabled\n")]
    [InlineData("{}", "Organizations: Empty\nGift Dishes SKUs: Empty\n")]
    [InlineData("{\"GiftDishesSKUs\": [\"900\", \"901\"]}", "Gift Dishes SKUs\n  900\n  901\nInternet Check Address: 1.1.1.1\n")]
    [InlineData("{\"Organizations\": [{\"Name\": \"Bar LLC\", \"CookingSections\": [\"Bar\", \"Terrace\"]}]}",
        "Organizations\n  Name: Bar LLC\n  Cooking Sections\n  Bar\n  Terrace\nGift Dishes SKUs: Empty\n")]
    public void Configuration_is_logged_by_its_names_in_log(string json, string expected)
    {
        var configuration = JsonSerializer.Deserialize<Configuration>(json);

        // Line endings are normalized so the expected strings with \n match on any platform.
        var log = new StringBuilder().AppendConfiguration(configuration).ToString().Replace("\r\n", "\n");

        Assert.Contains(expected, log);
    }
}
