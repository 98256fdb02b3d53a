/*
 * Tests narrower server-side rules, some on fakes and some on a fresh Front. They cover how
 * guest-info errors map to exceptions, how the request controller serializes requests per order
 * and route, and which failed transactions the worker resends and with what error. They also cover
 * the phone-length rule for finding front clients and how the HTTP client and the transactions
 * repository fail. Closed and Close stop the TransactionsWorker's own loop and hand it chosen
 * transactions one at a time, so each outcome comes from a single CloseTransaction call.
 * GuestInfoApi and HeldRequests replace the server API and the JSON transport.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using FensaRix.Application.Api;
using FensaRix.Application.Api.Exceptions;
using FensaRix.Application.Api.Exceptions.BusinessExceptions;
using FensaRix.Application.Api.FensaRixApi;
using FensaRix.Application.Api.FensaRixApi.Exceptions;
using FensaRix.Application.Dtos;
using FensaRix.Application.Dtos.Api;
using FensaRix.Application.Dtos.JsonTransaction;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.GiftCard;
using FensaRix.Domain.Entities.PluginRegistration;
using FensaRix.Domain.Enums;
using FensaRix.Domain.Services.Client;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Repositories.TransactionsRepository;
using FensaRix.Infrastructure.Services.RequestController;
using FensaRix.Infrastructure.Services.Transactions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Host;
using Xunit;
using GuestInfoRequest = FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo.Request;
using Client = FensaRix.Application.Dtos.JsonTransaction.Client;
using Order = FensaRix.Application.Dtos.JsonTransaction.Order;

namespace FensaRix.Tests;

public class ServerRuleTests
{
    public ServerRuleTests()
    {
        // A Front of an earlier test leaves its disposed services behind.
        LogHost.Services = null;
    }

    /// <summary>
    /// A card-not-found message maps to FensaRixClientNotFoundException naming card 1001, even when
    /// the status is Success. The inactive-card message maps to
    /// CheckinInactiveCardProhibitedException. Any other message with Error status becomes
    /// InvalidGuestInfoResponseException carrying that message. Success with no message returns the
    /// server's own object.
    /// </summary>
    [Theory]
    [InlineData(ResponseStatus.Success, "", null, null)]
    [InlineData(ResponseStatus.Error, "Карта не найдена", typeof(FensaRixClientNotFoundException), "(1001)")]
    [InlineData(ResponseStatus.Error, "Чекин карты в статусе не активна запрещен", typeof(CheckinInactiveCardProhibitedException), "inactive")]
    [InlineData(ResponseStatus.Error, "Сервис временно недоступен", typeof(InvalidGuestInfoResponseException), "Сервис временно недоступен")]
    [InlineData(ResponseStatus.Success, "Карта не найдена", typeof(FensaRixClientNotFoundException), "(1001)")]
    public void Guest_info_errors_map_to_not_found_inactive_card_or_invalid_response(ResponseStatus status, string error, Type expected, string text)
    {
        var answer = new GuestInfo { Status = status, ErrorMessage = error, ClientId = 1 };
        // Only GetGuestInfo is wired in the fake; any other API call from the handler would throw
        // NotSupportedException.
        var handler = new GuestInfoRequest.Handler(new GuestInfoApi(answer));

        var call = handler.Handle(new GuestInfoRequest { CardNumber = "1001" }, CancellationToken.None);

        if (expected == null)
            Assert.Same(answer, call.Result);
        else
            Assert.Contains(text, Assert.Throws(expected, () => call.GetAwaiter().GetResult()).Message);
    }

    [Fact]
    public void One_request_per_order_and_route_is_in_flight_the_next_waits_for_it_and_sends_its_own_even_when_it_failed()
    {
        // The fake keeps every request pending, so the test can watch what the controller sends
        // before any answer arrives.
        var api = new HeldRequests();
        var service = new RequestControllerService(api);
        var order = new Resto.Front.Api.Host.Order { Id = Guid.NewGuid() };
        Request To(string route, IOrder iikoOrder) => new(route, HttpMethod.Post) { IikoOrder = iikoOrder };

        // The second GetDiscount for the same order must wait for the first. GuestInfo for that
        // order and GetDiscount for another order go out at once, giving three routes.
        var first = service.SendRequest<string>(To("GetDiscount", order));
        var second = service.SendRequest<string>(To("GetDiscount", order));
        service.SendRequest<string>(To("GuestInfo", order));
        service.SendRequest<string>(To("GetDiscount", new Resto.Front.Api.Host.Order { Id = Guid.NewGuid() }));

        Assert.Equal(new[] { "GetDiscount", "GuestInfo", "GetDiscount" }, api.Routes);
        // Failing the first request reaches its caller wrapped in an AggregateException by Result,
        // and it releases the waiting second request.
        api.Fail(0);
        Assert.IsType<HttpRequestException>(Assert.Throws<AggregateException>(() => first.Result).InnerException);
        // The second request is sent on another thread, so the test polls for up to 5 seconds
        // until the fourth route appears.
        Assert.True(SpinWait.SpinUntil(() => api.Routes.Length == 4, 5000));
        // Index 3 is the second GetDiscount, and its answer comes back to its own caller.
        api.Answer(3, "second");
        Assert.Equal("second", second.Result);
    }

    [Fact]
    public void Transactions_worker_resends_only_network_and_server_errors_and_only_5_minutes_after_them()
    {
        // Each row gives an error type, a message, the minutes since the error, and whether the
        // worker should send it. No error sends at once. An Unknown business refusal is never
        // resent. A network error or a 500 response is resent after 6 minutes but not after 4.
        var cases = new (ErrorType? Type, string Message, int MinutesAgo, bool Sent)[]
        {
            (null, null, 0, true),
            (ErrorType.Unknown, "Недостаточно бонусов", 10, false),
            (ErrorType.NetworkException, "Internet connection is unavailable", 4, false),
            (ErrorType.NetworkException, "Internet connection is unavailable", 6, true),
            (ErrorType.Unknown, "Response StatusCode: 'InternalServerError'. Internal Server Error", 4, false),
            (ErrorType.Unknown, "Response StatusCode: 'InternalServerError'. Internal Server Error", 6, true)
        };
        using var front = new Front();

        front.Run(Closed(cases.Length, (Action)(() =>
        {
            for (var i = 0; i < cases.Length; i++)
            {
                // ErrorDate is set back by MinutesAgo so that the 5-minute wait is either met or
                // not.
                var error = cases[i].Type == null ? null : new TransactionError
                {
                    ErrorType = cases[i].Type.Value, ErrorMessage = cases[i].Message, ErrorDate = DateTime.Now.AddMinutes(-cases[i].MinutesAgo)
                };
                // Orders are numbered from 1, in the order Closed closed them.
                Close(front, i + 1, error, null);
            }
        })));

        var queue = ServerJobTests.Queue(front);
        for (var i = 0; i < cases.Length; i++)
        {
            // Each case ends either on the server or still in the queue, never both.
            Assert.Equal(cases[i].Sent, front.Server.State["Transactions"].Values().Any(x => (int)x["OrderNumber"] == i + 1));
            Assert.Equal(!cases[i].Sent, queue.Any(x => (int)x["Order"]["Number"] == i + 1));
        }
    }

    [Fact]
    public void Transactions_worker_records_a_refusal_as_unknown_error_and_an_unreachable_server_as_network_error()
    {
        // The internet check points at a host in the reserved .invalid domain, which never
        // resolves.
        using var front = new Front(config => config["InternetCheckAddress"] = "no-such-host.invalid");

        front.Run(Closed(2, (Action)(() =>
        {
            // Order 1 carries a gift certificate the server doesn't know, so the live server
            // refuses it with its not-found message.
            Close(front, 1, null, new GiftCard { FensaRixId = 999, FullName = "Unknown certificate" });
            // Disposing the fake server makes every following call unreachable.
            front.Server.Dispose();
            // A guest's order: its guest is asked for first (CloseOrder itself goes on retrying for 3 minutes).
            Close(front, 2, null, null, new Client { FensaRixId = 1, FrontId = front.Host.Till.Clients[0].Id });
        })));

        // Both orders stay queued, each with the error the worker recorded.
        var errors = ServerJobTests.Queue(front).ToDictionary(x => (int)x["Order"]["Number"], x => x["TransactionError"]);
        Assert.Equal((ErrorType.Unknown, "Карта не найдена"), (errors[1]["ErrorType"].ToObject<ErrorType>(), (string)errors[1]["ErrorMessage"]));
        Assert.Equal(ErrorType.NetworkException, errors[2]["ErrorType"].ToObject<ErrorType>());
        // ErrorDate is taken when the failure happens, so it falls within the last minute.
        Assert.True(DateTime.Now - (DateTime)errors[2]["ErrorDate"] < TimeSpan.FromMinutes(1));
    }

    [Theory]
    [InlineData("1234567890", true)]
    [InlineData("123456789", false)]
    [InlineData("          ", false)]
    [InlineData(null, false)]
    public void A_front_client_is_searched_by_phone_only_for_a_phone_of_10_characters_or_more(string phone, bool found)
    {
        using var front = new Front(config => config["GodPin"] = "7777");
        StartJobTests.SetGodPin(front, "7777");
        // Front clients whose main phones are 10 digits, 9 digits and 10 spaces.
        foreach (var value in new[] { "1234567890", "123456789", "          " })
            front.Host.Till.Clients.Add(new Resto.Front.Api.Host.Client { Id = Guid.NewGuid(), Name = value, Phones = new[] { new Phone { Value = value, IsMain = true } } });
        Resto.Front.Api.Data.Brd.IClient client = null;

        front.Run((Action)(() => client = ServerJobTests.Get<IClientService>().FindClientByPhone(phone)));

        // Only the 10-digit phone finds a client. Nine characters is too short, ten spaces count
        // as no phone, and null finds nothing.
        Assert.Equal(found, client != null);
    }

    [Fact]
    public void A_refusal_with_a_plain_text_body_fails_with_its_status_code()
    {
        using var front = new Front();
        // Serves one request on a free local port, answering 502 with an HTML body instead of
        // JSON.
        var url = $"http://127.0.0.1:{Front.FreePort()}/";
        var body = Encoding.UTF8.GetBytes("<html>Bad Gateway</html>");
        var listener = new HttpListener { Prefixes = { url } };
        listener.Start();
        // Only the first request is handled; the continuation writes the status and body, then
        // closes the response.
        listener.GetContextAsync().ContinueWith(x =>
        {
            x.Result.Response.StatusCode = 502;
            x.Result.Response.OutputStream.Write(body, 0, body.Length);
            x.Result.Response.Close();
        });
        Exception error = null;

        front.Run((Action)(() => error = Record.Exception(() =>
            ServerJobTests.Get<IHttpClient>().SendRequest(new HttpRequestMessage(HttpMethod.Get, url), null).GetAwaiter().GetResult())));

        listener.Close();
        // A non-success status surfaces as NotSuccessStatusCodeException, not as a JSON parse
        // error.
        Assert.IsType<NotSuccessStatusCodeException>(error);
    }

    [Fact]
    public void Adding_to_a_transactions_file_that_stays_unreadable_fails_after_the_retries()
    {
        using var front = new Front();
        Exception error = null;

        front.Run((Action)(() =>
        {
            // Overwrites the queue file with text that isn't JSON and leaves it that way through
            // the retries.
            File.WriteAllText(Path.Combine(front.DataFolder, "Transactions.json"), "broken");
            error = Record.Exception(() => ServerJobTests.Get<ITransactionsRepository>().Add(new Transaction { Order = new Order(Guid.NewGuid()) }).Wait());
        }));

        // Wait wraps the repository's failure in an AggregateException, so its inner exception is
        // the one checked.
        Assert.IsType<NotExecutedTransactionRepositoryException>(error?.InnerException);
    }

    // The steps that stop the worker's own loop, close anonymous orders 1..count and run the action.
    private static object[] Closed(int count, Action action)
    {
        // Stopping the worker's loop first means only the explicit CloseTransaction calls send
        // anything.
        var steps = new List<object> { (Action)(() => Worker().StopAsync(CancellationToken.None).Wait()) };
        for (var number = 1; number <= count; number++)
            steps.AddRange(new[] { "order new", $"order add {number} 1 1", $"pay {number} Cash", $"close {number}" });
        steps.Add(action);
        return steps.ToArray();
    }

    /// <summary>
    /// Single throws unless the worker is registered exactly once as a hosted service.
    /// </summary>
    private static TransactionsWorker Worker() =>
        ServerJobTests.Get<IEnumerable<IHostedService>>().OfType<TransactionsWorker>().Single();

    // Queues the closed order as given (in place of what closing it queued) and has the worker close it once.
    private static void Close(Front front, int number, TransactionError error, GiftCard giftCard, Client client = null)
    {
        var order = front.Host.Till.FindOrder(number);
        // The close time and number are copied from the till order; the error, gift card and
        // client come from the caller.
        var transaction = new Transaction
        {
            Order = new Order(order.Id) { Number = number, CloseTime = order.CloseTime }, Client = client, GiftCard = giftCard,
            TransactionError = error
        };
        // The transaction is added first so the worker's outcome, sent or queued with its error,
        // shows in the repository.
        ServerJobTests.Get<ITransactionsRepository>().Add(transaction).Wait();
        // Waited on so each case finishes before the next one is queued.
        Worker().CloseTransaction(transaction).Wait();
    }

    private sealed class GuestInfoApi(GuestInfo answer) : IApiProvider
    {
        public Task<GuestInfo> GetGuestInfo(GuestInfoRequest data) => Task.FromResult(answer);

        public Task<DefaultResponse> UpdateDiscounts(UpdateDiscountsRequest data) => throw new NotSupportedException();

        public Task<NewClientsResponse> GetNewClients(int maxResponseClients) => throw new NotSupportedException();

        public Task<DefaultResponse> RegisterPluginToken(PluginToken pluginToken) => throw new NotSupportedException();

        public Task<DefaultResponse> CloseTransactionAsync(CloseTransactionRequest data, IOrder iikoOrder) => throw new NotSupportedException();

        public Task<DiscountResult> GetDiscount(GetDiscountRequest data, IOrder iikoOrder) => throw new NotSupportedException();

        public Task<DefaultResponse> UpdateProductsAndCategories(DishesRequest data) => throw new NotSupportedException();

        public Task<DefaultResponse> ReturnOrder(ReturnOrderRequest data, OrderServiceTypes orderType) => throw new NotSupportedException();

        public Task<DefaultResponse> SendLogs(FileDto fileDto) => throw new NotSupportedException();
    }

    // Sends nothing: each request stays in flight until answered.
    private sealed class HeldRequests : IJsonRequest
    {
        private readonly List<(string Route, TaskCompletionSource<object> Answer)> _sent = new();

        public string[] Routes
        {
            // The snapshot is taken under the lock because requests are added from the
            // controller's threads.
            get { lock (_sent) return _sent.Select(x => x.Route).ToArray(); }
        }

        public void Answer(int index, string value)
        {
            lock (_sent) _sent[index].Answer.SetResult(value);
        }

        public void Fail(int index)
        {
            lock (_sent) _sent[index].Answer.SetException(new HttpRequestException("refused"));
        }

        public ILogger GetScopedLogger() => NullLogger.Instance;

        public async Task<T> SendRequest<T>(Request request)
        {
            // RunContinuationsAsynchronously keeps the awaiting controller code from running
            // inline inside Answer or Fail while the lock is held.
            var answer = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (_sent) _sent.Add((request.ApiRoute, answer));
            // Answers are set as strings, so T must be a type a string casts to.
            return (T)await answer.Task;
        }
    }
}
