/*
 * Runs end-to-end scenarios on a fresh Front per test, driving the till with text commands and
 * inline actions through Front.Run. Each then checks the fake server's State, the plugin's
 * Transactions.json queue, the log and the console output. Scenarios cover closing orders into the
 * queue and onto the server, the archive files kept beside the queue, session events, refunds, the
 * guest-info and send-logs buttons, guest import and aggressive export, token registration, and
 * saving and reloading plugin orders. ServerRuleTests reuses Get, Queue and Guest, so changes to
 * them affect both classes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.PluginRegistration;
using FensaRix.Domain.Services.TransactionLocker;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FensaRix.Tests;

public class ServerJobTests
{
    /// <summary>
    /// Resolves from the running plugin, which is why the callers here use it from inside a Run
    /// step.
    /// </summary>
    internal static T Get<T>() => Program.Services.GetRequiredService<T>();

    /// <summary>
    /// A missing transactions key gives an empty array; a file that is not valid JSON makes Parse
    /// throw.
    /// </summary>
    internal static JArray Queue(Front front) =>
        (JArray)JObject.Parse(File.ReadAllText(Path.Combine(front.DataFolder, "Transactions.json")))["transactions"] ?? new JArray();

    /// <summary>
    /// The server keeps transactions as an object of entries, so Values() walks them. Null means
    /// the order never reached the server, and two entries for one number would throw.
    /// </summary>
    private static JToken Sent(Front front, int orderNumber) =>
        front.Server.State["Transactions"].Values().SingleOrDefault(x => (int)x["OrderNumber"] == orderNumber);

    /// <summary>
    /// Single throws if the server has no guest with that id.
    /// </summary>
    internal static JToken Guest(Front front, int id) => front.Server.State["Guests"].Single(x => (int)x["ClientId"] == id);

    [Fact]
    public void Closed_orders_are_queued_with_the_guest_locked_then_closed_on_the_server_and_anonymous_ones_dropped()
    {
        // With the anonymous card off, order 3, which has no guest, is dropped instead of being
        // sent.
        using var front = new Front(config => config["AnonymousCardEnabled"] = false);
        int queued = 0;
        bool locked = false, unlocked = false;

        // Order 1 is two of product 1 (700) for guest 1001, paid in cash. Right after it closes,
        // the action records the queue length and whether guest 1 is locked. Order 2 pays by gift
        // certificate 5001 and order 3 is anonymous. The wait of 9 lets the worker send the queue
        // before the lock is checked again.
        front.Run("order new", "order add 1 1 2", "order guest 1 1001", "payscreen 1", "pay 1 Cash", "close 1",
            (Action)(() => (queued, locked) = (Queue(front).Count, Get<ITransactionLockerService>().CheckClientBlock(1))),
            "order new", "order add 2 1 2", "pay 2 \"Gift FensaRix\"", "number 5001", "0", "close 2",
            "order new", "order add 3 1 1", "pay 3 Cash", "close 3", "wait 9",
            (Action)(() => unlocked = !Get<ITransactionLockerService>().CheckClientBlock(1)));

        Assert.Equal((1, true, true), (queued, locked, unlocked));
        // 700 less a 35 discount is 665. Accruing 5% of 665 gives 33.25 bonuses, taking guest 1
        // from 500 to 533.25, while order 2's whole 700 is written off the certificate.
        Assert.Equal((700m, 665m), ((decimal)Sent(front, 1)["OrderSum"], (decimal)Sent(front, 1)["OrderSumWithDiscount"]));
        Assert.Equal(33.25m, (decimal)Sent(front, 1)["BonusAccrued"]);
        Assert.Equal(533.25m, (decimal)Guest(front, 1)["BonusBalance"]);
        Assert.Equal(700m, (decimal)Sent(front, 2)["DepositWriteOff"]);
        Assert.Equal(2300m, (decimal)Guest(front, 5001)["DepositBalance"]);
        // The anonymous order is never sent, and the queue ends empty once every other order has
        // gone.
        Assert.Null(Sent(front, 3));
        Assert.Empty(Queue(front));
    }

    [Fact]
    public void Session_close_shows_problem_transactions_and_archives_the_file_start_keeps_30_archives_and_archives_a_broken_file()
    {
        using var front = new Front();
        // Writes 31 old archives plus an empty Transactions.json, which start-up treats as broken
        // and archives under the current time.
        for (var day = 1; day <= 31; day++)
            File.WriteAllText(Path.Combine(front.DataFolder, $"TransactionsDate_2020-01-{day:00} 00.00.00.json"), "{}");
        File.WriteAllText(Path.Combine(front.DataFolder, "Transactions.json"), "");
        string[] Archives() => Directory.GetFiles(front.DataFolder, "TransactionsDate_*").Select(Path.GetFileName).ToArray();
        string[] atStart = null;

        // This action runs after start-up. It records the archives as start-up left them, then
        // writes one failed transaction holding a business error into the queue.
        var output = front.Run((Action)(() =>
            {
                atStart = Archives();
                File.WriteAllText(Path.Combine(front.DataFolder, "Transactions.json"), @"{""transactions"":[{
                    ""Order"":{""Id"":""11111111-1111-1111-1111-111111111111"",""Number"":7},
                    ""Client"":{""FensaRixId"":1,""FullName"":""Иванов Иван Иванович""},
                    ""TransactionError"":{""ErrorMessage"":""Недостаточно бонусов"",""ErrorType"":""Unknown"",""BonusWriteOff"":120}}]}");
            }),
            "wait 1", "session close");

        // Adding the broken file makes 32 archives. Start-up cuts them to 30 by dropping the two
        // oldest, so the second day is gone and the third stays.
        Assert.Equal(30, atStart.Length);
        Assert.DoesNotContain("TransactionsDate_2020-01-02 00.00.00.json", atStart);
        Assert.Contains("TransactionsDate_2020-01-03 00.00.00.json", atStart);
        Assert.Contains(atStart, x => x.StartsWith("TransactionsDate_" + DateTime.Now.Year));
        // Session close shows a popup that lists each failed transaction with its order number,
        // guest name and write-off sum.
        Assert.Contains("[popup] FensaRix error: They need a manual write-off", output);
        Assert.Contains("№7, Иванов Иван Иванович, sum: 120", output);
        // Closing the session archives the queue file as one more archive and empties
        // Transactions.json. No pruning happens at this point, so the count is 31.
        Assert.Equal(31, Archives().Length);
        Assert.Empty(Queue(front));
    }

    [Fact]
    public void Session_open_tracks_billing_and_its_failure_stays_quiet()
    {
        using var front = new Front();

        var output = front.Run("session open", "wait 1");

        var log = front.Log;
        // The billing call must appear in the log after the opening notification, not before it.
        var opening = log.IndexOf("CafeSessionOpeningNotification", StringComparison.Ordinal);
        Assert.True(opening > 0);
        Assert.Contains("api/v1/billing", log.Substring(opening));
        // Only output after the command is checked, so errors earlier in start-up don't count.
        Assert.DoesNotContain("error", output.Substring(output.IndexOf("> session open", StringComparison.Ordinal)));
    }

    [Fact]
    public void Refund_and_storno_reverse_the_transaction_and_a_refund_of_an_order_never_sent_passes()
    {
        using var front = new Front(config => config["AnonymousCardEnabled"] = false);

        // Order 1 has guest 1001, order 3 has guest 1002, and order 2 has no guest. After the
        // worker sends them, orders 1 and 2 are refunded and order 3 is cancelled by storno.
        var output = front.Run("order new", "order add 1 1 2", "order guest 1 1001", "pay 1 Cash", "close 1",
            "order new", "order add 2 1 1", "payscreen 2", "pay 2 Cash", "close 2",
            "order new", "order add 3 2 1", "order guest 3 1002", "pay 3 Cash", "close 3", "wait 9",
            "refund 1", "refund 2", "storno 3");

        Assert.Contains("order #1 refunded", output);
        // Order 2 was never sent to the server, yet its refund still reports success.
        Assert.Contains("order #2 refunded", output);
        // Refund and storno both mark the server transaction Returned.
        Assert.Equal("Returned", (string)Sent(front, 1)["Status"]);
        Assert.Equal("Returned", (string)Sent(front, 3)["Status"]);
        // The accruals are reversed, so guest 1 is back to 500 and guest 2 to 200.
        Assert.Equal(500m, (decimal)Guest(front, 1)["BonusBalance"]);
        Assert.Equal(200m, (decimal)Guest(front, 2)["BonusBalance"]);
    }

    [Fact]
    public void Guest_info_button_shows_the_guest_and_updates_or_creates_the_front_client()
    {
        // With the import off, card 2001 exists on the front only if the button creates it.
        using var front = new Front(config => config["ClientsImportIntervalInMinutes"] = 0);

        // The first lookup finds card 1002, and option 0 updates the existing front client. The
        // second looks up a phone not on the front, and option 0 creates a client.
        var output = front.Run("button 0", "number 1002", "0", "button 0", "phone 79990000011", "0");

        Assert.Contains("Loyalty level: Золотой", output);
        Assert.Contains("0: Update guest", output);
        Assert.Contains("0: Create guest", output);
        var till = front.Host.Till;
        // The update copies the server's email onto the existing client.
        Assert.Equal("petrova@example.com", till.Clients.Single(x => x.CardNumber == "1002").Emails.Single().Value);
        // The created client takes its card number, phone, email, birth date and gender from the
        // server's guest, and gets a discount card of the guest's discount type.
        var created = till.Clients.Single(x => x.CardNumber == "2001");
        Assert.Equal(("+79990000011", "kuznetsov@example.com", new DateTime(1985, 11, 2), "Male"),
            (created.Phones.Single().Value, created.Emails.Single().Value, created.BirthDate, created.Gender.ToString()));
        Assert.Equal("FensaRix 10%", till.DiscountCards.Single(x => x.Number == "2001").DiscountType.Name);
    }

    [Fact]
    public void Without_manual_entry_the_guest_info_button_reads_a_card_or_a_barcode()
    {
        // With manual entry off, the input dialog offers only card and barcode, and a barcode is
        // enough to find the guest.
        using var front = new Front(config => config["AllowManualCardEntry"] = false);

        var output = front.Run("button 0", "barcode token-1002", "0");

        Assert.Contains("[dialog] FensaRix:  (card, barcode)", output);
        Assert.Contains("Loyalty level: Золотой", output);
    }

    [Fact]
    public void Send_logs_button_uploads_the_log_of_the_chosen_date()
    {
        using var front = new Front();
        var zip = Path.Combine(front.Folder, "Logs", "plugin-FensaRix.2026-12-01.zip");
        // A 500-byte file named like an archived log in the Logs folder, filled with a plain
        // counting pattern of bytes.
        File.WriteAllBytes(zip, Enumerable.Range(0, 500).Select(x => (byte)x).ToArray());

        // Button 1 lists Today and each archived date. Choosing 0 sends today's log, and choosing
        // 1 sends the archive.
        var output = front.Run("button 1", "0", "button 1", "1");

        Assert.Contains("  0: Today", output);
        Assert.Contains("  1: 2026-12-01", output);
        Assert.Contains("[popup] FensaRix: Log file 'plugin-FensaRix' received: ", output);
        Assert.Contains("[popup] FensaRix: Log file 'plugin-FensaRix.2026-12-01' received: 500 bytes", output);
        var sent = front.Server.State["LogFiles"];
        // Today's upload must be non-empty and at most half the log's length, while the archive
        // goes as its exact 500 bytes.
        Assert.InRange((int)sent[0]["Size"], 1, front.Log.Length / 2);
        Assert.Equal(500, (int)sent[1]["Size"]);
    }

    [Theory]
    [InlineData(30, true)]
    [InlineData(0, false)]
    public void New_server_guests_become_front_clients_with_discount_cards_unless_the_import_is_off(int minutes, bool imported)
    {
        // An interval of 0 turns the timed import off.
        using var front = new Front(config => config["ClientsImportIntervalInMinutes"] = minutes);

        front.Run("wait 1");

        var till = front.Host.Till;
        Assert.Equal(imported, till.Clients.Any(x => x.CardNumber == "2001") && till.Clients.Any(x => x.CardNumber == "2002"));
        Assert.Equal(imported, till.DiscountCards.Any(x => x.Number == "2001" && x.DiscountType.Name == "FensaRix 10%"));
        // Imported guests lose their New flag on the server; with the import off, at least one
        // stays new.
        Assert.Equal(!imported, front.Server.State["Guests"].Any(x => (bool)x["New"]));
    }

    [Fact]
    public void Aggressive_export_imports_new_guests_by_phone_and_writes_duplicates_to_warnings()
    {
        // The timed import is off, so only the aggressive export brings guests in.
        using var front = new Front(config => config["ClientsImportIntervalInMinutes"] = 0);
        // Two front clients with the same main phone make a lookup by that phone ambiguous.
        foreach (var name in new[] { "Анна", "Аня" })
            front.Host.Till.Clients.Add(new Resto.Front.Api.Host.Client
            {
                Id = Guid.NewGuid(), Name = name, Phones = new[] { new Resto.Front.Api.Host.Phone { Value = "+79990000009", IsMain = true } }
            });
        string answer = null;

        // The POST goes to the plugin's local HTTP endpoint on port 8115 after one second of
        // start-up. The wait of 7 gives the export time to run and stop.
        var output = front.Run("wait 1",
            (Action)(() => answer = new HttpClient().PostAsync("http://127.0.0.1:8115/activateAggressiveExport", new StringContent(""))
                .Result.StatusCode.ToString()),
            "wait 7");

        Assert.Equal("OK", answer);
        Assert.Contains("[notification] FensaRix: Starting aggressive export", output);
        Assert.Contains("[notification] FensaRix: Stopped aggressive export", output);
        // Card 2001 is created only once, however many passes the export makes.
        Assert.Single(front.Host.Till.Clients, x => x.CardNumber == "2001");
        // The ambiguous phone is written to warnings.txt instead of failing the export.
        Assert.Equal("Several clients found with same phone number: +79990000009\n",
            File.ReadAllText(Path.Combine(front.DataFolder, "warnings.txt")));
        // Splitting on the marker yields one more piece than there are matches, so this means
        // GetNewClients started exactly twice.
        Assert.Equal(2, front.Log.Split(new[] { "Started GetNewClients" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void Registration_by_timer_waits_for_the_morning_and_registers_the_tokens_again()
    {
        using var front = new Front();
        bool waiting = false, registered = false;
        JToken before = null;

        front.Run((Action)(() =>
        {
            // The timer service is still waiting, so its ExecuteTask hasn't completed when the
            // action runs.
            waiting = Get<IEnumerable<IHostedService>>().OfType<PluginRegistrationByTimer>().Single().ExecuteTask.IsCompleted == false;
            before = front.Server.State["Registrations"];
            // Registration is triggered directly instead of waiting for the timer.
            registered = Get<IPluginRegistrationService>().RegisterTokens().Result;
        }));

        Assert.True(waiting);
        Assert.True(registered);
        // Each of the three tokens must have a later Registered time than before the call.
        foreach (var token in new[] { "common-token", "delivery-token", "pickup-token" })
            Assert.True((DateTime)front.Server.State["Registrations"][token]["Registered"] > (DateTime)before[token]["Registered"]);
    }

    [Fact]
    public void Plugin_orders_are_saved_every_5_seconds_and_at_quit_and_loaded_at_start_for_orders_the_front_still_has()
    {
        using var front = new Front();
        // Order 1 gets guest 1001 and gift certificate 5001, and the wait of 6 lets one 5-second
        // save pass. Order 2 is set up only after that save.
        front.Run("order new", "order add 1 1 2", "order guest 1 1001", "payscreen 1", "pay 1 \"Gift FensaRix\"", "number 5001", "0",
            "wait 6", "order new", "order add 2 1 1", "order guest 2 1001", "payscreen 2");
        // Order ids are read before the cache is cleared so they can be looked up again
        // afterwards.
        var order = front.Host.Till.FindOrder(1).Id;
        var lastOrder = front.Host.Till.FindOrder(2).Id;
        // The till restarts: the plugin's in-memory cache is gone, only FensaRix.db is left.
        ((ConcurrentDictionary<Guid, Domain.Entities.Order.IPluginOrder>)typeof(OrderCacheService)
            .GetProperty("CachedOrders", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Domain.Entities.Order.IPluginOrder loaded = null;
        var lastLoaded = false;

        // With the cache empty, TryGetOrder has to fall back to the saved orders.
        front.Run((Action)(() =>
        {
            Get<IOrderCacheService>().TryGetOrder(order, out loaded);
            lastLoaded = Get<IOrderCacheService>().TryGetOrder(lastOrder, out _);
        }));

        // Order 2 was set up after the last timed save, so finding it relies on the save at quit.
        Assert.True(lastLoaded);

        Assert.Equal(1, loaded.Client.FensaRixId);
        Assert.Equal(5001, loaded.GiftCard.FensaRixId);
        // The 700 order splits into the 35 discount as a bonus item and 665 paid from the gift
        // certificate.
        Assert.Equal(35m, loaded.PaymentItems.GetAll().OfType<BonusPaymentItem>().Single().Sum);
        Assert.Equal(665m, loaded.PaymentItems.GetAll().OfType<DepositPaymentItem>().Single().Sum);
    }
}
