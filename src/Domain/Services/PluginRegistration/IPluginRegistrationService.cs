/*
 * Contract that starts the plugin and registers tokens with FensaRix, either a single token or all
 * of them, the latter returning a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using FensaRix.Domain.Entities.PluginRegistration;

namespace FensaRix.Domain.Services.PluginRegistration
{
    public interface IPluginRegistrationService
    {
        Task StartPlugin(CancellationToken cancellationToken);
        Task<bool> RegisterTokens();
        Task RegisterToken(PluginToken pluginToken);
    }
}
