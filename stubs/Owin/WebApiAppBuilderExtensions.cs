// Stand-in for Microsoft.AspNet.WebApi.Owin: UseWebApi hands each OWIN request to the real System.Web.Http
// HttpServer through an HttpMessageInvoker and copies its answer back to the OWIN response.
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.Owin;

namespace Owin;

public static class WebApiAppBuilderExtensions
{
    public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
    {
        var invoker = new HttpMessageInvoker(new HttpServer(configuration));
        return app.Use(next => new WebApiMiddleware(next, invoker));
    }

    private class WebApiMiddleware : OwinMiddleware
    {
        private readonly HttpMessageInvoker _invoker;

        public WebApiMiddleware(OwinMiddleware next, HttpMessageInvoker invoker)
            : base(next)
        {
            _invoker = invoker;
        }

        public override async Task Invoke(IOwinContext context)
        {
            using var request = new HttpRequestMessage(new HttpMethod(context.Request.Method), context.Request.Uri);
            request.Content = new StreamContent(context.Request.Body);
            foreach (var header in context.Request.Headers)
                if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value))
                    request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);

            try
            {
                // CancellationToken.None is passed here, so an aborted OWIN call does not cancel
                // the Web API pipeline as it would in Microsoft.AspNet.WebApi.Owin.
                using var response = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false);
                // The answer is always written, even a 404 for an unmatched route;
                // Microsoft.AspNet.WebApi.Owin hands such a request on to the next middleware.
                context.Response.StatusCode = (int)response.StatusCode;
                context.Response.ReasonPhrase = response.ReasonPhrase;
                foreach (var header in response.Headers)
                    context.Response.Headers[header.Key] = header.Value.ToArray();
                if (response.Content != null)
                {
                    foreach (var header in response.Content.Headers)
                        context.Response.Headers[header.Key] = header.Value.ToArray();
                    await response.Content.CopyToAsync(context.Response.Body).ConfigureAwait(false);
                }
            }
            finally
            {
                request.DisposeRequestResources();
            }
        }
    }
}
