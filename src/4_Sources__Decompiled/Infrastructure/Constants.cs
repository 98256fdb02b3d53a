using Resto.Front.Api;
using Resto.Front.Api.Data.Security;

namespace FensaRix.Infrastructure;

internal static class Constants
{
	public const string GodPin = "<GOD_PIN>";

	internal static ICredentials GodCredentials => PluginContext.Operations.AuthenticateByPin(GodPin);
}
