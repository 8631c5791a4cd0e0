using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The side of a plugin assembly's application domain (AppDomainModuleContainer, as the
    /// service's modules are loaded): it creates each public IUpdatePlugin class of the assembly
    /// with a context of its own, and hands it to the host as a RemotePlugin.
    /// </summary>
    public sealed class EmbeddedPluginContainer : CustomLifetimeMarshalByRefObject, IEmbeddedModuleContainer
    {
        private Type[] _PluginTypes = new Type[0];

        public string ModulePathName { get; private set; }

        public Guid ModuleGuid => Guid.Empty;

        public bool Load(string modulePathName)
        {
            ModulePathName = modulePathName;
            _PluginTypes = Assembly.LoadFrom(modulePathName).GetTypes()
                .Where(type => type.IsClass && !type.IsAbstract && type.IsPublic && typeof(IUpdatePlugin).IsAssignableFrom(type)).ToArray();
            return _PluginTypes.Length > 0;
        }

        /// <summary>
        /// Creates the plugins, each with a context whose files go to downloadPath.
        /// </summary>
        public List<RemotePlugin> CreatePlugins(string downloadPath)
        {
            return _PluginTypes.Select(type =>
            {
                var context = new PluginContext(downloadPath);
                return new RemotePlugin((IUpdatePlugin)Activator.CreateInstance(type, context), context);
            }).ToList();
        }

        public void Unload(ServiceShell.Core.ModuleUnloadReason unloadReason)
        {
            _PluginTypes = new Type[0];
        }

        public void Ping()
        {
        }
    }

    /// <summary>
    /// A plugin's context, in the plugin's domain: the host's OnStateChanged raises StateChanged
    /// there.
    /// </summary>
    public sealed class PluginContext : CustomLifetimeMarshalByRefObject, IPluginContext
    {
        public PluginContext(string downloadPath)
        {
            DownloadPath = downloadPath;
        }

        public string DownloadPath { get; }

        public event EventHandler<StateChangedEventArgs> StateChanged;

        public void OnStateChanged(StateChangedEventArgs e)
        {
            StateChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// A plugin as the host reaches it across the domain boundary: each call waits for the
    /// plugin's task, which a PluginCancellation of this domain can cancel.
    /// </summary>
    public sealed class RemotePlugin : CustomLifetimeMarshalByRefObject
    {
        private readonly IUpdatePlugin _Plugin;

        public RemotePlugin(IUpdatePlugin plugin, IPluginContext context)
        {
            _Plugin = plugin;
            Context = context;
        }

        public IPluginContext Context { get; }

        public Guid UniqueID => _Plugin.UniqueID;

        public string DisplayName => _Plugin.DisplayName;

        public PluginCancellation CreateCancellation() => new PluginCancellation();

        public ManifestRequestInfo GetManifestInfo(IProgress<RequestProgressInfo> progress, PluginCancellation cancellation)
        {
            return _Plugin.GetManifestInfoAsync(progress, cancellation.Token).GetAwaiter().GetResult();
        }

        public FileRequestInfo GetFileInfo(ResponseInfo responseInfo, IProgress<RequestProgressInfo> progress, PluginCancellation cancellation)
        {
            return _Plugin.GetFileInfoAsync(responseInfo, progress, cancellation.Token).GetAwaiter().GetResult();
        }

        public UpdateResultInfo Update(ResponseInfo responseInfo, IProgress<UpdateProgressInfo> progress, PluginCancellation cancellation)
        {
            return _Plugin.UpdateAsync(responseInfo, progress, cancellation.Token).GetAwaiter().GetResult();
        }
    }

    /// <summary>
    /// A cancellation token of the plugin's domain, which the host cancels through its proxy.
    /// </summary>
    public sealed class PluginCancellation : MarshalByRefObject
    {
        private readonly CancellationTokenSource _Source = new CancellationTokenSource();

        public CancellationToken Token => _Source.Token;

        public void Cancel()
        {
            _Source.Cancel();
        }
    }
}
