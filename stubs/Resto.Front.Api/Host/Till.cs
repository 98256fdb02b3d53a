// Stand-in for iikoFront itself behind the plugin API (Resto.Front.Api): an in-memory till that does the
// operations the FensaRix plugin asks for, raises the notifications and writes the plugin's log.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Threading;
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
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.Host
{
    public class Till : IOperationService, IPluginIntegrationService
    {
        // Guards every change of the till's data; never held while plugin code runs.
        private readonly object _sync = new object();

        // Lock it to read the till's lists while the plugin's threads may change them.
        public object Sync => _sync;

        public Till(string workFolder)
        {
            ConfigsFolder = Path.Combine(workFolder, "PluginConfigs", "FensaRix");
            DataFolder = Path.Combine(workFolder, "PluginData", "FensaRix");
            LogsFolder = Path.Combine(workFolder, "Logs");
            foreach (var folder in new[] { ConfigsFolder, DataFolder, LogsFolder })
                Directory.CreateDirectory(folder);

            PluginContext.Operations = this;
            PluginContext.Notifications = Notifications;
            PluginContext.Integration = this;
            PluginContext.Log = new FileLog(Path.Combine(LogsFolder, "plugin-FensaRix.log"));
            PluginContext.ShutdownHandler = reason => OnShutdown?.Invoke(reason);
        }

        public string ConfigsFolder { get; }
        public string DataFolder { get; }
        public string LogsFolder { get; }

        public Restaurant Restaurant { get; set; } = new Restaurant();
        public TerminalsGroup TerminalsGroup { get; set; } = new TerminalsGroup();
        public Terminal Terminal { get; set; } = new Terminal();
        public List<RestaurantSection> Sections { get; } = new List<RestaurantSection>();
        public List<Product> Products { get; } = new List<Product>();
        public List<PaymentType> PaymentTypes { get; } = new List<PaymentType>();
        public List<DiscountType> DiscountTypes { get; } = new List<DiscountType>();
        public List<User> Users { get; } = new List<User>();
        public List<Client> Clients { get; } = new List<Client>();
        public List<DiscountCard> DiscountCards { get; } = new List<DiscountCard>();
        public List<Order> Orders { get; } = new List<Order>();

        public TillNotifications Notifications { get; } = new TillNotifications();
        public Dictionary<string, IPaymentProcessor> PaymentSystems { get; } = new Dictionary<string, IPaymentProcessor>();
        public List<IChequeTaskProcessor> ChequeTaskProcessors { get; } = new List<IChequeTaskProcessor>();
        public List<(string Caption, Action<(IViewManager viewManager, IReceiptPrinter printer)> OnClick)> Buttons { get; } =
            new List<(string, Action<(IViewManager, IReceiptPrinter)>)>();

        // Messages the plugin showed, as the till printed them.
        public List<string> Messages { get; } = new List<string>();

        // Where the till prints what it shows.
        public Action<string> Output { get; set; } = _ => { };

        // Called with the reason the plugin passed to PluginContext.Shutdown.
        public Action<string> OnShutdown { get; set; }

        public string GetConfigsDirectoryPath() => ConfigsFolder;
        public string GetDataStorageDirectoryPath() => DataFolder;

        // ---- orders, driven by the host ----

        public Order CreateOrder(OrderServiceTypes serviceType)
        {
            lock (_sync)
            {
                var order = serviceType == OrderServiceTypes.Common ? new Order() : new DeliveryOrder();
                order.Id = Guid.NewGuid();
                order.Number = Orders.Count == 0 ? 1 : Orders.Max(x => x.Number) + 1;
                order.OrderType = new OrderType { OrderServiceType = serviceType };
                Orders.Add(order);
                return order;
            }
        }

        public Order FindOrder(int number)
        {
            lock (_sync)
                return Orders.FirstOrDefault(x => x.Number == number)
                       ?? throw new EntityNotFoundException($"Order #{number} not found");
        }

        // A modifier goes onto the last item whose product takes it; any other product is a new item.
        public void AddProduct(Order order, Product product, decimal amount)
        {
            lock (_sync)
            {
                EnsureOpen(order);
                if (product.Type == ProductType.Modifier)
                {
                    var item = order.ProductItems.LastOrDefault(x => !x.Deleted && x.Product.Modifiers.Contains(product))
                               ?? throw new InvalidOperationException($"No item on order #{order.Number} takes the modifier '{product.Name}'");
                    item.Modifiers = item.Modifiers
                        .Append(new OrderModifierItem(order) { Product = product, Amount = amount, Price = product.Price })
                        .ToArray();
                }
                else
                {
                    order.ProductItems = order.ProductItems
                        .Append(new OrderProductItem(order) { Product = product, Amount = amount, Price = product.Price })
                        .ToArray();
                }
            }
        }

        // Splits an order by cash registers, one per kitchen: a new order for each kitchen's items, the old one deleted.
        public Order[] Split(Order order)
        {
            lock (_sync)
            {
                EnsureOpen(order);
                var groups = order.ProductItems.Where(x => !x.Deleted).GroupBy(x => x.Product.Kitchen).ToList();
                if (groups.Count < 2)
                    return new Order[0];
                var parts = groups.Select(group =>
                {
                    var part = CreateOrder(order.OrderType.OrderServiceType);
                    part.Customers = order.Customers;
                    part.ProductItems = group.Select(x => new OrderProductItem(part)
                    {
                        Product = x.Product, Amount = x.Amount, Price = x.Price,
                        Modifiers = x.Modifiers.Select(m => new OrderModifierItem(part)
                            { Product = m.Product, Amount = m.Amount, Price = m.Price, Deleted = m.Deleted }).ToArray()
                    }).ToArray();
                    part.DiscountItems = order.DiscountItems.Select(x => new DiscountItem(part) { DiscountType = x.DiscountType }).ToArray();
                    if (order is DeliveryOrder delivery)
                        ((DeliveryOrder)part).Client = delivery.Client;
                    return part;
                }).ToArray();
                order.Status = OrderStatus.Deleted;
                return parts;
            }
        }

        public void SetStatus(Order order, OrderStatus status)
        {
            lock (_sync)
            {
                order.Status = status;
                if (status == OrderStatus.Bill && order is DeliveryOrder delivery)
                    delivery.BillTime = DateTime.Now;
                if (status != OrderStatus.Closed)
                    return;
                order.CloseTime = DateTime.Now;
                if (order is DeliveryOrder closed)
                {
                    closed.BillTime ??= order.CloseTime;
                    closed.DeliveryStatus = DeliveryStatus.Closed;
                }
            }
        }

        // ---- IOperationService ----

        public IOrder GetOrderById(Guid orderId) =>
            TryGetOrderById(orderId) ?? throw new EntityNotFoundException($"Order {orderId} not found");

        public IOrder TryGetOrderById(Guid orderId)
        {
            lock (_sync)
                return Orders.FirstOrDefault(x => x.Id == orderId);
        }

        private Order Resolve(IOrder order) => (Order)GetOrderById(order.Id);

        private static void EnsureOpen(Order order)
        {
            if (order.Status == OrderStatus.Closed || order.Status == OrderStatus.Deleted)
                throw new InvalidOperationException($"Order #{order.Number} is {order.Status.ToString().ToLower()}");
        }

        private static void Check(ICredentials credentials)
        {
            if (!(credentials is User))
                throw new AuthenticationException("No credentials");
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
                target.ExternalData = new Dictionary<string, string>(target.ExternalData) { [key] = value };
        }

        public string TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            var target = Resolve(order);
            lock (_sync)
                return target.ExternalData.TryGetValue(key, out var value) ? value : null;
        }

        public void DeleteOrderExternalData(string key, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
                target.ExternalData = target.ExternalData.Where(x => x.Key != key).ToDictionary(x => x.Key, x => x.Value);
        }

        public IReadOnlyList<IDiscountType> GetDiscountTypes()
        {
            lock (_sync)
                return DiscountTypes.ToArray();
        }

        public IDiscountType GetDiscountTypeById(Guid discountTypeId)
        {
            lock (_sync)
                return DiscountTypes.FirstOrDefault(x => x.Id == discountTypeId)
                       ?? throw new EntityNotFoundException($"Discount type {discountTypeId} not found");
        }

        public void AddDiscount(IDiscountType discountType, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            var type = (DiscountType)GetDiscountTypeById(discountType.Id);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                target.DiscountItems = target.DiscountItems.Append(new DiscountItem(target) { DiscountType = type }).ToArray();
            }
        }

        public void DeleteDiscount(IDiscountItem discount, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                var item = target.DiscountItems.FirstOrDefault(x => x == discount)
                           ?? target.DiscountItems.FirstOrDefault(x => x.DiscountType.Id == discount.DiscountType.Id)
                           ?? throw new EntityNotFoundException($"Discount '{discount.DiscountType.Name}' is not on order #{target.Number}");
                target.DiscountItems = target.DiscountItems.Where(x => x != item).ToArray();
            }
        }

        public IReadOnlyList<IPaymentType> GetPaymentTypes()
        {
            lock (_sync)
                return PaymentTypes.ToArray();
        }

        public IPaymentType GetPaymentTypeById(Guid paymentTypeId)
        {
            lock (_sync)
                return PaymentTypes.FirstOrDefault(x => x.Id == paymentTypeId)
                       ?? throw new EntityNotFoundException($"Payment type {paymentTypeId} not found");
        }

        public string GetPaymentSystemKey(IPaymentType paymentType) =>
            ((PaymentType)GetPaymentTypeById(paymentType.Id)).PaymentSystemKey;

        // The payment types of a registered payment system.
        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(IPaymentProcessor paymentProcessor)
        {
            lock (_sync)
                return PaymentSystems.TryGetValue(paymentProcessor.PaymentSystemKey, out var registered) && registered == paymentProcessor
                    ? PaymentTypes.Where(x => x.PaymentSystemKey == paymentProcessor.PaymentSystemKey).ToArray()
                    : new IPaymentType[0];
        }

        public IPaymentItem AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order,
            ICredentials credentials)
        {
            Check(credentials);
            var type = (PaymentType)GetPaymentTypeById(paymentType.Id);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                var item = new PaymentItem { Id = Guid.NewGuid(), Type = type, Sum = sum };
                target.PaymentItems = target.PaymentItems.Append(item).ToArray();
                return item;
            }
        }

        public void ChangePaymentItemSum(decimal sum, decimal minSum, decimal maxSum, IPaymentItem paymentItem, IOrder order,
            ICredentials credentials)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                var item = FindPayment(target, paymentItem);
                item.MinSum = minSum;
                item.MaxSum = maxSum;
                item.Sum = Math.Min(Math.Max(sum, minSum), maxSum);
            }
        }

        // The cashier's edit of a payment's sum, kept within the range the payment system allowed.
        public void EditPaymentSum(Order order, PaymentItem item, decimal sum)
        {
            lock (_sync)
            {
                EnsureOpen(order);
                sum = Math.Max(sum, item.MinSum);
                item.Sum = item.MaxSum is decimal max ? Math.Min(sum, max) : sum;
            }
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                var item = FindPayment(target, paymentItem);
                target.PaymentItems = target.PaymentItems.Where(x => x != item).ToArray();
            }
        }

        private static PaymentItem FindPayment(Order order, IPaymentItem paymentItem) =>
            order.PaymentItems.FirstOrDefault(x => x.Id == paymentItem.Id)
            ?? throw new EntityNotFoundException($"Payment {paymentItem.Id} is not on order #{order.Number}");

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentsSilently)
        {
            lock (_sync)
            {
                if (PaymentSystems.ContainsKey(paymentProcessor.PaymentSystemKey))
                    throw new InvalidOperationException($"Payment system '{paymentProcessor.PaymentSystemKey}' is already registered");
                PaymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            }

            Output($"payment system '{paymentProcessor.PaymentSystemKey}' registered");

            return new Disposable(() =>
            {
                lock (_sync)
                    PaymentSystems.Remove(paymentProcessor.PaymentSystemKey);
            });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor chequeTaskProcessor)
        {
            lock (_sync)
                ChequeTaskProcessors.Add(chequeTaskProcessor);
            Output("cheque-task processor registered");
            return new Disposable(() =>
            {
                lock (_sync)
                    ChequeTaskProcessors.Remove(chequeTaskProcessor);
            });
        }

        public IClient GetClientById(Guid clientId) => FindClient(clientId);

        private Client FindClient(Guid clientId)
        {
            lock (_sync)
                return Clients.FirstOrDefault(x => x.Id == clientId)
                       ?? throw new EntityNotFoundException($"Client {clientId} not found");
        }

        public IReadOnlyList<IClient> SearchClients(ICredentials credentials, string value, SearchType searchType,
            ClientFields fields)
        {
            Check(credentials);
            if (string.IsNullOrEmpty(value))
                return new IClient[0];

            bool Matches(string field) => field != null &&
                                          (searchType == SearchType.Full ? field == value : field.StartsWith(value));

            lock (_sync)
                return Clients.Where(client => fields == ClientFields.CardTrack || fields == ClientFields.ByCardNumber
                        ? Matches(client.CardNumber)
                        : client.Phones.Any(phone => Matches(phone.Value)))
                    .ToArray();
        }

        public IEditSession CreateEditSession() => new EditSession();

        public void SubmitChanges(ICredentials credentials, IEditSession editSession)
        {
            Check(credentials);
            lock (_sync)
                ((EditSession)editSession).Apply(this);
        }

        private void ChangeClient(IClient client, ICredentials credentials, Action<Client> change)
        {
            Check(credentials);
            var target = FindClient(client.Id);
            lock (_sync)
                change(target);
        }

        public void ChangeClientName(string name, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.Name = name);

        public void ChangeClientSurname(string surname, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.Surname = surname);

        public void ChangeClientBirthDate(DateTime? birthDate, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.BirthDate = birthDate);

        public void ChangeClientEmails(List<EmailDto> emails, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.Emails = ToEmails(emails));

        public void ChangeClientGender(Gender gender, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.Gender = gender);

        public void ChangeClientCardNumber(string cardNumber, IClient client, ICredentials credentials) =>
            ChangeClient(client, credentials, x => x.CardNumber = cardNumber);

        internal static Email[] ToEmails(IEnumerable<EmailDto> emails) =>
            (emails ?? new EmailDto[0])
            .Select(x => new Email { Value = x.EmailValue, Comment = x.Comment, IsMain = x.IsMain })
            .ToArray();

        public IOrder AddClientToOrder(ICredentials credentials, IOrder order, IClient client)
        {
            Check(credentials);
            var target = Resolve(order);
            var guest = FindClient(client.Id);
            lock (_sync)
            {
                EnsureOpen(target);
                if (!target.Customers.Contains(guest.Id))
                    target.Customers = target.Customers.Append(guest.Id).ToArray();
                if (target is DeliveryOrder delivery)
                    delivery.Client = guest;
                return target;
            }
        }

        public void RemoveOrderClient(ICredentials credentials, IOrder order, IClient client)
        {
            Check(credentials);
            var target = Resolve(order);
            lock (_sync)
            {
                EnsureOpen(target);
                target.Customers = target.Customers.Where(x => x != client.Id).ToArray();
                if (target is DeliveryOrder delivery && delivery.Client?.Id == client.Id)
                    delivery.Client = null;
            }
        }

        public IDiscountCard SearchDiscountCardByNumber(string cardNumber)
        {
            lock (_sync)
                return DiscountCards.FirstOrDefault(x => x.Number == cardNumber);
        }

        public IDiscountCard CreateDiscountCard(string cardNumber, string ownerName, string track, IDiscountType discountType)
        {
            if (string.IsNullOrEmpty(cardNumber))
                throw new ArgumentException("A discount card needs a number");
            var type = (DiscountType)GetDiscountTypeById(discountType.Id);
            lock (_sync)
            {
                if (DiscountCards.Any(x => x.Number == cardNumber))
                    throw new InvalidOperationException($"Discount card {cardNumber} already exists");
                var card = new DiscountCard
                    { Id = Guid.NewGuid(), Number = cardNumber, OwnerName = ownerName, Track = track, DiscountType = type };
                DiscountCards.Add(card);
                return card;
            }
        }

        public void UpdateDiscountCard(Guid discountCardId, string ownerName, string track, IDiscountType discountType)
        {
            var type = (DiscountType)GetDiscountTypeById(discountType.Id);
            lock (_sync)
            {
                var card = DiscountCards.FirstOrDefault(x => x.Id == discountCardId)
                           ?? throw new EntityNotFoundException($"Discount card {discountCardId} not found");
                card.OwnerName = ownerName;
                card.Track = track;
                card.DiscountType = type;
            }
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            lock (_sync)
                return Users.FirstOrDefault(x => x.Pin == pin) ?? throw new AuthenticationException("Unknown pin");
        }

        public IReadOnlyList<IProduct> GetActiveProducts()
        {
            lock (_sync)
                return Products.ToArray();
        }

        public IReadOnlyList<IRestaurantSection> GetRestaurantSections()
        {
            lock (_sync)
                return Sections.ToArray();
        }

        public IRestaurant GetHostRestaurant() => Restaurant;
        public ITerminalsGroup GetHostTerminalsGroup() => TerminalsGroup;
        public ITerminal GetHostTerminal() => Terminal;

        public void AddErrorMessage(string message, string source) => Show("error", message, source);
        public void AddWarningMessage(string message, string source) => Show("warning", message, source);
        public void AddNotificationMessage(string message, string source) => Show("notification", message, source);

        private void Show(string kind, string message, string source)
        {
            var line = $"[{kind}] {source}: {message}";
            lock (_sync)
                Messages.Add(line);
            Output(line);
        }

        public IDisposable AddButtonToPluginsMenu(string caption,
            Action<(IViewManager viewManager, IReceiptPrinter printer)> onClick)
        {
            var button = (caption, onClick);
            lock (_sync)
                Buttons.Add(button);
            Output($"button {Buttons.IndexOf(button)} '{caption}' added");
            return new Disposable(() =>
            {
                lock (_sync)
                    Buttons.Remove(button);
            });
        }
    }

    public class TillNotifications : INotificationService
    {
        public INotification<EntityChangedEventArgs<IOrder>> OrderChanged { get; } = new Notification<EntityChangedEventArgs<IOrder>>();
        public INotification<EntityChangedEventArgs<IDeliveryOrder>> DeliveryOrderChanged { get; } = new Notification<EntityChangedEventArgs<IDeliveryOrder>>();
        public INotification<(IOrder order, IUser user, IOperationService operationService, IViewManager viewManager)> BeforeOrderBill { get; } =
            new Notification<(IOrder, IUser, IOperationService, IViewManager)>();
        public INotification<(IOrder order, IUser user)> OrderBillCancelled { get; } = new Notification<(IOrder, IUser)>();
        public INotification<Guid, BillCheque> BillChequePrinting { get; } = new Notification<Guid, BillCheque>();
        public INotification<(IOrder order, IOperationService operationService, IViewManager viewManager)> BeforeDoCheque { get; } =
            new Notification<(IOrder, IOperationService, IViewManager)>();
        public INotification<Guid, CashCheque> CashChequePrinting { get; } = new Notification<Guid, CashCheque>();
        public INotification<(IOrder order, IPointOfSale pointOfSale, IOperationService operationService, IViewManager viewManager)> NavigatingToPaymentScreen { get; } =
            new Notification<(IOrder, IPointOfSale, IOperationService, IViewManager)>();
        public INotification<(IOrder order, IUser user)> OrderStorned { get; } = new Notification<(IOrder, IUser)>();
        public INotification<(IOrder order, Guid[] newOrderIds)> OrderSplittedByCashRegisters { get; } = new Notification<(IOrder, Guid[])>();
        public INotification<IUser> CafeSessionOpening { get; } = new Notification<IUser>();
        public INotification<(IReceiptPrinter printer, IViewManager viewManager)> CafeSessionClosing { get; } = new Notification<(IReceiptPrinter, IViewManager)>();
        public INotification<IScreen> ScreenChanged { get; } = new Notification<IScreen>();
    }

    // Handlers run synchronously on the raising thread; a handler's exception reaches the raiser.
    public class Notification<T> : INotification<T>
    {
        private readonly List<Action<T>> _handlers = new List<Action<T>>();

        public IDisposable Subscribe(Action<T> handler)
        {
            lock (_handlers)
                _handlers.Add(handler);
            return new Disposable(() =>
            {
                lock (_handlers)
                    _handlers.Remove(handler);
            });
        }

        public void Raise(T value)
        {
            Action<T>[] handlers;
            lock (_handlers)
                handlers = _handlers.ToArray();
            foreach (var handler in handlers)
                handler(value);
        }
    }

    public class Notification<TIn, TOut> : INotification<TIn, TOut>
    {
        private readonly List<Func<TIn, TOut>> _handlers = new List<Func<TIn, TOut>>();

        public IDisposable Subscribe(Func<TIn, TOut> handler)
        {
            lock (_handlers)
                _handlers.Add(handler);
            return new Disposable(() =>
            {
                lock (_handlers)
                    _handlers.Remove(handler);
            });
        }

        public List<TOut> Raise(TIn value)
        {
            Func<TIn, TOut>[] handlers;
            lock (_handlers)
                handlers = _handlers.ToArray();
            return handlers.Select(handler => handler(value)).ToList();
        }
    }

    public static class NotificationExtensions
    {
        public static void Raise<T>(this INotification<T> notification, T value) =>
            ((Notification<T>)notification).Raise(value);

        public static List<TOut> Raise<TIn, TOut>(this INotification<TIn, TOut> notification, TIn value) =>
            ((Notification<TIn, TOut>)notification).Raise(value);
    }

    // Collects client changes and applies them when the session is submitted.
    internal class EditSession : IEditSession
    {
        private readonly List<Action<Till>> _changes = new List<Action<Till>>();

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated)
        {
            var client = new Client
            {
                Id = id,
                Name = name,
                CardNumber = cardNumber,
                Created = dateCreated,
                Phones = (phones ?? new List<PhoneDto>()).Select(x => new Phone { Value = x.PhoneValue, IsMain = x.IsMain }).ToArray()
            };
            _changes.Add(till =>
            {
                if (till.Clients.Any(x => x.Id == id))
                    throw new InvalidOperationException($"Client {id} already exists");
                till.Clients.Add(client);
            });
            return client;
        }

        public void ChangeClientBirthDate(DateTime? birthDate, IClient client) =>
            _changes.Add(till => Find(till, client).BirthDate = birthDate);

        public void ChangeClientEmails(List<EmailDto> emails, IClient client) =>
            _changes.Add(till => Find(till, client).Emails = Till.ToEmails(emails));

        public void ChangeClientGender(Gender gender, IClient client) =>
            _changes.Add(till => Find(till, client).Gender = gender);

        private static Client Find(Till till, IClient client) =>
            till.Clients.FirstOrDefault(x => x.Id == client.Id) ?? throw new EntityNotFoundException($"Client {client.Id} not found");

        internal void Apply(Till till) => _changes.ForEach(change => change(till));
    }

    internal class Disposable : IDisposable
    {
        private Action _dispose;

        public Disposable(Action dispose) => _dispose = dispose;

        public void Dispose() => Interlocked.Exchange(ref _dispose, null)?.Invoke();
    }

    // The plugin's log: every line appended to the log file.
    internal class FileLog : ILog
    {
        private readonly string _path;

        public FileLog(string path) => _path = path;

        public void Info(string message) => Write("INFO ", message);
        public void Warn(string message) => Write("WARN ", message);
        public void Error(string message) => Write("ERROR", message);

        private void Write(string level, string message)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}";
            var bytes = System.Text.Encoding.UTF8.GetBytes(line);
            lock (this)
                using (var file = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    file.Write(bytes, 0, bytes.Length);
        }
    }
}
