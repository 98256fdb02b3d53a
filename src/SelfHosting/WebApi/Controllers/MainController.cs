/*
 * Answers GET bonusPaymentTypeId with the id of the payment type the payment processor finds, or
 * 204 No Content when it finds none.
 */
using System.Web.Http;
using Resto.Front.Api.Data.Payments;
using FensaRix.Infrastructure.PaymentProcessors;
using FensaRix.SelfHosting.WebApi.StatusCodeResults;

namespace FensaRix.SelfHosting.WebApi.Controllers
{
    public class MainController : ApiController
    {
        [Route("bonusPaymentTypeId")]
        [HttpGet]
        public IHttpActionResult GetBonusPaymentTypeId()
        {
            IPaymentType? paymentType = FensaRixPaymentProcessor.TryFindPaymentType();
            return paymentType is null ? new NoContentResult() : Ok(paymentType.Id);
        }
    }
}
