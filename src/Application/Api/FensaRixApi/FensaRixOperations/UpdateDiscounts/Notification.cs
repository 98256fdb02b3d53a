/*
 * MediatR notification that sends the discount types known to the front to FensaRix, tagged with
 * the host terminals group id. The handler converts each front discount type and sends them all in
 * one request. Every exception inside it is logged by message and swallowed, so this handler never
 * throws.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using FensaRix.Application.Dtos.Api;
using FensaRix.Domain.Entities;
using FensaRix.Domain.Enums;
using FensaRix.Infrastructure.Extensions;
using FensaRix.Infrastructure.Logging;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace FensaRix.Application.Api.FensaRixApi.FensaRixOperations.UpdateDiscounts
{
    public class Notification : INotification
    {
        public class Handler : INotificationHandler<Notification>
        {
            private readonly IApiProvider _apiProvider;
            private readonly ILogger<Handler> _logger;

            public Handler(IApiProvider apiProvider)
            {
                _apiProvider = apiProvider;
                _logger = LogHost.GetLogger<Handler>();
            }

            public async Task Handle(Notification notification, CancellationToken cancellationToken)
            {
                try
                {
                    var discountTypes = PluginContext.Operations.GetDiscountTypes();
                    // With no discount types nothing is sent and only an information entry is
                    // logged.
                    if (discountTypes.Any())
                    {
                        var request = new UpdateDiscountsRequest(
                            PluginContext.Operations.GetHostTerminalsGroup().Id,
                            discountTypes.Select(type => type.FromIikoDiscountType()).ToList());

                        // The response is not examined, so an error status goes unreported.
                        await _apiProvider.UpdateDiscounts(request).ConfigureAwait(false);
                    }
                    else
                    {
                        _logger.LogInformation("Not found discount types on iikoFront");
                    }
                }
                catch (System.Exception e)
                {
                    // Only the message is logged, not the stack trace.
                    _logger.LogError(e.Message);
                }
            }
        }
    }
}
