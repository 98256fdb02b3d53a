/*
 * Web API action result that always answers with an empty HTTP 204 No Content response and ignores
 * the cancellation token it is given.
 */
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;

namespace FensaRix.SelfHosting.WebApi.StatusCodeResults;

public class NoContentResult : IHttpActionResult
{
    public Task<HttpResponseMessage> ExecuteAsync(CancellationToken cancellationToken)
        => Task.FromResult(new HttpResponseMessage(HttpStatusCode.NoContent));
}
