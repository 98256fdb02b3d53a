// Stand-in for the iikoFront plugin API (Resto.Front.Api): the plugin context, the plugin and processor
// contracts and the services iikoFront hands to a plugin, as the FensaRix plugin calls them.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IPluginIntegrationService Integration { get; internal set; }
        public static ILog Log { get; internal set; }

        internal static Action<string> ShutdownHandler;

        /// <summary>
        /// In this stub Shutdown only passes the reason to ShutdownHandler and does nothing while
        /// none is set, whereas iikoFront stops the plugin.
        /// </summary>
        public static void Shutdown(string reason) => ShutdownHandler?.Invoke(reason);
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
    }

    public interface IPluginIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
    }

    /// <summary>
    /// This interface is empty here, while iikoFront's IReceiptPrinter offers printing methods.
    /// </summary>
    public interface IReceiptPrinter
    {
    }

    public interface IPaymentProcessor : IDisposable
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }

    public interface INotification<T>
    {
        IDisposable Subscribe(Action<T> handler);
    }

    public interface INotification<TIn, TOut>
    {
        IDisposable Subscribe(Func<TIn, TOut> handler);
    }

    public interface INotificationService
    {
        INotification<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        INotification<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; }
        INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; }
        INotification<(IOrder order, IUser user)> OrderBillCancelled { get; }
        INotification<Guid, BillCheque> BillChequePrinting { get; }
        INotification<(IOrder order, IOperationService operationService, IViewManager viewManager)> BeforeDoCheque { get; }
        INotification<Guid, CashCheque> CashChequePrinting { get; }
        INotification<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager)> NavigatingToPaymentScreen { get; }
        INotification<(IOrder order, IUser user)> OrderStorned { get; }
        INotification<(IOrder order, Guid[] newOrderIds)> OrderSplittedByCashRegisters { get; }
        INotification<IUser> CafeSessionOpening { get; }
        INotification<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing { get; }
        INotification<IScreen> ScreenChanged { get; }
    }

    public interface IOperationService
    {
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);

        void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials);

        IReadOnlyList<IDiscountType> GetDiscountTypes();
        IDiscountType GetDiscountTypeById(Guid discountTypeId);
        void AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials);
        void DeleteDiscount(IDiscountItem discount, IOrder order, ICredentials credentials);

        IReadOnlyList<IPaymentType> GetPaymentTypes();
        IPaymentType GetPaymentTypeById(Guid paymentTypeId);
        string GetPaymentSystemKey(IPaymentType paymentType);
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentProcessor);
        IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order,
            ICredentials credentials);
        void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order,
            ICredentials credentials);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor);

        IClient GetClientById(Guid clientId);
        IReadOnlyList<IClient> SearchClients(ICredentials credentials, string value, SearchType searchType,
            ClientFields fields);
        IEditSession CreateEditSession();
        void SubmitChanges(ICredentials credentials, IEditSession editSession);
        void ChangeClientName(string name, IClient client, ICredentials credentials);
        void ChangeClientSurname(string surname, IClient client, ICredentials credentials);
        void ChangeClientBirthDate(DateTime? birthDate, IClient client, ICredentials credentials);
        void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials);
        void ChangeClientGender(Gender gender, IClient client, ICredentials credentials);
        void ChangeClientCardNumber(string cardNumber, IClient client, ICredentials credentials);
        IOrder AddClientToOrder(ICredentials credentials, IOrder order, IClient client);
        void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client);

        IDiscountCard SearchDiscountCardByNumber(string cardNumber);
        IDiscountCard CreateDiscountCard(string cardNumber, string ownerName, string track, IDiscountType discountType);
        void UpdateDiscountCard(Guid discountCardId, string ownerName, string track, IDiscountType discountType);

        ICredentials AuthenticateByPin(string pin);

        IReadOnlyList<IProduct> GetActiveProducts();
        IReadOnlyList<IRestaurantSection> GetRestaurantSections();

        IRestaurant GetHostRestaurant();
        ITerminalsGroup GetHostTerminalsGroup();
        ITerminal GetHostTerminal();

        void AddErrorMessage(string message, string source);
        void AddWarningMessage(string message, string source);
        void AddNotificationMessage(string message, string source);

        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> onClick);
    }
}
