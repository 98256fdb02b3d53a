/*
 * End-to-end tests drive a Front harness that runs the plugin against a simulated till and a fake
 * server. They act through console commands, raw HTTP calls on local ports 8115 and 8110, and
 * edits to the config file, then check the config file, console output, log and server state. Send
 * blocks on each call, so steps run strictly in order. Tests that need the live plugin call Start,
 * act, then call Quit before asserting, while Run passes console commands and returns the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FensaRix.Tests;

public class StartJobTests
{
    /// <summary>
    /// Redirects are off so the web admin's 303 See Other answers reach the assertions instead of
    /// being followed to the page.
    /// </summary>
    private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

    private static (HttpStatusCode Status, string Body) Send(HttpMethod method, string url, HttpContent content = null)
    {
        // Blocking on Result makes each request finish before the next test step runs.
        using var response = Http.SendAsync(new HttpRequestMessage(method, url) { Content = content }).Result;
        return (response.StatusCode, response.Content.ReadAsStringAsync().Result);
    }

    private static HttpContent Json(string json) => new StringContent(json, Encoding.UTF8, "application/json");

    /// <summary>
    /// Arguments are paired as name, value, name, value; an odd trailing name is dropped because
    /// Length / 2 rounds down, so Form("a", "1", "b") sends only a=1.
    /// </summary>
    private static HttpContent Form(params string[] fields) =>
        new FormUrlEncodedContent(Enumerable.Range(0, fields.Length / 2)
            .Select(i => new KeyValuePair<string, string>(fields[2 * i], fields[2 * i + 1])));

    // The till's privileged accounts open with this PIN only.
    internal static void SetGodPin(Front front, string pin) =>
        front.Host.Till.Users.ForEach(x => x.Pin = x.Pin.Contains("PIN") ? pin : x.Pin);

    /// <summary>
    /// Polls at most 100 times at 100 ms, about ten seconds, and then returns silently whether or
    /// not the condition held, so a timeout shows up as a failing assert afterwards.
    /// </summary>
    private static void WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
    }

    [Fact]
    public void Start_without_config_writes_defaults_and_shuts_down_without_common_token()
    {
        using var front = new Front();
        // With no file the plugin writes a default config, and because the default Token is empty
        // it shuts down at once.
        File.Delete(front.ConfigFile);

        var output = front.Run();

        var config = JObject.Parse(File.ReadAllText(front.ConfigFile));
        Assert.Equal("https://iiko-api.service.example", (string)config["FensaRixApiAddress"]);
        Assert.Equal("", (string)config["Token"]);
        Assert.Contains("[error] FensaRix: The common token is not set in the plugin settings", output);
        Assert.Contains("[shutdown] Plugin will be shutdown. Common token is missing in config file", output);
        Assert.Contains("plugin disposed", output);
        Assert.DoesNotContain("payment system", output);
        // No token means no registration ever reached the fake server.
        Assert.Empty(front.Server.State["Registrations"]);
    }

    [Fact]
    public void Old_scheme_is_rewritten_and_a_changed_token_is_registered()
    {
        using var front = new Front(config =>
        {
            // Replacing Rounding with the old DecimalPlacesToRoundOff key makes the plugin see the
            // old scheme; the empty PickupToken is changed later to trigger a reload.
            config.Remove("Rounding");
            config["DecimalPlacesToRoundOff"] = 1;
            config["PickupToken"] = "";
        });
        front.Start();

        var config = JObject.Parse(File.ReadAllText(front.ConfigFile));
        // One decimal place becomes a rounding step of 0.10, and the old content survives only in
        // a single backup file.
        Assert.Equal(0.10m, (decimal)config["Rounding"]);
        Assert.Null(config["DecimalPlacesToRoundOff"]);
        var backup = Assert.Single(Directory.GetFiles(front.ConfigsFolder, "config-backup-*.json"));
        Assert.Contains("\"DecimalPlacesToRoundOff\": 1", File.ReadAllText(backup));
        Assert.Contains("Rounding: 0.10", front.Log);

        config["PickupToken"] = "pickup-token";
        // Saving the file while the plugin runs triggers a reload, which registers the new token
        // with the server asynchronously; hence the wait.
        File.WriteAllText(front.ConfigFile, config.ToString());
        WaitFor(() => front.Server.State["Registrations"]["pickup-token"] != null);
        var output = front.Quit();

        Assert.Contains("[warning] FensaRix: The pickup token is not set in the plugin settings", output);
        Assert.Equal("FensaRix Cafe hall (Pickup)", (string)front.Server.State["Registrations"]["pickup-token"]["OrganizationName"]);
        Assert.Contains("Configuration reloaded.", front.Log);
        Assert.Contains("Pickup Token: pickup-token", front.Log);
    }

    [Fact]
    public void Waiter_checks_a_guest_in_gets_loyalty_and_limits_and_checks_out()
    {
        // The config and the till's users get the same PIN.
        using var front = new Front(config => config["GodPin"] = "7777");
        SetGodPin(front, "7777");
        front.Start();
        front.Type("order new", "order add 1 2", "order add 1 4");
        var order = front.Host.Till.Orders.Single();
        // The order id is read from the console output of 'order new', and the order API is
        // addressed by it.
        var id = Regex.Match(front.Output, @"order #1 created \(Common\), id (\S+)").Groups[1].Value;
        var api = $"http://127.0.0.1:8115/orders/{id}/";

        var ping = Send(HttpMethod.Get, "http://127.0.0.1:8115/ping");
        var checkin = Send(HttpMethod.Post, api + "checkin", Json("{\"Value\": \"token-1002\"}"));
        // Counted right after checkin, before checkout removes the guest again.
        var guests = order.Customers.Count();
        var loyalty = Send(HttpMethod.Get, api + "loyalty");
        var limits = Send(HttpMethod.Get, api + "paymentLimits");
        var checkout = Send(HttpMethod.Delete, api + "checkin", Json("{\"WaiterPin\": \"2222\"}"));
        // Read after checkout; zero shows that removing the guest also removed the discounts.
        var discounts = order.DiscountItems.Length;
        // A plain-text body carries no JSON content type, so the endpoint answers 415.
        var textCheckin = Send(HttpMethod.Post, api + "checkin", new StringContent("token-1001"));
        // A guest without discount after one with it.
        var secondCheckin = Send(HttpMethod.Post, api + "checkin", Json("{\"Value\": \"token-1001\"}"));
        var secondCheckout = Send(HttpMethod.Delete, api + "checkin", Json("{\"WaiterPin\": \"2222\"}"));
        front.Quit();

        Assert.Equal(HttpStatusCode.NoContent, ping.Status);
        Assert.Equal(HttpStatusCode.NoContent, checkin.Status);
        Assert.Equal(1, guests);
        Assert.Equal(200m, (decimal)JObject.Parse(loyalty.Body)["wallets"][0]["balance"]);
        Assert.Equal(310m, (decimal)JObject.Parse(limits.Body)["maxPayment"]);
        Assert.Equal(HttpStatusCode.NoContent, checkout.Status);
        Assert.Equal(0, discounts);
        Assert.Equal(HttpStatusCode.UnsupportedMediaType, textCheckin.Status);
        Assert.Equal(HttpStatusCode.NoContent, secondCheckin.Status);
        Assert.Equal(HttpStatusCode.NoContent, secondCheckout.Status);
        Assert.Empty(order.Customers);
        // Each request is logged with a correlation id and its JSON body, and the matching
        // response with its status.
        Assert.Contains($"POST /orders/{order.Id}/checkin. CorrelationId", front.Log);
        Assert.Contains("\"Value\": \"token-1002\"", front.Log);
        Assert.Contains("Response 204 NoContent. CorrelationId", front.Log);
    }

    [Fact]
    public void Bonus_payment_type_id_is_the_FensaRix_type_or_no_content()
    {
        using var front = new Front();
        front.Start();

        var found = Send(HttpMethod.Get, "http://127.0.0.1:8115/bonusPaymentTypeId");
        // Holding the till's Sync lock keeps the removal from running alongside other code that
        // takes the same lock.
        lock (front.Host.Till.Sync)
            front.Host.Till.PaymentTypes.RemoveAll(x => x.PaymentSystemKey == "FensaRix");
        var missing = Send(HttpMethod.Get, "http://127.0.0.1:8115/bonusPaymentTypeId");
        front.Quit();

        Assert.Equal("\"b2f1c3d4-0000-4000-8000-000000000603\"", found.Body);
        // Without a payment type keyed FensaRix the endpoint answers 204 instead of an id.
        Assert.Equal(HttpStatusCode.NoContent, missing.Status);
    }

    [Fact]
    public void Web_admin_shows_and_saves_settings_gift_dishes_and_organizations()
    {
        using var front = new Front(config => config["GodPin"] = "7777");
        SetGodPin(front, "7777");
        front.Start();
        const string admin = "http://127.0.0.1:8110/";

        // Fetched before saveSettings, so the page shows the token already in the config.
        var page = Send(HttpMethod.Get, admin);
        // Each admin POST answers 303 back to the page; only this first status is checked.
        var added = Send(HttpMethod.Post, admin + "addGiftDish", Form("giftDishSKU", "901"));
        Send(HttpMethod.Post, admin + "deleteGiftDish", Form("giftDishSKU", "900"));
        Send(HttpMethod.Post, admin + "addOrganization", Form("organizationName", "Cafe LLC", "cookingSections", "Kitchen;Bar"));
        Send(HttpMethod.Post, admin + "deleteOrganization", Form("organizationName", "Kitchen LLC"));
        // Fields left out of the form differ: the unposted PrintGuestInfoOnCashCheque ends false,
        // while GodPin and InternetCheckAddress keep their earlier values.
        Send(HttpMethod.Post, admin + "saveSettings", Form("FensaRixApiAddress", front.Server.Url, "Token", "common-token",
            "DeliveryToken", "delivery-token", "PickupToken", "pickup-token", "PluginHostPort", "8115", "Rounding", "0.5",
            "ClientsImportIntervalInMinutes", "15", "DeliveriesDiscountId", "b2f1c3d4-0000-4000-8000-000000000001",
            "AnonymousCardEnabled", "true"));
        // Deleting an SKU that is not in the list answers with a plain message body.
        var bad = Send(HttpMethod.Post, admin + "deleteGiftDish", Form("giftDishSKU", "777"));
        front.Quit();

        Assert.Contains("name=\"Token\" value=\"common-token\"", page.Body);
        Assert.Contains("<td>Kitchen LLC</td><td>Kitchen</td>", page.Body);
        Assert.Equal(HttpStatusCode.SeeOther, added.Status);
        var config = JObject.Parse(File.ReadAllText(front.ConfigFile));
        Assert.Equal(new[] { "901" }, config["GiftDishesSKUs"].Values<string>());
        // Kitchen LLC is removed and Cafe LLC is appended after the remaining Bar LLC, with its
        // semicolon-separated sections split in order.
        Assert.Equal(new[] { "Bar LLC", "Cafe LLC" }, config["Organizations"].Select(x => (string)x["Name"]));
        Assert.Equal(new[] { "Kitchen", "Bar" }, config["Organizations"][1]["CookingSections"].Values<string>());
        Assert.Equal(0.5m, (decimal)config["Rounding"]);
        Assert.Equal(15, (int)config["ClientsImportIntervalInMinutes"]);
        Assert.False((bool)config["PrintGuestInfoOnCashCheque"]);
        Assert.Equal("127.0.0.1", (string)config["InternetCheckAddress"]);
        Assert.Equal("7777", (string)config["GodPin"]);
        Assert.Equal("There is no 777 SKU in config", bad.Body);
    }

    [Fact]
    public void Start_deletes_the_fensarix_folder_of_the_NuGet_cache()
    {
        // NUGET_PACKAGES is pointed at a fresh temp folder holding a fensarix package folder and
        // an unrelated one; starting must remove only the first.
        var cache = Path.Combine(Path.GetTempPath(), "nuget-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(cache, "fensarix", "1.0.0"));
        Directory.CreateDirectory(Path.Combine(cache, "other"));
        var before = Environment.GetEnvironmentVariable("NUGET_PACKAGES");
        Environment.SetEnvironmentVariable("NUGET_PACKAGES", cache);
        try
        {
            using var front = new Front();
            front.Run();

            Assert.False(Directory.Exists(Path.Combine(cache, "fensarix")));
            Assert.True(Directory.Exists(Path.Combine(cache, "other")));
        }
        finally
        {
            // Runs even when an assert fails, because environment variables are process-wide and
            // would otherwise leak into other tests.
            Environment.SetEnvironmentVariable("NUGET_PACKAGES", before);
            Directory.Delete(cache, true);
        }
    }

    [Fact]
    public void Screen_change_bill_cancel_and_split_are_logged_with_their_scopes()
    {
        using var front = new Front();

        front.Run("order new", "order add 1 2", "order add 1 4", "order show 1", "bill 1", "bill-cancel 1", "split 1");

        var orders = front.Host.Till.Orders;
        var id = orders[0].Id;
        var log = front.Log;
        // The trailing \n checks that the notification line ends right after its scope.
        Assert.Contains($"ScreenChangedNotification[#1 ({id})]\n", log);
        Assert.Contains("Navigating to OrderScreen", log);
        Assert.Contains($"OrderBillCancelledNotification[{id}]\n", log);
        Assert.Contains("User 'Cashier' cancelled order bill.", log);
        // The split scope names only the original id, while the log line names the two orders the
        // split added, orders[1] and orders[2].
        Assert.Contains($"OrderSplitByCashRegisterNotification[{id}] -> [{id}]\n", log);
        Assert.Contains($"Order splited by cash registers. New id's='{orders[1].Id}, {orders[2].Id}'", log);
    }
}
