/*
 * Builds one request description per FensaRix API call and hands it to the request controller,
 * which returns the response as the requested type. The description holds the route, HTTP method,
 * body or query, order service type, timeout and related front order. Most methods are thin
 * wrappers. RegisterPluginToken adds a Polly retry policy and turns a final failure into an error
 * response, while CloseTransactionAsync loops until it gets a response or a three-minute budget
 * runs out. Order-related calls receive or look up the front order and open log scopes named after
 * it on the logger of a scoped JSON request from the scoped service factory.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Polly;
using FensaRix.Application.Dtos;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Entities.Order;
using FensaRix.Domain.Entities.PluginRegistration;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Exceptions;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.RequestController;
using FensaRix.Infrastructure.Services.ScopedServiceFactory;
using Request = FensaRix.Domain.Entities.Request;

namespace FensaRix.Application.Api.FensaRixApi
{
    /// <summary>
    /// Сервис, предоставляющий доступ ко всем запросам в API FensaRix
    /// </summary>
    [Singletone(typeof(IApiProvider))]
    public class ApiProvider : IApiProvider
    {
        /// <summary>
        /// Resolves the scoped IJsonRequest whose logger is used here only to open log scopes.
        /// </summary>
        private readonly IScopedServiceFactory _scopedServiceFactory;

        /// <summary>
        /// Front operation service, used here only to find an order by its id for the guest info
        /// and return calls.
        /// </summary>
        private readonly Resto.Front.Api.IOperationService _operationService;

        /// <summary>
        /// Every API call in this class ends in its SendRequest, which performs the call and
        /// returns the response as the requested type.
        /// </summary>
        private readonly IRequestControllerService _requestController;

        public ApiProvider(
            IScopedServiceFactory scopedServiceFactory,
            Resto.Front.Api.IOperationService operationService,
            IRequestControllerService requestController)
        {
            _scopedServiceFactory = scopedServiceFactory;
            _operationService = operationService;
            _requestController = requestController;
        }

        /// <summary>
        /// Передать все скидки с Iiko Front для синхронизации
        /// </summary>
        /// <param name="data">Тело запроса со скидками с Iiko Front</param>
        /// <returns>Стандартный ответ с или без ошибкой</returns>
        public Task<DefaultResponse> UpdateDiscounts(UpdateDiscountsRequest data)
        {
            // The discounts body goes as the POST payload. No order service type or timeout is
            // set, so the request's own defaults apply.
            var request = new Request("UpdateDiscounts", HttpMethod.Post) { Data = data };

            return _requestController.SendRequest<DefaultResponse>(request);
        }

        /// <summary>
        /// Получить новых клиентов FensaRix
        /// </summary>
        /// <returns>Ответ на запрос с информацией из некоторых полей новых клиентов в FensaRix</returns>
        public Task<NewClientsResponse> GetNewClients(int maxResponseClients)
        {
            // The limit is passed as a query string, so maxResponseClients 100 gives "limit=100".
            // The order service type is fixed to courier delivery whatever the caller wants.
            var request = new Request("GetNewClients", HttpMethod.Get)
            {
                QueryParameters = $"limit={maxResponseClients}",
                OrderServiceType = Resto.Front.Api.Data.Organization.OrderServiceTypes.DeliveryByCourier
            };

            return _requestController.SendRequest<NewClientsResponse>(request);
        }

        /// <summary>
        /// Sends the plugin registration for a terminals group and organization name, retrying
        /// failures and reporting the final outcome as a DefaultResponse instead of throwing.
        /// </summary>
        public async Task<DefaultResponse> RegisterPluginToken(PluginToken pluginToken)
        {
            // The registration body carries the terminals group id and organization name, while
            // the token's order service type goes on the request itself.
            var request = new Request("RegistrationPlugin", HttpMethod.Post)
            {
                Data = new PluginRegistrationRequest(pluginToken.TerminalsGroup.Id, pluginToken.RegisterOrganizationName),
                OrderServiceType = pluginToken.OrderServiceType
            };

            try
            {
                // Any exception except one whose message contains the token-not-found text is
                // retried up to six more times, ten seconds apart. That allows at most seven
                // attempts with a minute of waiting between them. The excluded message is not
                // retried and goes straight to the catch below.
                return await Policy.Handle<Exception>(
                    e => !e.Message.Contains("LoyaltyAPI token not found"))
                    .WaitAndRetryAsync(6, _ => TimeSpan.FromSeconds(10))
                    .ExecuteAsync(() =>
                    {
                        // Opens a log scope that tags entries with the order service type for this
                        // attempt.
                        using (GetScopedJsonRequest().GetScopedLogger().BeginScope(
                            $"OrderType:'{pluginToken.OrderServiceType}'"))
                        {
                            return _requestController.SendRequest<DefaultResponse>(request);
                        }
                    })
                    .ConfigureAwait(false);
            }
            catch (Exception e)
            {
                // Both the excluded token error and the error left after the last retry end up
                // here, and the exception message becomes the error text of the returned response.
                return new DefaultResponse(ResponseStatus.Error, e.Message);
            }
        }

        /// <summary>
        /// Закрыть транзакцию и начислить/списать бонусы
        /// </summary>
        /// <param name="data">Тело запроса закрытия транзакции</param>
        /// <returns>Стандартный ответ с или без ошибкой</returns>
        public async Task<DefaultResponse> CloseTransactionAsync(CloseTransactionRequest data,
            Resto.Front.Api.Data.Orders.IOrder iikoOrder)
        {
            // Stays null until a call succeeds, and the loop below repeats while it is null.
            DefaultResponse response = null;
            // Bounds the total waiting between retries: once three minutes have passed since this
            // point, a pending or later Task.Delay throws a cancellation exception that leaves the
            // method.
            using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(3));
            do
            {
                try
                {
                    // Rebuilt on every pass with a 30-second timeout. The front order goes along
                    // with its service type, which is null when the order has no type.
                    var request = new Request("CloseOrder", HttpMethod.Post)
                    {
                        Data = data,
                        OrderServiceType = iikoOrder.OrderType?.OrderServiceType,
                        IikoOrder = iikoOrder,
                        Timeout = TimeSpan.FromSeconds(30)
                    };

                    // Two nested log scopes: one named after the order, one with its service type.
                    using (GetScopedJsonRequest().GetScopedLogger().BeginScope(iikoOrder.GetScopeName()))
                    using (GetScopedJsonRequest().GetScopedLogger().BeginScope(
                        $"OrderType:'{iikoOrder.OrderType?.OrderServiceType}'"))
                        response = await _requestController.SendRequest<DefaultResponse>(request)
                            .ConfigureAwait(false);
                }
                catch (Exception e) when (e is FensaRixResponseException or TokenNotSetInConfigException)
                {
                    // FensaRix response errors and a missing token are not retried; they leave the
                    // loop at once.
                    throw;
                }
                catch (Exception)
                {
                    // Any other failure waits 20 seconds before the next attempt. When every
                    // attempt fails at once, about nine attempts fit before the three-minute token
                    // cancels the wait.
                    await Task.Delay(20000, cts.Token).ConfigureAwait(false);
                }
            } while (response == null);

            // Reached only with a non-null response.
            return response;
        }

        /// <summary>
        /// Looks up the front order by the request's order id. The request goes out with a
        /// 10-second timeout, and its order service type is null when no order or no type is found.
        /// </summary>
        public Task<GuestInfo> GetGuestInfo(Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo.Request data)
        {
            // The result can be null; the null-conditional accesses below handle that.
            var iikoOrder = _operationService.TryGetOrderById(data.OrderId);

            var request = new Request("GuestInfo", HttpMethod.Post)
            {
                Timeout = TimeSpan.FromSeconds(10),
                OrderServiceType = iikoOrder?.OrderType?.OrderServiceType,
                Data = data,
                IikoOrder = iikoOrder
            };

            // Logs under a scope named after the order.
            using (GetScopedJsonRequest().GetScopedLogger().BeginScope(iikoOrder.GetScopeName()))
                return _requestController.SendRequest<GuestInfo>(request);
        }

        /// <summary>
        /// Получить скидку для чека
        /// </summary>
        /// <param name="data">Тело запроса на получение скидки</param>
        /// <param name="iikoOrder">Чек для получения скидки</param>
        /// <returns>Ответ на запрос со скидкой</returns>
        public Task<DiscountResult> GetDiscount(GetDiscountRequest data, Resto.Front.Api.Data.Orders.IOrder iikoOrder)
        {
            // The discount request uses a 30-second timeout and the order's service type, which is
            // null when the order has no type.
            var request = new Request("GetDiscount", HttpMethod.Post)
            {
                Data = data,
                Timeout = TimeSpan.FromSeconds(30),
                IikoOrder = iikoOrder,
                OrderServiceType = iikoOrder.OrderType?.OrderServiceType
            };

            using (GetScopedJsonRequest().GetScopedLogger().BeginScope(iikoOrder.GetScopeName()))
                return _requestController.SendRequest<DiscountResult>(request);
        }

        /// <summary>
        /// Обновление блюд и категорий в FensaRix
        /// </summary>
        /// <returns>Ответ на запрос с ошибкой или без ошибки</returns>
        public Task<DefaultResponse> UpdateProductsAndCategories(DishesRequest data)
        {
            // The product and category sync sends no order context and uses a 40-second timeout.
            var request = new Request("UpdateProductsAndCategories", HttpMethod.Post)
            {
                Data = data,
                Timeout = TimeSpan.FromSeconds(40)
            };

            return _requestController.SendRequest<DefaultResponse>(request);
        }

        /// <summary>
        /// Возвращение чека
        /// </summary>
        /// <param name="data">Тело запроса чека на возврат</param>
        /// <returns>Стандартный ответ с или без ошибкой</returns>
        public Task<DefaultResponse> ReturnOrder(ReturnOrderRequest data,
            Resto.Front.Api.Data.Organization.OrderServiceTypes orderType)
        {
            // The caller supplies the order service type.
            var request = new Request("ReturnOrder", HttpMethod.Post)
            {
                Data = data,
                OrderServiceType = orderType
            };

            // Looked up by the id in the return body, only to name the log scope below.
            var iikoOrder = _operationService.TryGetOrderById(data.OrderId);

            using (GetScopedJsonRequest().GetScopedLogger().BeginScope(iikoOrder.GetScopeName()))
                return _requestController.SendRequest<DefaultResponse>(request);
        }

        /// <summary>
        /// Отправить файл с логами
        /// </summary>
        /// <param name="fileDto">Модель с информацией о файле</param>
        public async Task<DefaultResponse> SendLogs(FileDto fileDto)
        {
            // Log files go as a FileRequest on the "Logs" route with a 20-second timeout.
            var request =
                new FileRequest("Logs", fileDto) { Timeout = TimeSpan.FromSeconds(20) };

            // A null response is turned into an InvalidOperationException, so callers get either a
            // response object or an exception.
            return await _requestController.SendRequest<DefaultResponse>(request).ConfigureAwait(false)
                   ?? throw new InvalidOperationException("Response was null");
        }

        /// <summary>
        /// Resolves IJsonRequest through the scoped service factory on every call; callers use only
        /// its logger.
        /// </summary>
        private IJsonRequest GetScopedJsonRequest()
            => _scopedServiceFactory.UpdateScopeAndGetScopedService<IJsonRequest>();
    }
}
