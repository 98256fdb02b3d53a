/*
 * Front plugin entry point: constructing it starts the host, and disposing it stops the host.
 */
using Resto.Front.Api;

namespace FensaRix;

public sealed class FensaRixPlugin : IFrontPlugin
{
	public FensaRixPlugin()
	{
		Program.Start();
	}

	public void Dispose()
	{
		Program.Stop();
	}
}
