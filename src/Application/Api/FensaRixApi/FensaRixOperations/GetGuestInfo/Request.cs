/*
 * MediatR request that asks FensaRix for guest info by card number, card token or phone, tied to
 * an order. Its nested handler calls the API provider and returns the response only when it
 * reports success with no error message. Every other outcome becomes an exception, chosen by text
 * found in the error message.
 */
using System;
using MediatR;
using FensaRix.Application.Api.Exceptions;
using FensaRix.Application.Api.Exceptions.BusinessExceptions;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Logging;
using FensaRix.Resources;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FensaRix.Application.Api.FensaRixApi.Exceptions;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.GetGuestInfo
{
    public class Request : IRequest<GuestInfo>
    {
        public string CardNumber { get; set; }
        public string CardToken { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Used by the API provider to find the front order for the request.
        /// </summary>
        public Guid OrderId { get; set; }

        public class Handler : IRequestHandler<Request, GuestInfo>
        {
            private readonly IApiProvider _apiProvider;
            private readonly Microsoft.Extensions.Logging.ILogger<Handler> _logger;

            public Handler(IApiProvider apiProvider)
            {
                _apiProvider = apiProvider;
                _logger = LogHost.GetLogger<Handler>();
            }

            public async Task<GuestInfo> Handle(Request request, CancellationToken cancellationToken)
            {
                try
                {
                    var response = await _apiProvider.GetGuestInfo(request).ConfigureAwait(false);

                    // Success needs all three: a response, a Success status and a null or empty
                    // error message. A Success status carrying error text still falls through to
                    // the errors below.
                    if (response != null && response.Status == ResponseStatus.Success && response.ErrorMessage is null or "")
                        return response;

                    // The exception carries the first non-null identifier in the order card
                    // number, card token, phone. An empty card number is taken as it is, since ??
                    // skips only null.
                    if (response?.ErrorMessage?.Contains("Карта не найдена") == true)
                        throw new
                            Application.Api.Exceptions.BusinessExceptions.FensaRixClientNotFoundException(request
                                .CardNumber ?? request.CardToken ?? request.Phone ?? string.Empty);

                    if (response?.ErrorMessage?.Contains("Чекин карты в статусе не активна запрещен") == true)
                        throw new CheckinInactiveCardProhibitedException();

                    // Any other outcome, including a null response, ends here with the server's
                    // message or the translated default text.
                    throw new
                        Application.Api.FensaRixApi.Exceptions.InvalidGuestInfoResponseException(response?.ErrorMessage ??
                                                    Translate.FailedToGetGuestInfo);
                }
                catch (NotSuccessStatusCodeException e)
                {
                    // Logs the response content of a failed HTTP status before rethrowing; other
                    // exceptions pass through without logging here.
                    _logger.LogWarning(e, $"Content: {e.Content}");
                    throw;
                }
            }
        }
    }
}
