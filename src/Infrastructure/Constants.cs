/*
 * Exposes a PIN read from the current plugin configuration, and front-office credentials obtained
 * by authenticating with that PIN.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using FensaRix.Infrastructure.Configurations;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace FensaRix.Infrastructure;

internal static class Constants
{
	public static string GodPin => Program.Services.GetRequiredService<IOptionsMonitor<Configuration>>().CurrentValue.GodPin;

	/// <summary>
	/// Authenticates again on every access, using whatever PIN the configuration holds at that
	/// moment.
	/// </summary>
	internal static ICredentials GodCredentials => PluginContext.Operations.AuthenticateByPin(GodPin);
}
