/*
 * Contract that warms up the plugin under a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace FensaRix.Domain.Services.PluginRegistration.Preparation
{
    public interface IPreparationService
    {
        Task WarmUpPlugin(CancellationToken cancellationToken);
    }
}
