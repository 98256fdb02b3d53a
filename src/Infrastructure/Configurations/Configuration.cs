/*
 * Settings model read from and written to the plugin's JSON config file. Property initializers
 * supply the defaults used for any key the file lacks, and NameInLog gives each logged setting its
 * label.
 */
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Unicode;
using FensaRix.Infrastructure.Configurations.Attributes;

namespace FensaRix.Infrastructure.Configurations;

public class Configuration
{
    [Obsolete("Use Rounding")]
    public int DecimalPlacesToRoundOff
    {
        init
        {
            // Legacy setting translated into Rounding: 0 gives 1.00, 1 gives 0.10, and any other
            // value gives 0.00. It has no getter, so it is never written back when the
            // configuration is serialized.
            Rounding = value switch
            {
                0 => 1.00m,
                1 => 0.10m,
                _ => 0.00m
            };
        }
    }

    [NameInLog("Deliveries Discount Id")]
    public Guid DeliveriesDiscountId { get; set; }

    [NameInLog("FensaRix Api Address")]
    public string FensaRixApiAddress { get; set; } = "https://iiko-api.service.example";

    [NameInLog("Token")]
    public string Token { get; set; } = string.Empty;

    [NameInLog("Delivery Token")]
    public string DeliveryToken { get; set; } = string.Empty;

    [NameInLog("Pickup Token")]
    public string PickupToken { get; set; } = string.Empty;

    [NameInLog("Plugin Host Port")]
    public int PluginHostPort { get; set; } = 8115;

    [NameInLog("Rounding")]
    public decimal Rounding { get; set; } = 0.00m;

    [NameInLog("Admin Pin")]
    public string AdminPin { get; set; } = string.Empty;

    [NameInLog("Anonymous Card Enabled")]
    public bool AnonymousCardEnabled { get; set; } = true;

    [NameInLog("Print Guest Info on Cash Cheque")]
    public bool PrintGuestInfoOnCashCheque { get; set; } = true;

    [NameInLog("Clients Import Interval in Minutes")]
    public int ClientsImportIntervalInMinutes { get; set; } = 30;

    [NameInLog("Allow Manual Card Entry")]
    public bool AllowManualCardEntry { get; set; } = true;

    [NameInLog("Organizations")]
    public List<Organization> Organizations { get; set; } = new();

    [NameInLog("Gift Dishes SKUs")]
    public List<string> GiftDishesSKUs { get; set; } = new();

    [NameInLog("Internet Check Address")]
    public string InternetCheckAddress { get; set; } = "1.1.1.1";

    /// <summary>
    /// Unlike the other settings, this one has no NameInLog attribute.
    /// </summary>
    public string GodPin { get; set; } = "<GOD_PIN>";

    [JsonIgnore]
    public static readonly JsonSerializerOptions SerializerOptions = new()
    {
        WriteIndented = true,
        Encoder = JavaScriptEncoder.Create(UnicodeRanges.All),
    };
}
