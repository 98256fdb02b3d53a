/*
 * Tests the plugin's payment rules on one shared sample till whose rounding is set to 0.5. The
 * rules covered are the bonus write-off sent when an order closes, per-organization bonus caps,
 * the loyalty-window actions and the bonus payment each one adds, bill bonuses, which till
 * payments the plugin tracks, rounding down, and how guest input becomes a guest request. The
 * class fixture starts the plugin once, so every test's orders stay on the same till and services
 * come from Program.Services of that running plugin. Most theories build a 900 order with NewOrder
 * and a Loyalty with a chosen discount and bonus limit, then check one computed sum.
 */
using System;
using System.Linq;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Client;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PaymentItems;
using FensaRix.Domain.Services.Orders;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Models.PluginClient;
using FensaRix.Infrastructure.PaymentProcessors;
using FensaRix.Infrastructure.Services.BillPrinting.ChequeData;
using FensaRix.Infrastructure.Services.LoyaltyDataCalculator;
using FensaRix.Infrastructure.UI.Inputs;
using FensaRix.Infrastructure.UI.LoyaltyActionsWindow;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Host;
using Xunit;
using FrontOrder = Resto.Front.Api.Host.Order;
using TillPayment = Resto.Front.Api.Host.PaymentItem;

namespace FensaRix.Tests;

/// <summary>The plugin up on the sample till for the whole class, rounding to 0.5.</summary>
public sealed class PluginUp : IDisposable
{
    public PluginUp()
    {
        // A rounding of 0.5 is what the write-off and RoundByConfigValue tests below expect, for
        // example a 45.3 discount counted as 45.
        Front = new Front(config => config["Rounding"] = 0.5m);
        Front.Start();
    }

    public Front Front { get; }

    public void Dispose() => Front.Dispose();
}

public class PaymentRuleTests(PluginUp plugin) : IClassFixture<PluginUp>
{
    /// <summary>
    /// Every test reads the one till of the shared fixture, so products, clients and payment types
    /// are looked up in its sample data.
    /// </summary>
    private Till Till => plugin.Front.Host.Till;

    /// <summary>
    /// Single throws if the till has no payment type of that name or several, so a renamed type
    /// fails the test at once.
    /// </summary>
    private Resto.Front.Api.Host.PaymentType Type(string name) => Till.PaymentTypes.Single(x => x.Name == name);

    /// <summary>
    /// Resolved from the running plugin's container on each use, so it works only while the
    /// fixture's Front is started.
    /// </summary>
    private static FensaRixPaymentProcessor Processor => Program.Services.GetRequiredService<FensaRixPaymentProcessor>();

    // Borscht x2 and Coffee: 900.
    private FrontOrder NewOrder()
    {
        // These are products 1 and 4. Coffee counts as 200 elsewhere in these tests, so each
        // borscht is 350.
        var order = Till.CreateOrder(OrderServiceTypes.Common);
        Till.AddProduct(order, Till.Products.Single(x => x.Number == "1"), 2);
        Till.AddProduct(order, Till.Products.Single(x => x.Number == "4"), 1);
        return order;
    }

    /// <summary>
    /// Sets only the two inputs the loyalty rules read here, the discount sum and the bonus limit;
    /// everything else keeps its default.
    /// </summary>
    private static Loyalty Loyalty(decimal discountSum, decimal bonusLimit)
    {
        var loyalty = new Loyalty();
        loyalty.SetDiscountSum(discountSum);
        loyalty.Balance.Bonus.Limit = bonusLimit;
        return loyalty;
    }

    /// <summary>
    /// Each expected value is the payment minus the discount rounded down to 0.5, then weighed
    /// against the max bonus. 472.5 − 45 = 427.5 fits. 100.3 − 45 (45.3 rounded down) = 55.3. 45.8
    /// − 45 = 0.8 is under 1, so 0. 428.2 − 45 = 383.2 is 0.7 over 382.5, so 382.5. 500 − 45 = 455
    /// is 155 over 300, so it stays 455.
    /// </summary>
    [Theory]
    [InlineData(472.5, 45, 427.5, 427.5)] // the bonus payment less the discount
    [InlineData(100.3, 45.3, 427.5, 55.3)] // the discount rounded down to 0.5 first
    [InlineData(45.8, 45, 427.5, 0)] // up to 1 left: nothing written off
    [InlineData(428.2, 45, 382.5, 382.5)] // up to 1 over the max bonus: the max bonus
    [InlineData(500, 45, 300, 455)] // more than 1 over: as it is
    public void Bonus_write_off_is_the_payment_less_the_discount_balanced_against_rounding(
        double payment, double sumDiscount, double maxBonus, double expected)
    {
        var order = NewOrder();
        // The order is closed with its FensaRix payment in place, because the request reaches that
        // payment only through the order id.
        Till.AddPaymentItem((decimal)payment, null, Type("FensaRix"), order, Till.Users[0]);
        Till.SetStatus(order, OrderStatus.Closed);

        var request = new CloseTransactionRequest(new PluginOrder(order.Id), 1,
            new DiscountResult { SumDiscount = (decimal)sumDiscount, MaxBonus = (decimal)maxBonus });

        Assert.Equal((decimal)expected, request.BonusWriteOff);
    }

    /// <summary>
    /// Expected is the balance minus the bonuses so far, capped by the max bonus and floored at
    /// zero. 500 − 0 against 332.5 gives 332.5; 400 − 332.5 = 67.5 is under 95; 400 − 400 = 0; 400
    /// − 500 = −100 becomes 0.
    /// </summary>
    [Theory]
    [InlineData(0, 500, 332.5, 332.5)] // within the balance
    [InlineData(332.5, 400, 95, 67.5)] // what the balance has left
    [InlineData(400, 400, 95, 0)] // the balance used up
    [InlineData(500, 400, 95, 0)] // never below zero
    public void Max_bonus_of_an_organization_is_capped_by_what_the_balance_has_left(
        double bonusesSoFar, double balance, double maxBonus, double expected)
    {
        Assert.Equal((decimal)expected,
            LoyaltyDataCalculationService.GetMaxBonus((decimal)bonusesSoFar, (decimal)balance, (decimal)maxBonus));
    }

    [Fact]
    public void Loyalty_is_split_by_organization_with_modifiers_and_the_balance_shared()
    {
        var order = Till.CreateOrder(OrderServiceTypes.Common);
        // Product 2 with modifier 101 belongs to one organization and coffee to another. The
        // modifier's price has to count toward the first organization's sum to reach the 980 the
        // assertion uses.
        Till.AddProduct(order, Till.Products.Single(x => x.Number == "2"), 1);
        Till.AddProduct(order, Till.Products.Single(x => x.Number == "101"), 1);
        Till.AddProduct(order, Till.Products.Single(x => x.Number == "4"), 1);
        // The guest with card 1002 supplies the discount and the one bonus balance both
        // organizations draw on.
        Till.AddClientToOrder(Till.Users[0], order, Till.Clients.Single(x => x.CardNumber == "1002"));
        // GetOrCreate builds the plugin order from the till order, so the calculation sees the
        // guest and items just added.
        var pluginOrder = Program.Services.GetRequiredService<IOrderCacheService>().GetOrCreate(order.Id);

        // The result maps each organization to its max bonus and discount sum. The assertion also
        // depends on the kitchen organization coming before the bar.
        var data = Program.Services.GetRequiredService<ILoyaltyDataCalculationService>()
            .CalculateLoyaltyDataByOrganizations(pluginOrder).Result;

        // Steak with pepper sauce 980: 10% discount, bonuses up to the balance 200; Coffee 200: 20 off, no balance left.
        Assert.Equal(new[] { ("Kitchen LLC", 200m, 98m), ("Bar LLC", 0m, 20m) },
            data.Select(x => (x.Key.Name, x.Value.maxBonus, x.Value.discountSum)).ToArray());
    }

    /// <summary>
    /// A discount alone gives ApplyDiscount, and a discount with a bonus limit puts
    /// ApplyDiscountAndBonuses first. Bonuses alone give ApplyBonuses and Save. From the payment
    /// screen, RemoveGuest and ChangeGuest are added. Save appears only in the cases with no
    /// discount.
    /// </summary>
    [Theory]
    [InlineData(45, 427.5, false, "ApplyDiscountAndBonuses ApplyDiscount")]
    [InlineData(45, 0, false, "ApplyDiscount")]
    [InlineData(0, 100, false, "ApplyBonuses Save")]
    [InlineData(0, 0, true, "RemoveGuest ChangeGuest Save")]
    [InlineData(45, 100, true, "ApplyDiscountAndBonuses ApplyDiscount RemoveGuest ChangeGuest")]
    public void Loyalty_window_offers_the_actions_the_discount_and_bonus_limit_allow(
        double discountSum, double bonusLimit, bool fromPaymentScreen, string expected)
    {
        var actions = Processor.BuildAvailableActions(fromPaymentScreen, Loyalty((decimal)discountSum, (decimal)bonusLimit));

        // Joining with spaces checks both which actions come back and their order.
        Assert.Equal(expected, string.Join(" ", actions));
    }

    /// <summary>
    /// NewOrder's 900 with a 45 discount: the discount alone adds 45, bonuses alone the 427.5
    /// limit, and both together 472.5. With a 100 prepay, bonuses are capped at 900 − 45 − 100 =
    /// 755 despite the 2000 limit. With a 1000 prepay nothing is left, so only the 45 discount is
    /// added.
    /// </summary>
    [Theory]
    [InlineData(427.5, 0, LoyaltyWindowAction.ApplyDiscount, 45)]
    [InlineData(427.5, 0, LoyaltyWindowAction.ApplyBonuses, 427.5)]
    [InlineData(427.5, 0, LoyaltyWindowAction.ApplyDiscountAndBonuses, 472.5)]
    [InlineData(2000, 100, LoyaltyWindowAction.ApplyBonuses, 755)] // bonuses up to what is left after discount and prepay
    [InlineData(2000, 1000, LoyaltyWindowAction.ApplyDiscountAndBonuses, 45)] // nothing left: the discount alone
    public void Loyalty_action_adds_the_bonus_payment_for_discount_and_applicable_bonuses(
        double bonusLimit, double prepay, LoyaltyWindowAction action, double expected)
    {
        var order = NewOrder();
        // The prepay is a till payment of another type. It shrinks what bonuses may cover but does
        // not appear among the plugin's payment items.
        if (prepay > 0)
            Till.AddPaymentItem((decimal)prepay, null, Type("Prepay"), order, Till.Users[0]);
        var pluginOrder = new PluginOrder(order.Id);

        Processor.ProcessLoyaltyAction(pluginOrder, Type("FensaRix"), action, Loyalty(45, (decimal)bonusLimit));

        // Every action that pays, the discount included, is carried as one BonusPaymentItem on the
        // plugin order.
        var item = Assert.IsType<BonusPaymentItem>(pluginOrder.PaymentItems.GetAll().Single());
        Assert.Equal((decimal)expected, item.Sum);
    }

    [Theory]
    [InlineData(LoyaltyWindowAction.Save, true)]
    [InlineData(LoyaltyWindowAction.RemoveGuest, false)]
    [InlineData(LoyaltyWindowAction.ChangeGuest, false)]
    public void Loyalty_action_without_payment_keeps_or_drops_the_guest(LoyaltyWindowAction action, bool keepsGuest)
    {
        // A guest is attached up front so the test can see whether the action drops it.
        var pluginOrder = new PluginOrder(NewOrder().Id) { Client = new PluginClient(Till.Clients[0]) };

        Processor.ProcessLoyaltyAction(pluginOrder, Type("FensaRix"), action, Loyalty(45, 100));

        // None of these actions adds a payment, whatever the discount and limit.
        Assert.Empty(pluginOrder.PaymentItems.GetAll());
        Assert.Equal(keepsGuest, pluginOrder.Client != null);
    }

    /// <summary>
    /// CanPayByBonuses is the organizations' bonuses summed when there are any and no prepay,
    /// otherwise the guest's limit, then capped by the sum to pay and floored at zero. Here 332.5 +
    /// 95 = 427.5; with a prepay it is the limit of 500; 500 is capped to 300; and −10 gives 0.
    /// </summary>
    [Theory]
    [InlineData(855, 427.5, "", false, 427.5)] // no organizations: the guest's limit
    [InlineData(855, 500, "332.5 95", false, 427.5)] // the organizations' bonuses
    [InlineData(855, 500, "332.5 95", true, 500)] // with a prepay: the guest's limit
    [InlineData(300, 500, "", false, 300)] // not over the sum to pay
    [InlineData(-10, 500, "", false, 0)] // never below zero
    public void Bill_bonuses_are_the_organizations_or_the_guest_limit_within_the_sum_to_pay(
        double total, double limit, string organizationBonuses, bool hasPrepay, double canPay)
    {
        var client = new PluginClient(new PluginClientModel { Loyalty = Loyalty(0, (decimal)limit) });
        var data = new ChequeData(client)
        {
            TotalSumToPay = (decimal)total,
            HasPrepaySum = hasPrepay,
            BonusesByOrganizations = organizationBonuses.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select((x, i) => (Organization: new Organization { Name = "LLC " + i }, Bonus: decimal.Parse(x)))
                .ToDictionary(x => x.Organization, x => x.Bonus)
        };

        // The remaining sum is checked as total minus what bonuses can pay, so a total of −10
        // stays −10.
        Assert.Equal(((decimal)canPay, (decimal)(total - canPay)), (data.CanPayByBonuses, data.TotalSumToPayMinusBonuses));
    }

    [Fact]
    public void Payment_items_follow_the_orders_FensaRix_and_gift_payments()
    {
        var order = NewOrder();
        // The cast yields the till's own payment item, which is needed later to edit its sum.
        var bonus = (TillPayment)Till.AddPaymentItem(100, null, Type("FensaRix"), order, Till.Users[0]);
        var gift = Till.AddPaymentItem(200, null, Type("Gift FensaRix"), order, Till.Users[0]);
        // Cash is left out: only the FensaRix and gift payment types map to plugin items.
        Till.AddPaymentItem(50, null, Type("Cash"), order, Till.Users[0]);
        var items = new PaymentItemsWrapper();

        // UpdateItems rebuilds from the order's current payments, so the second call picks up both
        // the edit and the deletion.
        items.UpdateItems(order);
        Assert.Equal(new[] { (typeof(BonusPaymentItem), "FensaRix", 100m), (typeof(DepositPaymentItem), "Gift FensaRix", 200m) },
            items.GetAll().Select(x => (x.GetType(), x.PaymentType.Name, x.Sum)).ToArray());

        Till.EditPaymentSum(order, bonus, 150);
        Till.DeletePaymentItem(gift, order, Till.Users[0]);
        items.UpdateItems(order);
        Assert.Equal(new[] { (typeof(BonusPaymentItem), "FensaRix", 150m) },
            items.GetAll().Select(x => (x.GetType(), x.PaymentType.Name, x.Sum)).ToArray());
    }

    /// <summary>
    /// Rounding goes toward negative infinity. 10.74 to 0.5 gives 10.5, 99.99 to 10 gives 90, −0.2
    /// to 1 gives −1, and a multiple of 0 returns the value unchanged.
    /// </summary>
    [Theory]
    [InlineData(10.74, 0.5, 10.5)]
    [InlineData(10.74, 0, 10.74)] // 0: no rounding
    [InlineData(99.99, 10, 90)]
    [InlineData(-0.2, 1, -1)] // down, not toward zero
    public void Sums_round_down_to_a_multiple(double value, double multiple, double expected)
    {
        Assert.Equal((decimal)expected, ((decimal)value).RoundDownToMultiple((decimal)multiple));
    }

    [Fact]
    public void Sums_round_by_the_configured_rounding()
    {
        // Uses the 0.5 set by the fixture, so this matches 10.74 rounded down to 0.5.
        Assert.Equal(10.5m, 10.74m.RoundByConfigValue());
    }

    /// <summary>
    /// Card and barcode input become a card token, the barcode losing its underscore. Number and
    /// text input become a card number, and phone input becomes a phone.
    /// </summary>
    [Theory]
    [InlineData("card", ";token-1001?", null, "token-1001", null)] // track characters dropped
    [InlineData("barcode", "token_1001", null, "token1001", null)]
    [InlineData("number", "1001", "1001", null, null)]
    [InlineData("text", "1001", "1001", null, null)]
    [InlineData("phone", "+79990000001", null, null, "+79990000001")]
    public void Guest_input_becomes_a_card_token_card_number_or_phone_request(
        string kind, string value, string cardNumber, string cardToken, string phone)
    {
        IInputDialogResult input = kind switch
        {
            "card" => new CardInputDialogResult(value),
            "barcode" => new BarcodeInputDialogResult(value),
            "number" => new NumberInputDialogResult(decimal.Parse(value)),
            "text" => new StringInputDialogResult(value),
            _ => new PhoneInputDialogResult(value)
        };

        // In every case listed, ToGuestInfoRequest fills exactly one of the three fields.
        var request = ClientInputFactory.Create(input).ToGuestInfoRequest();

        Assert.Equal((cardNumber, cardToken, phone), (request.CardNumber, request.CardToken, request.Phone));
    }

    [Fact]
    public void Cancelled_guest_input_cancels_the_payment()
    {
        // A null dialog result makes Create throw, which cancels the payment action.
        Assert.Throws<PaymentActionCancelledException>(() => ClientInputFactory.Create(null));
    }
}
