// Stand-in for the iikoFront till program: seeds the till from its data file, creates the plugin as iikoFront
// does, then runs the till's commands one per input line and prints what each did.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Resto.Framework.Common.Print.Tags.Xml;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Host;

namespace FrontHost
{
    /// <summary>
    /// Drives the plugin from a text stream where iikoFront takes input through its screens, and a
    /// dialog is answered by the next input line. Commands act on the seeded Till as its first user
    /// and call the plugin's handlers. The first concrete IFrontPlugin class found by reflection is
    /// created once. A shutdown requested before the plugin is stored is remembered, and the plugin
    /// is disposed as soon as it is created; otherwise disposal runs on a task that the next
    /// command waits for. A handler's exception is printed rather than thrown, and a failing
    /// BeforeDoCheque or BeforeDoCheckAction handler cancels closing or refund.
    /// </summary>
    public class Host
    {
        private readonly Assembly _plugin;
        private readonly object _gate = new object();
        private IFrontPlugin _instance;
        private bool _shutdownPending;
        private Task _disposing = Task.CompletedTask;
        private TextReader _input;
        private TextWriter _output = TextWriter.Null;
        private ViewManager _view;

        public Host(string dataFile, string workFolder, string pluginPath)
            : this(dataFile, workFolder, LoadPlugin(pluginPath))
        {
        }

        public Host(string dataFile, string workFolder, Assembly plugin)
        {
            _plugin = plugin;
            Till = new Till(workFolder);
            Seed(dataFile);

            var config = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile)) ?? ".", "FensaRixConfig.json");
            var target = Path.Combine(Till.ConfigsFolder, "FensaRixConfig.json");
            if (!File.Exists(target) && File.Exists(config))
                File.Copy(config, target);
        }

        public Till Till { get; }

        private User Cashier => Till.Users.First();

        // The plugin's own packages may have versions the host does not redirect: load them from its folder.
        private static Assembly LoadPlugin(string pluginPath)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(pluginPath)) ?? ".";
            AppDomain.CurrentDomain.AssemblyResolve += (_, args) =>
            {
                var file = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
                return File.Exists(file) ? Assembly.LoadFrom(file) : null;
            };
            return Assembly.LoadFrom(pluginPath);
        }

        private void Seed(string dataFile)
        {
            var data = JsonConvert.DeserializeObject<FrontData>(File.ReadAllText(dataFile), new StringEnumConverter());
            Till.Restaurant = data.Restaurant;
            Till.TerminalsGroup = data.TerminalsGroup;
            Till.Terminal = data.Terminal;
            Till.Sections.AddRange(data.Kitchens);
            Till.Products.AddRange(data.Products.Select(x => new Product
            {
                Id = x.Id, Name = x.Name, Number = x.Number, Type = x.Type, Price = x.Price,
                Kitchen = data.Kitchens.Single(k => k.Name == x.Kitchen),
                Category = data.Categories.SingleOrDefault(c => c.Name == x.Category)
            }));
            foreach (var product in data.Products.Where(x => x.Modifiers != null))
                Till.Products.Single(x => x.Id == product.Id).Modifiers
                    .AddRange(product.Modifiers.Select(number => Till.Products.Single(x => x.Number == number)));
            Till.PaymentTypes.AddRange(data.PaymentTypes);
            Till.DiscountTypes.AddRange(data.DiscountTypes);
            Till.Users.AddRange(data.Users);
            Till.Clients.AddRange(data.Clients);
            Till.DiscountCards.AddRange(data.DiscountCards.Select(x => new DiscountCard
            {
                Id = x.Id, Number = x.Number, OwnerName = x.OwnerName,
                DiscountType = data.DiscountTypes.Single(d => d.Name == x.DiscountType)
            }));
        }

        public int Run(TextReader input, TextWriter output)
        {
            _input = input;
            _output = TextWriter.Synchronized(output);
            _view = new ViewManager(this);
            Till.Output = Print;
            Till.OnShutdown = Shutdown;

            Print($"FrontHost: {Till.Restaurant.Name}, group '{Till.TerminalsGroup.Name}', terminal '{Till.Terminal.Name}'" +
                  (Till.Terminal.IsMainTerminal ? " (main)" : ""));
            StartPlugin();

            string line;
            while ((line = _input.ReadLine()) != null)
            {
                _disposing.Wait();
                if (string.IsNullOrWhiteSpace(line))
                    continue;
                Print("> " + line.Trim());
                var args = Split(line);
                if (args[0] == "quit")
                    break;
                try
                {
                    Execute(args);
                }
                catch (Exception e)
                {
                    Print($"error: {Describe(e)}");
                }
            }

            _disposing.Wait();
            IFrontPlugin plugin;
            lock (_gate)
            {
                plugin = _instance;
                _instance = null;
            }

            if (plugin != null)
                DisposePlugin(plugin);
            Print("FrontHost: bye");
            return 0;
        }

        private void StartPlugin()
        {
            Type[] types;
            try
            {
                types = _plugin.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // Types that need what this machine lacks (WPF) do not load; the plugin class does.
                types = e.Types.Where(x => x != null).ToArray();
            }

            var type = types.FirstOrDefault(x => typeof(IFrontPlugin).IsAssignableFrom(x) && !x.IsAbstract && x.IsClass);
            if (type == null)
            {
                Print($"error: no {nameof(IFrontPlugin)} class in {_plugin.GetName().Name}");
                return;
            }

            IFrontPlugin plugin;
            try
            {
                plugin = (IFrontPlugin)Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                Print($"error: plugin {type.FullName} failed to start: {(e as TargetInvocationException)?.InnerException ?? e}");
                return;
            }

            Print($"plugin {type.FullName} created");
            lock (_gate)
            {
                if (!_shutdownPending)
                {
                    _instance = plugin;
                    return;
                }
            }

            DisposePlugin(plugin);
        }

        // PluginContext.Shutdown: the plugin is disposed off the caller's thread, or once it is created.
        private void Shutdown(string reason)
        {
            Print($"[shutdown] {reason}");
            lock (_gate)
            {
                if (_instance == null)
                {
                    _shutdownPending = true;
                    return;
                }

                var plugin = _instance;
                _instance = null;
                _disposing = Task.Run(() => DisposePlugin(plugin));
            }
        }

        private void DisposePlugin(IFrontPlugin plugin)
        {
            try
            {
                plugin.Dispose();
                Print("plugin disposed");
            }
            catch (Exception e)
            {
                Print($"error: plugin dispose failed: {Describe(e)}");
            }
        }

        public void Print(string line) => _output.WriteLine(line);

        // The next input line answers a dialog; none left: cancelled.
        public string ReadAnswer()
        {
            var answer = _input.ReadLine()?.Trim();
            Print("< " + (answer ?? "(end of input)"));
            return answer;
        }

        private static string Describe(Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                e = e.InnerException;
            return $"{e.GetType().Name}: {e.Message}";
        }

        // A notification raised as iikoFront does; a handler's exception is shown and reported as false.
        private bool Raise(string name, Action raise)
        {
            try
            {
                raise();
                return true;
            }
            catch (Exception e)
            {
                Print($"[plugin exception] {name}: {Describe(e)}");
                return false;
            }
        }

        private static List<string> Split(string line)
        {
            var args = new List<string>();
            var current = "";
            var quoted = false;
            foreach (var c in line.Trim() + " ")
            {
                if (c == '"')
                    quoted = !quoted;
                else if (c == ' ' && !quoted)
                {
                    if (current.Length > 0)
                        args.Add(current);
                    current = "";
                }
                else
                    current += c;
            }

            return args;
        }

        private static string Money(decimal value) => value.ToString("0.00", CultureInfo.InvariantCulture);

        private static decimal Number(string value) => decimal.Parse(value, CultureInfo.InvariantCulture);

        private Order FindOrder(string number) => Till.FindOrder(int.Parse(number));

        private void Execute(List<string> args)
        {
            string Arg(int index) => index < args.Count ? args[index] : throw new ArgumentException($"'{args[0]}' needs more arguments");

            switch (args[0])
            {
                case "order" when Arg(1) == "new":
                    var serviceType = args.Count < 3 ? OrderServiceTypes.Common
                        : args[2] == "courier" ? OrderServiceTypes.DeliveryByCourier
                        : args[2] == "pickup" ? OrderServiceTypes.DeliveryByClient
                        : args[2] == "common" ? OrderServiceTypes.Common
                        : throw new ArgumentException($"unknown order type '{args[2]}'");
                    var created = Till.CreateOrder(serviceType);
                    Print($"order #{created.Number} created ({serviceType}), id {created.Id}");
                    break;
                case "order" when Arg(1) == "add":
                    AddProduct(FindOrder(Arg(2)), Arg(3), args.Count > 4 ? Number(args[4]) : 1);
                    break;
                case "order" when Arg(1) == "guest":
                    AddGuest(FindOrder(Arg(2)), Arg(3));
                    break;
                case "order" when Arg(1) == "discount":
                    var order = FindOrder(Arg(2));
                    var discountType = Till.DiscountTypes.FirstOrDefault(x => string.Equals(x.Name, Arg(3), StringComparison.OrdinalIgnoreCase))
                                       ?? throw new ArgumentException($"no discount type '{args[3]}'");
                    Till.AddDiscount(discountType, order, Cashier);
                    Print($"order #{order.Number}: discount {discountType.Name} {discountType.Percent}%, result sum {Money(order.ResultSum)}");
                    break;
                case "order" when Arg(1) == "show":
                    order = FindOrder(Arg(2));
                    Raise("ScreenChanged", () => Till.Notifications.ScreenChanged.Raise(new OrderEditScreen(order)));
                    ShowOrder(order);
                    break;
                case "payscreen":
                    order = OpenOrder(Arg(1));
                    Raise("NavigatingToPaymentScreen", () => Till.Notifications.NavigatingToPaymentScreen.Raise((order, null, Till, _view)));
                    ShowOrder(order);
                    break;
                case "pay":
                    Pay(OpenOrder(Arg(1)), Arg(2), args.Count > 3 ? Number(args[3]) : (decimal?)null);
                    break;
                case "bill":
                    Bill(OpenOrder(Arg(1)));
                    break;
                case "bill-cancel":
                    order = FindOrder(Arg(1));
                    if (order.Status != OrderStatus.Bill)
                        throw new InvalidOperationException($"order #{order.Number} has no bill");
                    Till.SetStatus(order, OrderStatus.New);
                    Print($"order #{order.Number}: bill cancelled");
                    Raise("OrderBillCancelled", () => Till.Notifications.OrderBillCancelled.Raise((order, Cashier)));
                    break;
                case "close":
                    Close(OpenOrder(Arg(1)));
                    break;
                case "refund":
                    Refund(ClosedOrder(Arg(1)));
                    break;
                case "storno":
                    order = ClosedOrder(Arg(1));
                    Print($"order #{order.Number} storned");
                    Raise("OrderStorned", () => Till.Notifications.OrderStorned.Raise((order, Cashier)));
                    break;
                case "split":
                    order = FindOrder(Arg(1));
                    var parts = Till.Split(order);
                    if (parts.Length == 0)
                    {
                        Print($"order #{order.Number}: one cash register, nothing to split");
                        break;
                    }

                    Print($"order #{order.Number} split into {string.Join(", ", parts.Select(x => "#" + x.Number))}");
                    Raise("OrderSplittedByCashRegisters",
                        () => Till.Notifications.OrderSplittedByCashRegisters.Raise((order, parts.Select(x => x.Id).ToArray())));
                    break;
                case "delivery":
                    var delivery = FindOrder(Arg(1)) as DeliveryOrder ?? throw new ArgumentException($"order #{args[1]} is not a delivery");
                    Print($"delivery order #{delivery.Number} changed");
                    Raise("DeliveryOrderChanged",
                        () => Till.Notifications.DeliveryOrderChanged.Raise(new EntityChangedEventArgs<IDeliveryOrder>(delivery)));
                    ShowOrder(delivery);
                    break;
                case "session" when Arg(1) == "open":
                    Print("cafe session opening");
                    Raise("CafeSessionOpening", () => Till.Notifications.CafeSessionOpening.Raise(Cashier));
                    break;
                case "session" when Arg(1) == "close":
                    Print("cafe session closing");
                    Raise("CafeSessionClosing", () => Till.Notifications.CafeSessionClosing.Raise((null, _view)));
                    break;
                case "button":
                    var index = int.Parse(Arg(1));
                    List<(string Caption, Action<(Resto.Front.Api.UI.IViewManager, IReceiptPrinter)> OnClick)> buttons;
                    lock (Till.Sync)
                        buttons = Till.Buttons.ToList();
                    if (index < 0 || index >= buttons.Count)
                        throw new ArgumentException($"no button {index}; the plugins menu has {buttons.Count}");
                    Print($"button '{buttons[index].Caption}'");
                    Raise("plugins menu button", () => buttons[index].OnClick((_view, null)));
                    break;
                case "clients":
                    ShowClients();
                    break;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds((double)Number(Arg(1))));
                    break;
                default:
                    throw new ArgumentException($"unknown command '{string.Join(" ", args)}'");
            }
        }

        private List<Resto.Front.Api.Devices.IChequeTaskProcessor> ChequeTaskProcessors()
        {
            lock (Till.Sync)
                return Till.ChequeTaskProcessors.ToList();
        }

        private Order OpenOrder(string number)
        {
            var order = FindOrder(number);
            return order.Status == OrderStatus.New || order.Status == OrderStatus.Bill
                ? order
                : throw new InvalidOperationException($"order #{order.Number} is {order.Status}");
        }

        private Order ClosedOrder(string number)
        {
            var order = FindOrder(number);
            return order.Status == OrderStatus.Closed ? order : throw new InvalidOperationException($"order #{order.Number} is not closed");
        }

        private void AddProduct(Order order, string number, decimal amount)
        {
            var product = Till.Products.FirstOrDefault(x => x.Number == number) ?? throw new ArgumentException($"no product number {number}");
            Till.AddProduct(order, product, amount);
            Print($"order #{order.Number}: + {product.Name} x{amount} = {Money(product.Price * amount)}" +
                  (product.Type == ProductType.Modifier ? " (modifier)" : "") + $", full sum {Money(order.FullSum)}");
        }

        private void AddGuest(Order order, string cardNumber)
        {
            var client = Till.SearchClients(Cashier, cardNumber, SearchType.Full, ClientFields.ByCardNumber).FirstOrDefault()
                         ?? throw new ArgumentException($"no guest with card {cardNumber}");
            Till.AddClientToOrder(Cashier, order, client);
            Print($"order #{order.Number}: guest {client.Name} {client.Surname} (card {client.CardNumber})");
        }

        // A payment type of a registered payment system goes through its processor, as iikoFront does.
        private void Pay(Order order, string typeName, decimal? sum)
        {
            var type = Till.PaymentTypes.FirstOrDefault(x => string.Equals(x.Name, typeName, StringComparison.OrdinalIgnoreCase))
                       ?? throw new ArgumentException($"no payment type '{typeName}'");
            if (type.PaymentSystemKey == null)
            {
                var rest = Math.Max(0, order.ResultSum - order.PaymentItems.Sum(x => x.Sum));
                var added = Till.AddPaymentItem(sum ?? rest, null, type, order, Cashier);
                Print($"order #{order.Number}: payment {type.Name} {Money(added.Sum)}");
                return;
            }

            IPaymentProcessor processor;
            lock (Till.Sync)
                Till.PaymentSystems.TryGetValue(type.PaymentSystemKey, out processor);
            if (processor == null)
                throw new InvalidOperationException($"payment system '{type.PaymentSystemKey}' is not registered");

            try
            {
                processor.CollectData(order.Id, type.Id, Cashier, null, _view, null);
            }
            catch (Exception e)
            {
                Print($"payment refused: {Describe(e)}");
                return;
            }

            var item = (PaymentItem)Till.AddPaymentItem(0, null, type, order, Cashier);
            if (!Raise("OnPaymentAdded", () => processor.OnPaymentAdded(order, item, Cashier, Till, null, _view, null)))
                return;

            if (!order.PaymentItems.Contains(item))
            {
                Print($"order #{order.Number}: payment {type.Name} removed");
                return;
            }

            if (sum.HasValue)
                Till.EditPaymentSum(order, item, sum.Value);
            Print($"order #{order.Number}: payment {type.Name} {Money(item.Sum)} (from {Money(item.MinSum)} to " +
                  (item.MaxSum.HasValue ? Money(item.MaxSum.Value) : "any") + ")");
        }

        private void Bill(Order order)
        {
            Raise("BeforeOrderBill", () => Till.Notifications.BeforeOrderBill.Raise((order, Cashier, Till, _view)));
            Till.SetStatus(order, OrderStatus.Bill);

            var blocks = new List<Resto.Front.Api.Data.Cheques.BillCheque>();
            Raise("BillChequePrinting", () => blocks = Till.Notifications.BillChequePrinting.Raise(order.Id));
            Print($"---- bill #{order.Number} ----");
            foreach (var block in blocks.Where(x => x?.AfterHeader != null))
                PrintTable(block.AfterHeader);
            PrintItems(order);
            foreach (var block in blocks.Where(x => x?.BeforeFooter != null))
                PrintTable(block.BeforeFooter);
            Print("----");
        }

        private void Close(Order order)
        {
            if (!Raise("BeforeDoCheque", () => Till.Notifications.BeforeDoCheque.Raise((order, Till, _view))))
            {
                Print($"order #{order.Number}: closing cancelled");
                return;
            }

            var rest = order.ResultSum - order.PaymentItems.Sum(x => x.Sum);
            if (rest > 0)
            {
                var cash = Till.PaymentTypes.First(x => x.Kind == PaymentTypeKind.Cash);
                Till.AddPaymentItem(rest, null, cash, order, Cashier);
                Print($"order #{order.Number}: payment {cash.Name} {Money(rest)}");
            }

            var blocks = new List<Resto.Front.Api.Data.Cheques.CashCheque>();
            Raise("CashChequePrinting", () => blocks = Till.Notifications.CashChequePrinting.Raise(order.Id));
            foreach (var processor in ChequeTaskProcessors())
            {
                if (!Raise("BeforeDoCheckAction",
                        () => processor.BeforeDoCheckAction(new ChequeTask(order.Id, false), null, new CashRegisterChequeExtensions(), _view)))
                {
                    Print($"order #{order.Number}: closing cancelled");
                    return;
                }
            }

            Till.SetStatus(order, OrderStatus.Closed);
            Print($"---- cheque #{order.Number} ----");
            PrintItems(order);
            foreach (var payment in order.PaymentItems)
                Print($"{payment.Type.Name,-28}{Money(payment.Sum),12}");
            foreach (var block in blocks.Where(x => x?.AfterCheque != null))
                PrintTable(block.AfterCheque);
            Print("----");
            Print($"order #{order.Number} closed");
            Raise("OrderChanged", () => Till.Notifications.OrderChanged.Raise(new EntityChangedEventArgs<IOrder>(order)));
        }

        private void Refund(Order order)
        {
            Raise("ScreenChanged", () => Till.Notifications.ScreenChanged.Raise(new ClosedOrderScreen()));
            foreach (var processor in ChequeTaskProcessors())
            {
                if (!Raise("BeforeDoCheckAction",
                        () => processor.BeforeDoCheckAction(new ChequeTask(order.Id, true), null, new CashRegisterChequeExtensions(), _view)))
                {
                    Print($"order #{order.Number}: refund cancelled");
                    return;
                }
            }

            Print($"order #{order.Number} refunded");
            Raise("OrderStorned", () => Till.Notifications.OrderStorned.Raise((order, Cashier)));
        }

        private void PrintItems(Order order)
        {
            foreach (var item in order.ProductItems.Where(x => !x.Deleted))
            {
                Print($"{item.Product.Name + " x" + item.Amount,-28}{Money(item.Cost),12}");
                foreach (var modifier in item.Modifiers.Where(x => !x.Deleted))
                    Print($"{"  + " + modifier.Product.Name + " x" + modifier.Amount,-28}{Money(modifier.Cost),12}");
            }

            foreach (var discount in order.DiscountItems)
                Print($"{discount.DiscountType.Name,-28}{Money(-discount.DiscountSum),12}");
            Print($"{"Total",-28}{Money(order.ResultSum),12}");
        }

        private void PrintTable(Table table)
        {
            foreach (var line in table.Render())
                Print(line);
        }

        private void ShowOrder(Order order)
        {
            Print($"order #{order.Number} ({order.OrderType.OrderServiceType}) {order.Status}, id {order.Id}");
            foreach (var item in order.ProductItems.Where(x => !x.Deleted))
            {
                Print($"  {item.Product.Number} {item.Product.Name} x{item.Amount} = {Money(item.Cost)} [{item.Product.Kitchen.Name}]");
                foreach (var modifier in item.Modifiers.Where(x => !x.Deleted))
                    Print($"    + {modifier.Product.Name} x{modifier.Amount} = {Money(modifier.Cost)}");
            }

            foreach (var discount in order.DiscountItems)
                Print($"  discount {discount.DiscountType.Name} {discount.DiscountType.Percent}% = -{Money(discount.DiscountSum)}");
            foreach (var payment in order.PaymentItems)
                Print($"  payment {payment.Type.Name} {Money(payment.Sum)}");
            foreach (var id in order.Customers)
            {
                var client = Till.GetClientById(id);
                Print($"  guest {client?.Name} {client?.Surname} (card {client?.CardNumber})");
            }

            foreach (var data in order.ExternalData)
                Print($"  external data {data.Key} = {data.Value}");
            Print($"  full sum {Money(order.FullSum)}, result sum {Money(order.ResultSum)}");
        }

        private void ShowClients()
        {
            List<Client> clients;
            List<DiscountCard> cards;
            lock (Till.Sync)
            {
                clients = Till.Clients.ToList();
                cards = Till.DiscountCards.ToList();
            }

            foreach (var client in clients)
                Print($"client {client.Name} {client.Surname}: card {client.CardNumber}, phones {string.Join(", ", client.Phones.Select(x => x.Value))}, " +
                      $"e-mails {string.Join(", ", client.Emails.Select(x => x.Value))}, birthday {client.BirthDate:yyyy-MM-dd}, {client.Gender}");
            foreach (var card in cards)
                Print($"discount card {card.Number}: {card.OwnerName}, {card.DiscountType.Name}");
        }

        private class FrontData
        {
            public Restaurant Restaurant { get; set; }
            public TerminalsGroup TerminalsGroup { get; set; }
            public Terminal Terminal { get; set; }
            public List<RestaurantSection> Kitchens { get; set; }
            public List<ProductCategory> Categories { get; set; }
            public List<ProductData> Products { get; set; }
            public List<PaymentType> PaymentTypes { get; set; }
            public List<DiscountType> DiscountTypes { get; set; }
            public List<User> Users { get; set; }
            public List<Client> Clients { get; set; }
            public List<DiscountCardData> DiscountCards { get; set; }
        }

        private class ProductData
        {
            public Guid Id { get; set; }
            public string Number { get; set; }
            public string Name { get; set; }
            public decimal Price { get; set; }
            public ProductType Type { get; set; }
            public string Kitchen { get; set; }
            public string Category { get; set; }
            public List<string> Modifiers { get; set; }
        }

        private class DiscountCardData
        {
            public Guid Id { get; set; }
            public string Number { get; set; }
            public string OwnerName { get; set; }
            public string DiscountType { get; set; }
        }
    }
}
