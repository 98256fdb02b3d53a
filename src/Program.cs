/*
 * Static host of the plugin. Start records whether this terminal is the main one, sets up the
 * LiteDB payment item mapping, and builds a generic host. The host's services come from
 * attribute-marked classes, hosted services, controllers, MediatR and the front's Operations,
 * Notifications and Integration objects, and Start then runs it. Stop stops and disposes that host
 * synchronously. Services reads _host directly, so using it before Start fails with a null
 * reference.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using FensaRix.Infrastructure.Configurations;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using FensaRix.Infrastructure.Services.Extensions;
using FensaRix.Infrastructure.Services.LoyaltyActionsWindow;
using Resto.Front.Api;

namespace FensaRix;

public static class Program
{
	private static IHost _host;

	public static IServiceProvider Services => _host.Services;

	public static bool IsMain { get; private set; }

	public static void Start()
	{
		IsMain = PluginContext.Operations.GetHostTerminal().IsMainTerminal;
		LiteDbMappingConfiguration.SetupPaymentItemMapping();

		_host = new HostBuilder()
			.AddConfiguration()
			.ConfigureLogging(LogHost.Configure)
			.ConfigureServices((context, services) => services
				.AddAll<SingletoneAttribute>()
				.AddAll<TransientAttribute>()
				.AddAll<ScopedAttribute>()
				.AddHostedServices()
				.AddControllers()
				.AddMediatR(x => x.RegisterServicesFromAssembly(typeof(IMediator).Assembly))
				.AddMediatRHandlers()
				.Configure<Configuration>(context.Configuration)
				.Configure<List<Organization>>(context.Configuration.GetSection("Organizations"))
				.AddSingleton(PluginContext.Operations)
				.AddSingleton(PluginContext.Notifications)
				.AddSingleton(PluginContext.Integration)
				.AddSingleton<ILoyaltyActionsWindowService, LoyaltyActionsWindowService>())
			.Build();

		// LogHost receives the provider before the host starts, so it already has it when the
		// hosted services begin running.
		LogHost.Services = _host.Services;
		_host.Start();
	}

	public static void Stop()
	{
		// GetResult blocks the calling thread until every hosted service has stopped; the host is
		// disposed only after that.
		_host.StopAsync().GetAwaiter().GetResult();
		_host.Dispose();
	}
}
