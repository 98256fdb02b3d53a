/*
 * Logs the given reason at critical level and then asks the plugin host to shut the plugin down
 * with that same reason, which may be null by default.
 */
using Microsoft.Extensions.Logging;
using FensaRix.Infrastructure.Logging;
using FensaRix.Infrastructure.Services.Attributes;
using Resto.Front.Api;

namespace FensaRix.Infrastructure.Services.PluginShutdown
{
    [Transient(typeof(IPluginShutdownService))]
    public class PluginShutdownService : IPluginShutdownService
    {
        private readonly ILogger _logger = LogHost.GetLogger<PluginShutdownService>();

        public void Shutdown(string reason = null)
        {
            _logger.LogCritical(reason);

            PluginContext.Shutdown(reason);
        }
    }
}
