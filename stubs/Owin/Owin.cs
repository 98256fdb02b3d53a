// Stand-in for the OWIN app builder (Owin, Microsoft.Owin's AppBuilderUseExtensions): the middleware chain
// the plugin's web startups build; the last element is the terminal app (Web API or Nancy).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin;

public interface IAppBuilder
{
    IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> middleware);
}

public static class AppBuilderUseExtensions
{
    public static IAppBuilder Use<T>(this IAppBuilder app) where T : OwinMiddleware
    {
        return app.Use(next => (OwinMiddleware)Activator.CreateInstance(typeof(T), next));
    }
}

internal class AppBuilder : IAppBuilder
{
    private readonly List<Func<OwinMiddleware, OwinMiddleware>> _middlewares = new();

    public IAppBuilder Use(Func<OwinMiddleware, OwinMiddleware> middleware)
    {
        _middlewares.Add(middleware);
        return this;
    }

    public OwinMiddleware Build()
    {
        OwinMiddleware app = new NotFound();
        for (var i = _middlewares.Count - 1; i >= 0; i--)
            app = _middlewares[i](app);
        return app;
    }

    private class NotFound : OwinMiddleware
    {
        public NotFound() : base(null)
        {
        }

        public override Task Invoke(IOwinContext context)
        {
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}
