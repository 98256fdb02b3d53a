// Stand-in for the iikoFront plugin API (Resto.Front.Api): the till's data as the FensaRix plugin reads it
// (orders and their items, assortment, organization, payments, clients, security, search).
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    /// <summary>
    /// Declares the plugin API's order, assortment, organization, payment, client, security and
    /// search types as enums and get-only interfaces. These hold just the members the plugin reads,
    /// and the host's entity classes implement them. TryGetIncludedInMenuSections answers only for
    /// the host's own Product, giving its Kitchen section, or nothing when Kitchen is null or the
    /// product is another type.
    /// </summary>
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IOrderType OrderType { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IDiscountItem> Discounts { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
        DateTime? CloseTime { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        IClient Client { get; }
        DateTime? BillTime { get; }
        DeliveryStatus DeliveryStatus { get; }
    }

    public interface IOrderType
    {
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IOrderRootItem
    {
        bool Deleted { get; }
    }

    public interface IOrderCookingItem
    {
        IRestaurantSection Kitchen { get; }
    }

    public interface IOrderProductItem : IOrderRootItem, IOrderCookingItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderModifierItem : IOrderCookingItem
    {
        bool Deleted { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IService Service { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
        string Name { get; }
        bool IsActive { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        decimal DiscountSum { get; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    public enum ProductType
    {
        Dish = 1,
        Goods,
        Modifier
    }

    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        ProductType Type { get; }
        IProductCategory Category { get; }
    }

    public interface IService
    {
        Guid Id { get; }
        string Name { get; }
        IProductCategory Category { get; }
    }

    public static class ProductExtensions
    {
        // A product is on the menu of the restaurant section that cooks it.
        public static IEnumerable<IRestaurantSection> TryGetIncludedInMenuSections(this IProduct product) =>
            product is Host.Product p && p.Kitchen != null ? new[] { p.Kitchen } : new IRestaurantSection[0];
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryByClient
    }

    public interface ICurrency
    {
        NumberFormatInfo FormatInfo { get; }
    }

    public interface IRestaurant
    {
        string Name { get; }
        string CompanyName { get; }
        Guid DepartmentId { get; }
        ICurrency Currency { get; }
    }

    public interface ITerminalsGroup
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
        string Name { get; }
        bool IsMainTerminal { get; }
    }

    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum PaymentTypeKind
    {
        Cash,
        External,
        Internal,
        Prepay
    }

    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
    }

    public interface IPaymentItem
    {
        Guid Id { get; }
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsPrepay { get; }
    }

    public interface IPaymentDataContext
    {
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public enum Gender
    {
        NotSpecified,
        Male,
        Female
    }

    public enum DeliveryStatus
    {
        New,
        Closed
    }

    public interface IPhone
    {
        string Value { get; }
        bool IsMain { get; }
    }

    public interface IEmail
    {
        string Value { get; }
        string Comment { get; }
    }

    public interface IClient
    {
        Guid Id { get; }
        string Name { get; }
        string Surname { get; }
        string CardNumber { get; }
        IReadOnlyList<IPhone> Phones { get; }
        IReadOnlyList<IEmail> Emails { get; }
        DateTime? BirthDate { get; }
        Gender Gender { get; }
    }

    public interface IDiscountCard
    {
        Guid Id { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Search
{
    public enum SearchType
    {
        Full,
        StartsWith,
        StartsWithOrEquals
    }

    public enum ClientFields
    {
        CardTrack,
        ByCardNumber,
        Phone,
        ByPhone
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}
