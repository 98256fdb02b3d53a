/*
 * Hosted web API on the configured plugin port. It maps attribute routes, puts a request-logging
 * middleware ahead of Web API, and resolves controllers from the application's service provider
 * through a nested resolver. BeginScope creates a service scope and returns a resolver bound to
 * it, and that resolver's Dispose ends the scope. The root resolver has no scope, so its Dispose
 * does nothing.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Dependencies;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Owin;
using FensaRix.Infrastructure.Configurations;
using FensaRix.SelfHosting.Middlewares;

namespace FensaRix.SelfHosting.WebApi;

public class WebApiStartup : WebAppStartup
{
	private readonly IOptionsMonitor<Configuration> _configuration;

	private readonly IServiceProvider _services;

	public WebApiStartup(IOptionsMonitor<Configuration> configuration, IServiceProvider services)
	{
		_configuration = configuration;
		_services = services;
	}

	/// <summary>
	/// The base class reads this in StartAsync, so a port changed in configuration takes effect
	/// only on the next start.
	/// </summary>
	protected override int Port => _configuration.CurrentValue.PluginHostPort;

	protected override void ConfigureApp(IAppBuilder app)
	{
		HttpConfiguration config = new HttpConfiguration();
		config.MapHttpAttributeRoutes();
		config.DependencyResolver = new ServiceProviderDependencyResolver(_services);

		// This is added before UseWebApi because OWIN runs middleware in registration order, so it
		// sees each request before Web API handles it.
		app.Use<RequestLoggingMiddleware>();
		app.UseWebApi(config);
	}

	private class ServiceProviderDependencyResolver : IDependencyResolver
	{
		private readonly IServiceProvider _services;

		private readonly IServiceScope _scope;

		public ServiceProviderDependencyResolver(IServiceProvider services, IServiceScope scope = null)
		{
			_services = services;
			_scope = scope;
		}

		public IDependencyScope BeginScope()
		{
			IServiceScope scope = _services.CreateScope();
			return new ServiceProviderDependencyResolver(scope.ServiceProvider, scope);
		}

		public object GetService(Type serviceType) => _services.GetService(serviceType);

		public IEnumerable<object> GetServices(Type serviceType) => _services.GetServices(serviceType);

		public void Dispose() => _scope?.Dispose();
	}
}
