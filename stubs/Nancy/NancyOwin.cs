// Stand-in for Nancy.Owin: UseNancy makes Nancy the terminal app of the OWIN chain; NancyOptions carries the bootstrapper.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Owin;
using Nancy;
using Nancy.Owin;

namespace Nancy.Owin
{
    public class NancyOptions
    {
        public DefaultNancyBootstrapper Bootstrapper { get; set; }
    }
}

namespace Owin
{
    public static class AppBuilderExtensions
    {
        public static IAppBuilder UseNancy(this IAppBuilder app, Action<NancyOptions> configuration)
        {
            var options = new NancyOptions();
            configuration(options);
            options.Bootstrapper.Initialise();
            return app.Use(next => new NancyMiddleware(next, options.Bootstrapper));
        }

        private class NancyMiddleware : OwinMiddleware
        {
            private readonly DefaultNancyBootstrapper _bootstrapper;

            public NancyMiddleware(OwinMiddleware next, DefaultNancyBootstrapper bootstrapper)
                : base(next)
            {
                _bootstrapper = bootstrapper;
            }

            public override async Task Invoke(IOwinContext context)
            {
                var form = new DynamicDictionary();
                // Only URL-encoded bodies fill the form here; Nancy also reads form fields from
                // multipart/form-data bodies.
                if (context.Request.Headers.TryGetValue("Content-Type", out var contentType)
                    && contentType[0].StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                {
                    var body = await new StreamReader(context.Request.Body).ReadToEndAsync().ConfigureAwait(false);
                    foreach (var pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        var parts = pair.Split(new[] { '=' }, 2);
                        form.Add(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : "");
                    }
                }

                var request = new Request(context.Request.Method, context.Request.Uri.AbsolutePath, form);
                var response = _bootstrapper.Handle(request);
                if (response == null)
                {
                    await Next.Invoke(context).ConfigureAwait(false);
                    return;
                }

                context.Response.StatusCode = response.StatusCode;
                context.Response.Headers["Content-Type"] = new[] { response.ContentType };
                foreach (var header in response.Headers)
                    context.Response.Headers[header.Key] = new[] { header.Value };
                response.Contents(context.Response.Body);
            }

            private static string Decode(string value) => Uri.UnescapeDataString(value.Replace('+', ' '));
        }
    }
}
