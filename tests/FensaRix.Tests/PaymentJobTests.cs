using System.Linq;
using System.Text.RegularExpressions;
using FensaRix.Domain.Services.Orders;
using FensaRix.Domain.Services.TransactionLocker;
using FensaRix.Infrastructure.PaymentProcessors;
using FensaRix.Infrastructure.UI.LoyaltyActionsWindow;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.Data.Orders;
using Xunit;
using TillPayment = Resto.Front.Api.Host.PaymentItem;

namespace FensaRix.Tests;

public class PaymentJobTests
{
    /// <summary>
    /// Kept in quotes because these payment type names contain spaces; FensaRix and Cash are typed
    /// bare.
    /// </summary>
    private const string Gift = "\"Gift FensaRix\"";
    private const string TopUp = "\"Gift FensaRix Top-up\"";

    // The printed block from its header line to the closing "----", spaces squeezed.
    private static string Block(string output, string header)
    {
        var start = output.IndexOf(header);
        Assert.True(start >= 0, header + " not printed");
        // With no later line starting with "----", IndexOf gives -1 and Substring throws, which
        // fails the test. Squeezing whitespace turns "Kitchen LLC" followed by a right-aligned
        // "665.00" into "Kitchen LLC 665.00", so asserts need not know the cheque width or the
        // line ends.
        var end = output.IndexOf("\n----", start + header.Length);
        return Regex.Replace(output.Substring(start, end - start), @"\s+", " ");
    }

    // The loyalty-actions window (WPF) does not run here: the steps after it are called as the processor calls them.
    [Fact]
    public void Pay_with_FensaRix_asks_the_guest_refuses_pin_and_pending_guest_then_fixes_the_bonus_payment()
    {
        // Order 1 closes with guest 1002, whom the first refusal then names as pending. Orders 2
        // and 3 meet the refusals, and order 4 stays open with guest 1001 for the direct calls
        // below.
        using var front = new Front();

        var output = front.Run(
            "order new", "order add 1 3 1", "order guest 1 1002", "close 1",
            "order new", "order add 2 1 1", "pay 2 FensaRix", "number 1002",
            "order new", "order add 3 1 1", "bill 3", "pay 3 FensaRix", "text 9999", "pay 3 FensaRix", "cancel",
            "order new", "order add 4 1 2", "order add 4 4 1", "order guest 4 1001");

        // The "\r" is removed because the writer's line ends may be "\r\n", and an expectation
        // spanning two lines uses "\n" alone.
        Assert.Contains("[progress] Receiving the guest data...\npayment refused: PaymentActionFailedException: " +
                        "Customer Петрова Мария has a pending transaction", output.Replace("\r", ""));
        Assert.Contains("payment refused: PaymentActionFailedException: The PIN does not match the settings", output);
        Assert.Contains("payment refused: PaymentActionFailedException: The bill is printed, loyalty cannot be applied", output);

        // Run has already quit FrontHost; Start runs the same Host again, so orders 1 to 4 are
        // still in the till. No Quit follows, so Dispose at the end of the using quits it.
        front.Start();
        var till = front.Host.Till;
        var order = till.FindOrder(4);
        var cache = Program.Services.GetRequiredService<IOrderCacheService>();
        var pluginOrder = cache.GetOrCreate(order.Id);
        var loyalty = pluginOrder.Client.Loyalty;
        var processor = Program.Services.GetRequiredService<FensaRixPaymentProcessor>();
        var type = till.PaymentTypes.Single(x => x.Name == "FensaRix");

        Assert.Equal(new[] { LoyaltyWindowAction.ApplyDiscountAndBonuses, LoyaltyWindowAction.ApplyDiscount },
            processor.BuildAvailableActions(false, loyalty).ToArray());
        // These steps follow the till's order: apply the action, add a zero-sum FensaRix payment,
        // then let OnPaymentAdded set that payment's sums.
        processor.ProcessLoyaltyAction(pluginOrder, type, LoyaltyWindowAction.ApplyDiscountAndBonuses, loyalty);
        var payment = (TillPayment)till.AddPaymentItem(0, null, type, order, till.Users[0]);
        processor.OnPaymentAdded(order, payment, till.Users[0], till, null, null, null);

        // The dishes and guest match bill #1 of the bill test. 472.5 is that bill's 427.50 payable
        // with bonuses plus its 45.00 discount, and MinSum holds the 45.
        Assert.Equal(472.5m, payment.Sum);
        Assert.Equal(45m, payment.MinSum);

        // Мария's closed order waits for the server: free her for the other tests.
        var closed = till.FindOrder(1);
        Program.Services.GetRequiredService<ITransactionLockerService>().UnlockClient(cache.GetOrCreate(closed.Id).Client, closed);
    }

    [Fact]
    public void Pay_with_gift_certificate_writes_off_the_balance_or_an_entered_amount_once()
    {
        using var front = new Front();

        // Order 1 (900.00) answers the prompt after card 5001 with "0" and pays all 900.00. Order
        // 2 passes 500, answers "1" and pays 500.00, then its second Gift pay is refused. Order 3
        // offers loyalty card 1001.
        var output = front.Run(
            "order new", "order add 1 1 2", "order add 1 4 1", $"pay 1 {Gift}", "number 5001", "0",
            "order new", "order add 2 2 1", $"pay 2 {Gift} 500", "number 5001", "1", $"pay 2 {Gift}",
            "order new", "order add 3 1 1", $"pay 3 {Gift}", "number 1001");

        Assert.Contains("order #1: payment Gift FensaRix 900.00 (from 0.00 to 900.00)", output);
        Assert.Contains("order #2: payment Gift FensaRix 500.00 (from 0.00 to 900.00)", output);
        Assert.Contains("payment refused: PaymentActionFailedException: Cannot add more than one payment of type Gift FensaRix", output);
        Assert.Contains("payment refused: PaymentActionFailedException: Gift card have no positive balance.", output);
    }

    [Fact]
    public void Top_up_adds_a_zero_payment_for_a_gift_dish_and_is_refused_with_other_loyalty_payments()
    {
        using var front = new Front();
        decimal Deposit() => (decimal)ServerJobTests.Guest(front, 5001)["DepositBalance"];
        decimal toppedUp = 0;

        // The Action reads the deposit between closing and refunding order 1: it is 4000 after the
        // 0.00 top-up closes, and the refund takes 1000 off.
        var output = front.Run(
            "order new", "order add 1 900 1", $"pay 1 {TopUp}", "number 5001", "pay 1 Cash", "close 1", "wait 9",
            (System.Action)(() => toppedUp = Deposit()), "refund 1",
            "order new", "order add 2 1 1", $"pay 2 {TopUp}",
            "order new", "order add 3 1 1", $"pay 3 {Gift}", "number 5001", "1", "order add 3 900 1", $"pay 3 {TopUp}",
            "order new", "order add 4 1 1", "order guest 4 1001", "payscreen 4", "order add 4 900 1", $"pay 4 {TopUp}");

        Assert.Contains("[notification] FensaRix: The gift certificate was found in the system", output);
        Assert.Contains("order #1: payment Gift FensaRix Top-up 0.00 (from 0.00 to 0.00)", output);
        Assert.Equal((4000m, 3000m), (toppedUp, Deposit()));
        // Orders 2 to 4 try a top-up with a dish that is not a gift dish, beside a Gift payment,
        // and after guest 1001's payment screen.
        Assert.Contains("payment refused: PaymentActionFailedException: This dish cannot top up a gift certificate", output);
        Assert.Contains("payment refused: PaymentActionFailedException: Cannot top up the gift certificate, delete it from the order", output);
        Assert.Contains("payment refused: PaymentActionFailedException: Cannot top up a gift certificate when the order has a discount", output);
    }

    [Fact]
    public void Payment_screen_turns_the_discount_into_a_bonus_payment_and_starts_the_top_up_for_gift_dishes()
    {
        using var front = new Front();

        // Order 1 has guests 1001 and 1002, yet the notice names 1001, and the screen adds
        // FensaRix 45 with MinSum 45, the same 45.00 discount as bill #1. Order 3 mixes dish 1
        // with gift dish 900 and gets a warning and no payment.
        var output = front.Run(
            "order new", "order add 1 1 2", "order add 1 4 1", "order guest 1 1001", "order guest 1 1002", "payscreen 1",
            "order new", "order add 2 900 1", "payscreen 2", "number 5001",
            "order new", "order add 3 1 1", "order add 3 900 1", "order guest 3 1001", "payscreen 3", "number 5001");

        Assert.Contains("[notification] FensaRix: Discount applied for guest Иванов Иван Иванович", output);
        var payment = front.Host.Till.FindOrder(1).PaymentItems.Single();
        Assert.Equal(("FensaRix", 45m, 45m), (payment.Type.Name, payment.Sum, payment.MinSum));
        Assert.Contains("> payscreen 2\n[notification] FensaRix: Remember to add the appropriate payment\n[dialog] Gift certificate",
            output.Replace("\r", ""));
        Assert.Contains("[warning] FensaRix: Cannot apply a discount or bonuses to a gift card", output);
        Assert.Empty(front.Host.Till.FindOrder(3).PaymentItems);
    }

    [Fact]
    public void Delivery_discount_becomes_a_FensaRix_payment_or_a_warning_over_the_limit()
    {
        using var front = new Front();

        // Both sums are a tenth of the courier order, with dish 1 at 350 as bill #2 shows. Order
        // 1's 70 of 700 replaces the discount with a payment; order 2's 700 of 7000 is over the
        // limit of 200.
        var output = front.Run(
            "order new courier", "order add 1 1 2", "order guest 1 1001", "order discount 1 Delivery", "delivery 1",
            "order new courier", "order add 2 1 20", "order guest 2 1002", "order discount 2 Delivery", "delivery 2");

        var order = front.Host.Till.FindOrder(1);
        Assert.Empty(order.DiscountItems);
        Assert.Equal(("FensaRix", 70m), (order.PaymentItems.Single().Type.Name, order.PaymentItems.Single().Sum));
        Assert.Contains("[warning] FensaRix: Discount 700 cannot be converted into bonuses, the bonus limit is 200", output);
        Assert.Empty(front.Host.Till.FindOrder(2).PaymentItems);
    }

    [Fact]
    public void Bill_carries_the_guest_loyalty_by_organization_or_the_error_or_the_plain_sums()
    {
        using var front = new Front();

        // Bill #1 splits by legal entity: 700 of dish 1 and 200 of dish 4, each less 5%, give
        // 665.00 and 190.00. Half of each is payable with bonuses (332.50 and 95.00), and 42.75 is
        // 5% of 855.00.
        var output = front.Run(
            "order new", "order add 1 1 2", "order add 1 4 1", "order guest 1 1001", "bill 1",
            "order new", "order add 2 1 1", "bill 2",
            "order new", "order add 3 1 1", "payscreen 3", "order guest 3 1003", "bill 3",
            "order new courier", "order add 4 1 1", "order guest 4 1001", "bill 4");

        var guest = Block(output, "---- bill #1 ----");
        foreach (var line in new[]
                 {
                     "Hello, Иванов Иван Иванович!", "Your discount 45.00", "Kitchen LLC 665.00", "Bar LLC 190.00",
                     "Total to pay 855.00", "Bonuses on your account 500.00", "Can pay with bonuses 427.50",
                     "Kitchen LLC (-332.50) 332.50", "Bar LLC (-95.00) 95.00", "Total including bonuses 427.50",
                     "Иван, уровень Серебряный: 500 бонусов. За заказ будет начислено 42.75 бонусов."
                 })
            Assert.Contains(line, guest);
        // The same split is kept on the order as ExternalData strings keyed by legal entity, with
        // one decimal place.
        var data = front.Host.Till.FindOrder(1).ExternalData;
        Assert.Equal(("332.5", "35.0", "95.0", "10.0"), (data["fensaRix.guestBillBonus_Kitchen LLC"],
            data["fensaRix.guestBillDiscount_Kitchen LLC"], data["fensaRix.guestBillBonus_Bar LLC"], data["fensaRix.guestBillDiscount_Bar LLC"]));

        var plain = Block(output, "---- bill #2 ----");
        Assert.Contains("Sums for legal entities Kitchen LLC 350.00 Bar LLC 0.00 Total to pay 350.00", plain);
        Assert.DoesNotContain("Hello", plain);
        Assert.Contains("* * * Error Checkin of a card in inactive status is prohibited", Block(output, "---- bill #3 ----"));
        Assert.DoesNotContain("* * *", Block(output, "---- bill #4 ----"));
    }

    [Fact]
    public void Cash_cheque_notes_the_order_and_bids_the_guest_farewell_with_the_loyalty_message()
    {
        using var front = new Front();

        // Only order 1 has a guest, and its farewell prints the name in capitals; the log still
        // counts a CashCheque for each order.
        var output = front.Run(
            "order new", "order add 1 1 1", "order guest 1 1001", "close 1",
            "order new", "order add 2 1 1", "close 2");

        Assert.Contains("Until next time, ИВАНОВ ИВАН ИВАНОВИЧ! Иван, уровень Серебряный: 500 бонусов.",
            Block(output, "---- cheque #1 ----"));
        Assert.DoesNotContain("Until next time", Block(output, "---- cheque #2 ----"));
        Assert.Equal(2, Regex.Matches(front.Log, "CashCheque added").Count);

        // A second Front, with its own folder and server port, repeats order 1 with
        // PrintGuestInfoOnCashCheque off.
        using var off = new Front(config => config["PrintGuestInfoOnCashCheque"] = false);
        Assert.DoesNotContain("Until next time", off.Run("order new", "order add 1 1 1", "order guest 1 1001", "close 1"));
    }

    [Fact]
    public void Before_cheque_refuses_a_gift_dish_without_certificate_and_writes_the_refund_flag()
    {
        // Order 1 (gift dish 900) cancels the payment screen's dialog, so BeforeDoCheque throws
        // and the order stays New. Orders 2 and 3 differ only in guest 1001, which gives "True".
        using var front = new Front(config => config["AnonymousCardEnabled"] = false);

        var output = front.Run(
            "order new", "order add 1 900 1", "payscreen 1", "cancel", "close 1",
            "order new", "order add 2 1 1", "payscreen 2", "close 2",
            "order new", "order add 3 1 1", "order guest 3 1001", "payscreen 3", "close 3");

        Assert.Contains("[plugin exception] BeforeDoCheque: OperationCanceledException: Enter a card to top up\norder #1: closing cancelled",
            output.Replace("\r", ""));
        var till = front.Host.Till;
        Assert.Equal(OrderStatus.New, till.FindOrder(1).Status);
        Assert.Equal(("False", "True"), (till.FindOrder(2).ExternalData["fensaRix.refundcanbesent"],
            till.FindOrder(3).ExternalData["fensaRix.refundcanbesent"]));
    }
}
