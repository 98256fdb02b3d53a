/*
 * Shuts the plugin down, with an optional reason that is null by default.
 */
namespace FensaRix.Infrastructure.Services.PluginShutdown
{
    public interface IPluginShutdownService
    {
        void Shutdown(string reason = null);
    }
}
