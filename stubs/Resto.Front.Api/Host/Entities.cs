// Stand-in for iikoFront's own data behind the plugin API (Resto.Front.Api): the in-memory till's entities.
// Lists are replaced, never changed in place, so the plugin's threads read them safely while the till works.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api.Host
{
    /// <summary>
    /// Holds the till's data as settable classes that hand their typed arrays and entities to the
    /// API through explicit interface members. Order derives its sums. FullSum adds price times
    /// amount for every undeleted item and each of its undeleted modifiers. Each discount takes its
    /// percent of FullSum, rounded to two places. Each item's ResultSum applies the summed
    /// percents, capped at 100, to its own cost. For example, items costing 300 and 200 with
    /// discounts of 10 and 5 percent give a FullSum of 500, discount sums of 50 and 25, item
    /// results of 255 and 170, and a ResultSum of 425.
    /// </summary>
    public class Restaurant : IRestaurant
    {
        public string Name { get; set; }
        public string CompanyName { get; set; }
        public Guid DepartmentId { get; set; }
        public Currency Currency { get; set; } = new Currency("ru-RU");
        ICurrency IRestaurant.Currency => Currency;
    }

    public class Currency : ICurrency
    {
        public Currency(string cultureName) => FormatInfo = new CultureInfo(cultureName).NumberFormat;
        public NumberFormatInfo FormatInfo { get; }
    }

    public class TerminalsGroup : ITerminalsGroup
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Terminal : ITerminal
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsMainTerminal { get; set; }
    }

    public class RestaurantSection : IRestaurantSection
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class ProductCategory : IProductCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Number { get; set; }
        public ProductType Type { get; set; }
        public ProductCategory Category { get; set; }
        IProductCategory IProduct.Category => Category;
        public decimal Price { get; set; }
        public RestaurantSection Kitchen { get; set; }

        // The modifiers an item of this product takes.
        public List<Product> Modifiers { get; } = new List<Product>();
    }

    public class PaymentType : IPaymentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }

        // The key of the plugin payment system the type belongs to; null for the till's own types.
        public string PaymentSystemKey { get; set; }
    }

    public class DiscountType : IDiscountType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; } = true;
        public decimal Percent { get; set; }
    }

    // A user authenticated by pin is also the credentials the till's operations take.
    public class User : IUser, ICredentials
    {
        public string Name { get; set; }
        public string Pin { get; set; }
    }

    public class Phone : IPhone
    {
        public string Value { get; set; }
        public bool IsMain { get; set; }
    }

    public class Email : IEmail
    {
        public string Value { get; set; }
        public string Comment { get; set; }
        public bool IsMain { get; set; }
    }

    public class Client : IClient
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Surname { get; set; }
        public string CardNumber { get; set; }
        public Phone[] Phones { get; set; } = new Phone[0];
        public Email[] Emails { get; set; } = new Email[0];
        IReadOnlyList<IPhone> IClient.Phones => Phones;
        IReadOnlyList<IEmail> IClient.Emails => Emails;
        public DateTime? BirthDate { get; set; }
        public Gender Gender { get; set; }
        public DateTime Created { get; set; }
    }

    public class DiscountCard : IDiscountCard
    {
        public Guid Id { get; set; }
        public string Number { get; set; }
        public string OwnerName { get; set; }
        public string Track { get; set; }
        public DiscountType DiscountType { get; set; }
    }

    public class OrderType : IOrderType
    {
        public OrderServiceTypes OrderServiceType { get; set; }
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public OrderType OrderType { get; set; }
        IOrderType IOrder.OrderType => OrderType;
        public DateTime? CloseTime { get; set; }

        public OrderProductItem[] ProductItems { get; set; } = new OrderProductItem[0];
        public DiscountItem[] DiscountItems { get; set; } = new DiscountItem[0];
        public PaymentItem[] PaymentItems { get; set; } = new PaymentItem[0];
        public Guid[] Customers { get; set; } = new Guid[0];
        public Dictionary<string, string> ExternalData { get; set; } = new Dictionary<string, string>();

        public IReadOnlyList<IOrderRootItem> Items => ProductItems;
        public IReadOnlyList<IDiscountItem> Discounts => DiscountItems;
        public IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts => DiscountItems;
        public IReadOnlyList<IPaymentItem> Payments => PaymentItems;
        public IReadOnlyList<Guid> CustomerIds => Customers;

        // The items' cost with their modifiers; the discounts are percents of it.
        public decimal FullSum => ProductItems.Where(x => !x.Deleted).Sum(x => x.Cost + x.Modifiers.Where(m => !m.Deleted).Sum(m => m.Cost));
        public decimal ResultSum => FullSum - DiscountItems.Sum(GetDiscountSum);

        internal decimal DiscountPercent => Math.Min(100m, DiscountItems.Sum(x => x.DiscountType.Percent));
        internal decimal GetDiscountSum(DiscountItem discount) => Math.Round(FullSum * discount.DiscountType.Percent / 100m, 2);
        internal decimal GetResultSum(decimal cost) => Math.Round(cost * (100m - DiscountPercent) / 100m, 2);

        public override string ToString() => $"#{Number} ({Id})";
    }

    public class DeliveryOrder : Order, IDeliveryOrder
    {
        public Client Client { get; set; }
        IClient IDeliveryOrder.Client => Client;
        public DateTime? BillTime { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
    }

    public class OrderProductItem : IOrderProductItem
    {
        internal OrderProductItem(Order order) => Order = order;

        internal Order Order { get; }
        public Product Product { get; set; }
        IProduct IOrderProductItem.Product => Product;
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public bool Deleted { get; set; }
        public IRestaurantSection Kitchen => Product.Kitchen;
        public OrderModifierItem[] Modifiers { get; set; } = new OrderModifierItem[0];
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => Modifiers;
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Order.GetResultSum(Cost);
    }

    public class OrderModifierItem : IOrderModifierItem
    {
        internal OrderModifierItem(Order order) => Order = order;

        internal Order Order { get; }
        public Product Product { get; set; }
        IProduct IOrderModifierItem.Product => Product;
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public bool Deleted { get; set; }
        public IRestaurantSection Kitchen => Product.Kitchen;
        public decimal Cost => Price * Amount;
        public decimal ResultSum => Order.GetResultSum(Cost);
    }

    public class DiscountItem : IDiscountItem, IAppliedDiscountItem
    {
        internal DiscountItem(Order order) => Order = order;

        internal Order Order { get; }
        public DiscountType DiscountType { get; set; }
        IDiscountType IDiscountItem.DiscountType => DiscountType;
        IDiscountItem IAppliedDiscountItem.Discount => this;
        public decimal DiscountSum => Order.GetDiscountSum(this);
    }

    public class PaymentItem : IPaymentItem
    {
        public Guid Id { get; set; }
        public PaymentType Type { get; set; }
        IPaymentType IPaymentItem.Type => Type;
        public decimal Sum { get; set; }
        public bool IsPrepay => Type.Kind == PaymentTypeKind.Prepay;

        // The range the cashier may edit the sum in; MaxSum null: no upper bound.
        public decimal MinSum { get; set; }
        public decimal? MaxSum { get; set; }
    }

    public class OrderEditScreen : IOrderEditScreen
    {
        public OrderEditScreen(IOrder order) => Order = order;
        public IOrder Order { get; }
    }

    public class ClosedOrderScreen : IClosedOrderScreen
    {
    }
}
