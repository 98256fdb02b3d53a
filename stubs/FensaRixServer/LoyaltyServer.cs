// Stand-in for the FensaRix loyalty server (the API behind ApiProvider): serves
// /api/iiko/v3/{route}/{token} on 127.0.0.1, keeps tokens, rules, guests and transactions in memory
// (loaded from the data file) and computes every answer from the request and that state.
// CloseOrder credits a sold certificate: a request whose DepositClientId is not its ClientId and which
// writes nothing off (a top-up order) adds OrderSumWithDiscount to that deposit; ReturnOrder takes it back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FensaRixServer;

public class LoyaltyServer : IDisposable
{
    private const string ApiPrefix = "/api/iiko/v3/";
    private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

    private readonly HttpListener _listener = new();
    private readonly JObject _state;

    public LoyaltyServer(int port, string dataPath)
    {
        Url = $"http://127.0.0.1:{port}";
        _state = Parse(File.ReadAllText(dataPath));
        _state["Transactions"] ??= new JObject();
        _state["Registrations"] ??= new JObject();
        _state["LogFiles"] ??= new JArray();

        var defaults = new JObject
        {
            ["BonusBalance"] = 0m, ["DepositBalance"] = 0m, ["DiscountPercent"] = 0m, ["LoyaltyLevel"] = "",
            ["DiscountId"] = Guid.Empty.ToString(), ["Sex"] = 0, ["Active"] = true, ["New"] = false, ["ProductGift"] = new JArray()
        };
        foreach (var guest in Guests)
            foreach (var property in defaults.Properties())
                guest[property.Name] ??= property.Value.DeepClone();
    }

    public string Url { get; }

    /// <summary>A copy of the whole state: guests with balances, transactions and everything received.</summary>
    public JObject State
    {
        get { lock (_state) return (JObject)_state.DeepClone(); }
    }

    private IEnumerable<JObject> Guests => _state["Guests"].Children<JObject>();

    private JObject Rules => (JObject)_state["Rules"];

    private JObject Transactions => (JObject)_state["Transactions"];

    public void Start()
    {
        _listener.Prefixes.Add(Url + "/");
        _listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        if (_listener.IsListening)
            _listener.Close();
    }

    private void Listen()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.GetContext();
            }
            catch (Exception)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(_ => Serve(context));
        }
    }

    private void Serve(HttpListenerContext context)
    {
        int status;
        string text;
        try
        {
            lock (_state)
            {
                JToken answer;
                (status, answer) = Route(context.Request);
                text = answer.ToString(Formatting.Indented);
            }
        }
        catch (JsonException e)
        {
            (status, text) = (400, Answer(false, "Bad request: " + e.Message).ToString());
        }
        catch (Exception e)
        {
            (status, text) = (500, Answer(false, "Internal Server Error: " + e.Message).ToString());
        }

        var bytes = Encoding.UTF8.GetBytes(text);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private (int, JToken) Route(HttpListenerRequest request)
    {
        var path = request.Url.AbsolutePath;
        if (path == "/state" && request.HttpMethod == "GET")
            return (200, _state);

        var parts = path.StartsWith(ApiPrefix) ? path.Substring(ApiPrefix.Length).Split('/') : new string[0];
        if (parts.Length != 2)
            return (404, Answer(false, "Route not found"));

        var (route, token) = (parts[0], parts[1]);
        if (_state["Tokens"].All(x => (string)x != token))
            return (401, Answer(false, "LoyaltyAPI token not found"));

        if (route == "GetNewClients" && request.HttpMethod == "GET")
            return GetNewClients(request.QueryString["limit"]);

        if (request.HttpMethod != "POST")
            return (405, Answer(false, $"{request.HttpMethod} is not allowed for {route}"));

        if (route == "Logs")
            return Logs(token, request.ContentType, Read(request, Latin1));

        var body = Parse(Read(request, Encoding.UTF8));
        return route switch
        {
            "RegistrationPlugin" => RegistrationPlugin(token, body),
            "GuestInfo" => GuestInfo(body),
            "GetDiscount" => GetDiscount(body),
            "CloseOrder" => CloseOrder(token, body),
            "ReturnOrder" => ReturnOrder(body),
            "UpdateDiscounts" => Received("Discounts", token, body, "Discounts"),
            "UpdateProductsAndCategories" => Received("Products", token, body, "Products"),
            _ => (404, Answer(false, "Route not found"))
        };
    }

    private (int, JToken) RegistrationPlugin(string token, JObject body)
    {
        if (!Guid.TryParse((string)body["OrganizationId"], out var organizationId) || organizationId == Guid.Empty)
            return (400, Answer(false, "OrganizationId is required"));

        _state["Registrations"][token] = new JObject
        {
            ["OrganizationId"] = organizationId.ToString(),
            ["OrganizationName"] = body["OrganizationName"],
            ["Registered"] = DateTime.Now
        };
        return (200, Answer(true, ""));
    }

    private (int, JToken) GuestInfo(JObject body)
    {
        var guest = FindGuest(body);
        var error = CheckGuest(guest);
        if (error != null)
            return (200, Answer(false, error));

        var info = Answer(true, "");
        foreach (var name in new[] { "ClientId", "LastName", "FirstName", "MiddleName", "Phone", "CardNumber", "Birthday",
                     "BonusBalance", "DepositBalance", "LoyaltyLevel", "DiscountId", "Email", "Sex" })
            info[name] = guest[name];
        info["Barcode"] = guest["CardNumber"];
        return (200, info);
    }

    private (int, JToken) GetDiscount(JObject body)
    {
        var guest = GuestById((int?)body["ClientId"] ?? 0);
        var error = CheckGuest(guest);
        if (error != null)
            return (200, Answer(false, error));

        var orderSum = (decimal?)body["OrderSum"] ?? 0;
        var percent = (decimal)guest["DiscountPercent"];
        var sumDiscount = Round(orderSum * percent / 100);
        var toPay = orderSum - sumDiscount;
        var bonusBalance = (decimal)guest["BonusBalance"];
        var depositBalance = (decimal)guest["DepositBalance"];
        var accrual = Round(toPay * (decimal)Rules["BonusAccrualPercent"] / 100);

        var level = (string)guest["LoyaltyLevel"];
        var message = string.IsNullOrEmpty(level)
            ? $"{guest["FirstName"]}: на балансе {depositBalance:0.##}."
            : $"{guest["FirstName"]}, уровень {level}: {bonusBalance:0.##} бонусов. За заказ будет начислено {accrual:0.##} бонусов.";

        var result = Answer(true, "");
        result["OrderNumber"] = body["OrderNumber"];
        result["FIO"] = string.Join(" ", new[] { guest["LastName"], guest["FirstName"], guest["MiddleName"] }
            .Select(x => (string)x).Where(x => !string.IsNullOrEmpty(x)));
        result["Phone"] = guest["Phone"];
        result["CardNumber"] = guest["CardNumber"];
        result["BonusBalance"] = bonusBalance;
        result["DepositBalance"] = depositBalance;
        result["MaxBonus"] = Math.Min(bonusBalance, Round(toPay * (decimal)Rules["MaxBonusPaymentPercent"] / 100));
        result["MaxDeposit"] = Math.Min(depositBalance, toPay);
        result["SumDiscount"] = sumDiscount;
        result["PrintMessage"] = message;
        result["LoyaltyLevel"] = guest["LoyaltyLevel"];
        result["OrderDiscount"] = new JArray((body["Order"] ?? new JArray()).Select(x => new JObject
        {
            ["ProductId"] = x["ProductId"],
            ["Amount"] = x["Amount"],
            ["Discount"] = Round((decimal)x["Price"] * (decimal)x["Amount"] * percent / 100)
        }));
        result["ProductGift"] = new JArray(guest["ProductGift"]
            .Where(x => orderSum >= ((decimal?)x["MinOrderSum"] ?? 0))
            .Select(x => new JObject { ["ProductId"] = x["ProductId"], ["ProductName"] = x["ProductName"], ["Amount"] = x["Amount"] }));
        return (200, result);
    }

    private (int, JToken) CloseOrder(string token, JObject body)
    {
        var orderId = Key(body["OrderId"]);
        if ((string)Transactions[orderId]?["Status"] == "Closed")
            return (200, Answer(true, ""));

        var clientId = (int?)body["ClientId"] ?? 0;
        var depositClientId = (int?)body["DepositClientId"] ?? 0;
        var guest = GuestById(clientId);
        var depositGuest = GuestById(depositClientId);
        var bonusWriteOff = (decimal?)body["BonusWriteOff"] ?? 0;
        var depositWriteOff = (decimal?)body["DepositWriteOff"] ?? 0;

        if (clientId != 0 && guest == null || depositClientId != 0 && depositGuest == null)
            return (200, Answer(false, "Карта не найдена"));
        if (bonusWriteOff < 0 || depositWriteOff < 0)
            return (200, Answer(false, "Сумма списания не может быть отрицательной"));
        if (bonusWriteOff > ((decimal?)guest?["BonusBalance"] ?? 0))
            return (200, Answer(false, $"Недостаточно бонусов: списание {bonusWriteOff}, баланс {(decimal?)guest?["BonusBalance"] ?? 0}"));
        if (depositWriteOff > ((decimal?)depositGuest?["DepositBalance"] ?? 0))
            return (200, Answer(false, $"Недостаточно средств на депозите: списание {depositWriteOff}, баланс {(decimal?)depositGuest?["DepositBalance"] ?? 0}"));

        var orderSumWithDiscount = (decimal?)body["OrderSumWithDiscount"] ?? 0;
        var paidByMoney = Math.Max(0, orderSumWithDiscount - bonusWriteOff - depositWriteOff);
        var accrued = guest == null ? 0 : Round(paidByMoney * (decimal)Rules["BonusAccrualPercent"] / 100);
        var credited = depositClientId != clientId && bonusWriteOff == 0 && depositWriteOff == 0 ? orderSumWithDiscount : 0;
        if (guest != null)
            guest["BonusBalance"] = (decimal)guest["BonusBalance"] - bonusWriteOff + accrued;
        if (depositGuest != null)
            depositGuest["DepositBalance"] = (decimal)depositGuest["DepositBalance"] - depositWriteOff + credited;

        Transactions[orderId] = new JObject
        {
            ["Token"] = token,
            ["OrderNumber"] = body["OrderNumber"],
            ["OrderDate"] = body["OrderDate"],
            ["ClientId"] = clientId,
            ["DepositClientId"] = depositClientId,
            ["OrderSum"] = body["OrderSum"],
            ["OrderSumWithDiscount"] = body["OrderSumWithDiscount"],
            ["BonusWriteOff"] = bonusWriteOff,
            ["DepositWriteOff"] = depositWriteOff,
            ["DepositCredited"] = credited,
            ["BonusAccrued"] = accrued,
            ["Status"] = "Closed"
        };
        return (200, Answer(true, ""));
    }

    private (int, JToken) ReturnOrder(JObject body)
    {
        var transaction = Transactions[Key(body["OrderId"])];
        if ((string)transaction?["Status"] != "Closed")
            return (404, Answer(false, "Transaction not found"));

        var guest = GuestById((int)transaction["ClientId"]);
        var depositGuest = GuestById((int)transaction["DepositClientId"]);
        if (guest != null)
            guest["BonusBalance"] = (decimal)guest["BonusBalance"] + (decimal)transaction["BonusWriteOff"] - (decimal)transaction["BonusAccrued"];
        if (depositGuest != null)
            depositGuest["DepositBalance"] = (decimal)depositGuest["DepositBalance"] + (decimal)transaction["DepositWriteOff"] - (decimal)transaction["DepositCredited"];

        transaction["Status"] = "Returned";
        transaction["ReturnedSum"] = body["OrderSumWithDiscount"];
        return (200, Answer(true, ""));
    }

    private (int, JToken) GetNewClients(string limitText)
    {
        if (!int.TryParse(limitText, out var limit) || limit < 1)
            return (400, Answer(false, "limit must be a positive number"));

        var guests = Guests.Where(x => (bool)x["New"]).Take(limit).ToList();
        guests.ForEach(x => x["New"] = false);
        var clients = guests.Select(x => new JObject
        {
            ["ClientId"] = x["ClientId"], ["LastName"] = x["LastName"], ["FirstName"] = x["FirstName"],
            ["Patronymic"] = x["MiddleName"], ["Phone"] = x["Phone"], ["CardNumber"] = x["CardNumber"],
            ["DiscountId"] = x["DiscountId"], ["Birthday"] = x["Birthday"], ["Email"] = x["Email"], ["Sex"] = x["Sex"]
        });
        return (200, new JObject { ["Clients"] = guests.Count == 0 ? JValue.CreateNull() : new JArray(clients) });
    }

    private (int, JToken) Received(string name, string token, JObject body, string listName)
    {
        if (body[listName] is not JArray)
            return (400, Answer(false, listName + " list is required"));

        body["Token"] = token;
        body["Received"] = DateTime.Now;
        _state[name] = body;
        return (200, Answer(true, ""));
    }

    private (int, JToken) Logs(string token, string contentType, string body)
    {
        var boundary = Regex.Match(contentType ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
        foreach (var part in boundary == "" ? new string[0] : body.Split(new[] { "--" + boundary }, StringSplitOptions.None))
        {
            var headersEnd = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var headers = headersEnd < 0 ? "" : part.Substring(0, headersEnd);
            if (!Regex.IsMatch(headers, ";\\s*name=\"?LogFile\"?\\s*(;|$)", RegexOptions.Multiline))
                continue;

            var size = part.Length - headersEnd - 4 - (part.EndsWith("\r\n") ? 2 : 0);
            var fileName = Regex.Match(headers, "filename=\"?([^\";\r\n]+)\"?").Groups[1].Value;
            ((JArray)_state["LogFiles"]).Add(new JObject
            {
                ["Token"] = token, ["FileName"] = fileName, ["Size"] = size, ["Received"] = DateTime.Now
            });
            return (200, Answer(true, $"Log file '{fileName}' received: {size} bytes"));
        }

        return (400, Answer(false, "Multipart field LogFile is missing"));
    }

    private JObject FindGuest(JObject body)
    {
        var cardNumber = (string)body["CardNumber"];
        var cardToken = (string)body["CardToken"];
        if (!string.IsNullOrEmpty(cardNumber))
            return Guests.FirstOrDefault(x => (string)x["CardNumber"] == cardNumber);
        if (!string.IsNullOrEmpty(cardToken))
            return Guests.FirstOrDefault(x => (string)x["CardToken"] == cardToken);

        var phone = PhoneKey((string)body["Phone"]);
        return phone == null ? null : Guests.FirstOrDefault(x => PhoneKey((string)x["Phone"]) == phone);
    }

    private JObject GuestById(int clientId)
        => clientId == 0 ? null : Guests.FirstOrDefault(x => (int)x["ClientId"] == clientId);

    private static string CheckGuest(JObject guest)
    {
        if (guest == null)
            return "Карта не найдена";
        return (bool)guest["Active"] ? null : "Чекин карты в статусе не активна запрещен";
    }

    /// <summary>The last ten digits of a phone, so +7..., 8... and bare digits match.</summary>
    private static string PhoneKey(string phone)
    {
        var digits = new string((phone ?? "").Where(char.IsDigit).ToArray());
        return digits.Length < 10 ? null : digits.Substring(digits.Length - 10);
    }

    private static string Key(JToken orderId)
        => Guid.TryParse((string)orderId, out var id) ? id.ToString() : throw new JsonSerializationException("OrderId is not a Guid");

    private static decimal Round(decimal value) => Math.Round(value, 2, MidpointRounding.AwayFromZero);

    private static JObject Answer(bool success, string errorMessage)
        => new() { ["Status"] = success ? "Success" : "Error", ["ErrorMessage"] = errorMessage };

    private static string Read(HttpListenerRequest request, Encoding encoding)
    {
        using var reader = new StreamReader(request.InputStream, encoding);
        return reader.ReadToEnd();
    }

    private static JObject Parse(string json)
        => JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings
           {
               FloatParseHandling = FloatParseHandling.Decimal, DateParseHandling = DateParseHandling.None
           })
           ?? throw new JsonSerializationException("Request body is empty");
}
