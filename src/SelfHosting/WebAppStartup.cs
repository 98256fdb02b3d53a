/*
 * Base hosted service that, on start, opens an OWIN self-host on every host name at the subclass's
 * port, configured by the subclass, and disposes it on stop. Stopping before starting does nothing
 * because of the null check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Owin.Hosting;
using Owin;

namespace FensaRix.SelfHosting;

public abstract class WebAppStartup : IHostedService
{
	private IDisposable _webApp;

	protected abstract int Port { get; }

	protected abstract void ConfigureApp(IAppBuilder app);

	public Task StartAsync(CancellationToken cancellationToken)
	{
		_webApp = WebApp.Start($"http://+:{Port}/", ConfigureApp);
		return Task.CompletedTask;
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		_webApp?.Dispose();
		return Task.CompletedTask;
	}
}
