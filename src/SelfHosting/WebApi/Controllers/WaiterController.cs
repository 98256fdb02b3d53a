/*
 * Exposes a waiter's actions on an order over HTTP. Check-in and its removal share one route under
 * POST and DELETE. Loyalty data and payment limits are read per order. Each action forwards to the
 * injected waiter service, taking the order id from the route and the body from a request DTO.
 * Ping answers 204 without calling the service.
 */
using System;
using System.Threading.Tasks;
using System.Web.Http;
using FensaRix.SelfHosting.WebApi.Dtos.Requests;
using FensaRix.SelfHosting.WebApi.Dtos.Responses;
using FensaRix.SelfHosting.WebApi.StatusCodeResults;
using FensaRix.Infrastructure.Services.Waiter;

namespace FensaRix.SelfHosting.WebApi.Controllers
{
    public class WaiterController : ApiController
    {
        private readonly IWaiterService _waiterService;

        public WaiterController(IWaiterService waiterService)
        {
            _waiterService = waiterService;
        }

        [Route("orders/{orderId}/checkin")]
        [HttpPost]
        public async Task<IHttpActionResult> Checkin([FromBody] CheckinRequestDto requestDto, Guid orderId)
        {
            // The 204 is returned only after the check-in task completes. A failure in the service
            // surfaces as an exception rather than a 204.
            await _waiterService.Checkin(requestDto.Value, orderId).ConfigureAwait(false);
            return new NoContentResult();
        }

        [Route("orders/{orderId}/checkin")]
        [HttpDelete]
        public IHttpActionResult Uncheckin([FromBody] UncheckinRequestDto request, Guid orderId)
        {
            // Unlike Checkin, this call is synchronous and nothing is awaited.
            _waiterService.Uncheckin(request.WaiterPin, orderId);
            return new NoContentResult();
        }

        [Route("orders/{orderId}/loyalty")]
        [HttpGet]
        public async Task<IHttpActionResult> GetLoyalty(Guid orderId)
        {
            // The service result is returned unchanged as the 200 body.
            LoyaltyResult result = await _waiterService.GetLoyalty(orderId).ConfigureAwait(false);
            return Ok(result);
        }

        [Route("ping")]
        [HttpGet]
        public IHttpActionResult Ping()
            => new NoContentResult();

        [Route("orders/{orderId}/paymentLimits")]
        [HttpGet]
        public async Task<IHttpActionResult> GetPaymentLimits(Guid orderId)
        {
            (decimal maxPayment, decimal maxPaymentWithCertificate) = await _waiterService.GetPaymentLimits(orderId).ConfigureAwait(false);
            // The tuple is repacked in order: the first value becomes the maximum payment, the
            // second the maximum payment with a certificate.
            return Ok(new PaymentLimits(maxPayment, maxPaymentWithCertificate));
        }
    }
}
