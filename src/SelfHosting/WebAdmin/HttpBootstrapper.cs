/*
 * Configures the Nancy host for the web admin. Nancy scans the assemblies that
 * PluginAssemblyCatalog returns, serves static files from a wwwroot folder at the root URL path,
 * and gets the injected configuration monitor in its container at startup.
 */
using Nancy;
using Nancy.Conventions;
using Nancy.TinyIoc;
using Nancy.Bootstrapper;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;

namespace FensaRix.SelfHosting.WebAdmin
{
    public class HttpBootstrapper : DefaultNancyBootstrapper
    {
        private readonly IOptionsMonitor<Configuration> _configuration;

        public HttpBootstrapper(IOptionsMonitor<Configuration> configuration)
        {
            _configuration = configuration;
        }

        protected override IAssemblyCatalog AssemblyCatalog
        {
            get { return new PluginAssemblyCatalog(); }
        }
        protected override IRootPathProvider RootPathProvider
        {
            get { return new RootPathProvider(); }
        }

        protected override void ConfigureConventions(NancyConventions nancyConventions)
        {
            base.ConfigureConventions(nancyConventions);
            // An empty request path maps the folder to the site root, so a file is requested by
            // its path inside wwwroot.
            nancyConventions.StaticContentsConventions.AddDirectory("", @"SelfHosting/WebAdmin/wwwroot");
        }

        /// <summary>
        /// Left empty, so the base class's automatic type registration never runs. Sealed, so
        /// subclasses cannot bring it back.
        /// </summary>
        protected sealed override void ConfigureApplicationContainer(TinyIoCContainer container)
        {
        }

        protected override void ApplicationStartup(TinyIoCContainer container, IPipelines pipelines)
        {
            base.ApplicationStartup(container, pipelines);
            // The instance is registered under IOptionsMonitor<Configuration>, so Nancy modules
            // can take it as a dependency.
            container.Register(_configuration);
        }
    }
}
