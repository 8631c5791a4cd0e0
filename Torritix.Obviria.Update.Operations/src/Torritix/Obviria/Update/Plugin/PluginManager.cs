/*
 * Finds the plugin assemblies of one group, loads each into a container of its own, creates that
 * assembly's plugins and keeps each one behind a proxy in PluginHoodList until UnloadAsync. Data
 * goes from the group folder to a PluginContainer, to the RemotePlugin objects it creates, then to
 * a PluginProxy and PluginHood pair. The two lists are the shared state: LoadAsync only appends to
 * them and UnloadAsync empties both, and neither method locks them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The update plugins of one group: the assemblies in the group's folder under the service's
    /// folder (Plugins/Global, Plugins/Local), each loaded into an application domain of its own,
    /// their files going to Settings.General.PluginDownloadPath.
    /// </summary>
    internal sealed class PluginManager
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PluginManager));

        private readonly PluginGroup _PluginGroup;
        /// <summary>
        /// Every container that loaded, even one whose plugins then failed to be created;
        /// UnloadAsync unloads each of them.
        /// </summary>
        private readonly List<PluginContainer> _PluginContainerList = new List<PluginContainer>();
        private readonly List<PluginHood> _PluginHoodList = new List<PluginHood>();

        public PluginManager(PluginGroup pluginGroup)
        {
            _PluginGroup = pluginGroup;
        }

        /// <summary>
        /// Recomputed on each read; for example, an InstallPath of C:\Svc with a group that prints
        /// as Global gives C:\Svc\Plugins\Global.
        /// </summary>
        public string PluginPath => Path.Combine((string)ServiceCfg.InstallPath, "Plugins", _PluginGroup.ToString());

        public IReadOnlyList<PluginHood> PluginHoodList => _PluginHoodList;

        /// <summary>
        /// Loads the plugins before it returns: the callers read PluginHoodList without waiting.
        /// </summary>
        public Task LoadAsync(CancellationToken cancellationToken)
        {
            // A missing folder gives no files, so no plugins and no error; only DLLs directly in
            // the folder are taken, not those in subfolders.
            foreach (string pluginPathName in Directory.Exists(PluginPath) ? Directory.GetFiles(PluginPath, "*.dll") : new string[0])
            {
                var container = new PluginContainer();
                // A container that failed to load is unloaded at once and never listed, so
                // UnloadAsync does not see it.
                if (!container.Load(pluginPathName))
                {
                    container.Unload(ServiceShell.Core.ModuleUnloadReason.Stop);
                    continue;
                }
                // Listed before its plugins are created, so a throw below still leaves it for
                // UnloadAsync to unload.
                _PluginContainerList.Add(container);
                try
                {
                    // If creation throws partway, the plugins already added from this file stay in
                    // PluginHoodList.
                    foreach (RemotePlugin plugin in container.Container.CreatePlugins(Settings.General.PluginDownloadPath))
                    {
                        _PluginHoodList.Add(new PluginHood(new PluginProxy(plugin), plugin.Context));
                        _Logger.Info($"{_PluginGroup} plugin '{plugin.DisplayName}' ({plugin.UniqueID}) loaded from [{pluginPathName}]");
                    }
                }
                catch (Exception exception)
                {
                    // As a module that cannot be loaded: the other plugins and the module go on.
                    _Logger.Error($"Unable to create the plugins of [{pluginPathName}]", exception);
                }
            }
            // All work is done synchronously above, and the token is not consulted.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Neither argument is read: every container is unloaded with the shell's own Stop reason,
        /// not with this namespace's ModuleUnloadReason.
        /// </summary>
        public Task UnloadAsync(ModuleUnloadReason unloadReason, CancellationToken cancellationToken = default(CancellationToken))
        {
            // The hoods go first, so the list stops handing out proxies before their containers
            // are unloaded.
            _PluginHoodList.Clear();
            _PluginContainerList.ForEach(container => container.Unload(ServiceShell.Core.ModuleUnloadReason.Stop));
            _PluginContainerList.Clear();
            return Task.CompletedTask;
        }

        private sealed class PluginContainer : AppDomainModuleContainer<EmbeddedPluginContainer>
        {
            protected override void OnLoadException(Exception exception)
            {
                _Logger.Error($"Unable to load the plugin [{ModulePathName}]", exception);
            }
        }

        /// <summary>
        /// The plugin in its domain as the callers use it: each call runs on a pool thread, and
        /// the caller's token cancels the plugin's.
        /// </summary>
        private sealed class PluginProxy : IUpdatePlugin
        {
            private readonly RemotePlugin _Plugin;

            public PluginProxy(RemotePlugin plugin)
            {
                _Plugin = plugin;
                // Copied once, so reading these properties never calls into the plugin.
                UniqueID = plugin.UniqueID;
                DisplayName = plugin.DisplayName;
            }

            public Guid UniqueID { get; }

            public string DisplayName { get; }

            public Task<ManifestRequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
            {
                return Call(cancellation => _Plugin.GetManifestInfo(progress, cancellation), cancellationToken);
            }

            public Task<FileRequestInfo> GetFileInfoAsync(ResponseInfo responseInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken)
            {
                return Call(cancellation => _Plugin.GetFileInfo(responseInfo, progress, cancellation), cancellationToken);
            }

            public Task<UpdateResultInfo> UpdateAsync(ResponseInfo responseInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken)
            {
                return Call(cancellation => _Plugin.Update(responseInfo, progress, cancellation), cancellationToken);
            }

            /// <summary>
            /// Runs the plugin call on a pool thread with a PluginCancellation made for that call
            /// only. A token that is already canceled before the task starts keeps the call from
            /// running; once the call is running, the token reaches the plugin only through the
            /// registration below.
            /// </summary>
            private Task<T> Call<T>(Func<PluginCancellation, T> call, CancellationToken cancellationToken)
            {
                return Task.Run(() =>
                {
                    PluginCancellation cancellation = _Plugin.CreateCancellation();
                    // Register calls Cancel at once if the token is already canceled; disposing
                    // the registration after the call keeps a later cancel from reaching a
                    // finished call's cancellation.
                    using (cancellationToken.Register(cancellation.Cancel))
                    {
                        return call(cancellation);
                    }
                }, cancellationToken);
            }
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
