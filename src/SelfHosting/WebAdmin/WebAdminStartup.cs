/*
 * Hosts the web admin on port 8110, plugging Nancy into the OWIN pipeline with a bootstrapper that
 * receives the configuration monitor rather than a fixed snapshot of the settings.
 */
using JsonFlatFileDataStore;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Conventions;
using Nancy.Owin;
using Newtonsoft.Json;
using Owin;
using FensaRix.Infrastructure.Configurations;

namespace FensaRix.SelfHosting.WebAdmin;

public class WebAdminStartup : WebAppStartup
{
	private readonly Microsoft.Extensions.Options.IOptionsMonitor<Configuration> _configuration;

	public WebAdminStartup(Microsoft.Extensions.Options.IOptionsMonitor<Configuration> configuration)
	{
		_configuration = configuration;
	}

	protected override int Port => 8110;

	protected override void ConfigureApp(IAppBuilder app)
	{
		app.UseNancy((NancyOptions x) =>
		{
			x.Bootstrapper = new HttpBootstrapper(_configuration);
		});
	}
}
