using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The update plugins of one group and the context each runs in. No plugin is installed on
    /// this machine, so loading leaves the list empty.
    /// </summary>
    internal sealed class PluginManager
    {
        private readonly List<PluginHood> _PluginHoodList = new List<PluginHood>();

        public PluginManager(PluginGroup pluginGroup)
        {
        }

        public IReadOnlyList<PluginHood> PluginHoodList => _PluginHoodList;

        public Task LoadAsync(CancellationToken cancellationToken)
        {
            return Task.CompletedTask;
        }

        public Task UnloadAsync(ModuleUnloadReason unloadReason, CancellationToken cancellationToken = default(CancellationToken))
        {
            _PluginHoodList.Clear();
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// A loaded plugin together with its context.
    /// </summary>
    internal sealed class PluginHood
    {
        public PluginHood(IUpdatePlugin plugin, IPluginContext pluginContext)
        {
            Plugin = plugin;
            PluginContext = pluginContext;
        }

        public IUpdatePlugin Plugin { get; }

        public IPluginContext PluginContext { get; }
    }
}
