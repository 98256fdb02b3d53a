/*
 * Makes Nancy use the plugin directory, PluginInfo.Directory, as its root path.
 */
using Nancy;
using FensaRix.Infrastructure.Base;

namespace FensaRix.SelfHosting.WebAdmin
{
    public class RootPathProvider : IRootPathProvider
    {
        public string GetRootPath() => PluginInfo.Directory;
    }
}
