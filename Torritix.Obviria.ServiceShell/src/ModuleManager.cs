/*
 * Keeps track of loaded module containers and hands out their service factory descriptors over the
 * IModuleController, IModuleContainer and IModuleManager contracts. Register checks an assembly's
 * signature, loads it into a ServiceFactoryContainer and indexes it by full path, descriptor
 * token, module GUID and module name; registering the same path again only adds a reference.
 * Request finds a module by GUID or name and returns the descriptor of its primary assembly.
 * Unregister and UnregisterAll release references by token and drop all index entries once none
 * remain. Containers that go idle release their auto-unregister references on their own. Every map
 * is read and changed only while _RootSync is held.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;

using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Verification;
using Torritix.Obviria.ServiceShell.Loader;

namespace Torritix.Obviria.ServiceShell
{ 
    /// <summary>
    /// Single instance mode makes WCF send every call to the one ModuleManager given to the
    /// ServiceHost, so the state below is shared by concurrent callers; fault messages include
    /// exception details.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class ModuleManager : IModuleController, IModuleContainer, IModuleManager
    {
        #region Private Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ModuleManager));
        /// <summary>
        /// Guards all four maps and every ContainerInfo; every public method and the idle handler
        /// take it.
        /// </summary>
        private readonly object _RootSync = new object();
        /// <summary>
        /// Keys are full paths compared case-insensitively, so two spellings of one file that
        /// differ only in case share one container.
        /// </summary>
        private readonly Dictionary<string, ContainerInfo> _PathNameToContainerInfoMap = new Dictionary<string, ContainerInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps the token of each container's descriptor back to its path; Unregister can reach a
        /// container only through this map.
        /// </summary>
        private readonly Dictionary<Guid, string> _TokenToPathNameMap = new Dictionary<Guid, string>();
        /// <summary>
        /// One GUID or name can belong to several assemblies. Each is listed by path in
        /// registration order, and the entry flagged primary answers Request.
        /// </summary>
        private readonly Dictionary<Guid, OrderedDictionary<string, ModuleInfo>> _ModuleGuidToInfoMap = new Dictionary<Guid, OrderedDictionary<string, ModuleInfo>>();
        private readonly Dictionary<string, OrderedDictionary<string, ModuleInfo>> _ModuleNameToInfoMap = new Dictionary<string, OrderedDictionary<string, ModuleInfo>>();

        #endregion // Private Fields


        #region Private Classes

        /// <summary>
        /// AutoUnregisterCount counts the references taken with autoUnregister true; only those are
        /// released automatically when the container turns idle.
        /// </summary>
        private sealed class ContainerInfo
        {
            public ServiceFactoryContainer Container { get; set; }
            public int AutoUnregisterCount { get; set; }
        }

        /// <summary>
        /// IsPrimary is fixed when the entry is created and never reassigned, so removing the
        /// primary entry does not promote another one.
        /// </summary>
        private sealed class ModuleInfo
        {
            public string AssemblyPathName { get; }
            public bool IsPrimary { get; }

            public ModuleInfo(string assemblyPathName, bool isPrimary)
            {
                AssemblyPathName = assemblyPathName;
                IsPrimary = isPrimary;
            }
        }

        #endregion // Private Classes

        #region Public Methods

        /// <summary>
        /// Returns the descriptor only when this call loads the assembly; a repeat registration of
        /// the same path, an invalid signature and a failed load all return null. Example:
        /// Register(p, true) followed by Register(p, false) loads once, keeps AutoUnregisterCount
        /// at 1 and adds one more reference.
        /// </summary>
        public ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister)
        {
            lock (this._RootSync)
            {
                // Normalising first makes relative and absolute spellings of the same file hit the
                // same map key.
                assemblyPathName = Path.GetFullPath(assemblyPathName);
                _Logger.Info($"'{assemblyPathName}' module registration is requested (autoUnregister = {autoUnregister})");
                ContainerInfo containerInfo;
                if (!this._PathNameToContainerInfoMap.TryGetValue(assemblyPathName, out containerInfo))
                {
                    if (IsAssemblySignatureValid(assemblyPathName))
                    {
                        ServiceFactoryContainer container = new ServiceFactoryContainer();
                        // releaseContainer stays set until the container is stored, so the finally
                        // block releases it when Load returns false or throws.
                        ServiceFactoryContainer releaseContainer = container;
                        try
                        {
                            if (container.Load(assemblyPathName))
                            {
                                // Handle module state changes
                                container.StateChanged += ServiceFactoryContainer_StateChanged;

                                this._PathNameToContainerInfoMap.Add(assemblyPathName, new ContainerInfo
                                {
                                    Container = container,
                                    AutoUnregisterCount = autoUnregister ? 1 : 0,
                                });
                                // Detach from auto-release (otherwise, release will be made on finally clause)
                                releaseContainer = null;

                                ServiceFactoryDescriptor serviceFactoryDescriptor = container.FactoryDescriptor;
                                // The indexer overwrites any existing entry for the token instead
                                // of throwing.
                                this._TokenToPathNameMap[serviceFactoryDescriptor.Token] = assemblyPathName;
	                            AddModuleInfo(this._ModuleGuidToInfoMap, container.ModuleGuid, assemblyPathName);
                                AddModuleInfo(this._ModuleNameToInfoMap, container.ModuleName, assemblyPathName);
                                _Logger.Info($"'{assemblyPathName}' is registered");

                                return serviceFactoryDescriptor;
                            }
                        }
                        finally
                        {
                            releaseContainer?.Release(ModuleUnregisterReason.Stop);
                        }
                    }
                    else
                    {
                        _Logger.Error($"'{assemblyPathName}' cannot be registered because the signature is not valid");
                    }
                }
                else
                {
                    // An existing container is not loaded again. Its reference count grows, and if
                    // requested, so does the number of references released on idle.
                    containerInfo.AutoUnregisterCount += (autoUnregister ? 1 : 0);
                    containerInfo.Container.AddRef();
                }

                return null;
            }
        }

        /// <summary>
        /// Returns null when the GUID is unknown or has no primary entry.
        /// </summary>
        public ServiceFactoryDescriptor Request(Guid moduleGuid)
        {
            lock (this._RootSync)
            {
                return this.Request(this._ModuleGuidToInfoMap, moduleGuid);
            }
        }

        public ServiceFactoryDescriptor Request(string moduleName)
        {
            lock (this._RootSync)
            {
                return this.Request(this._ModuleNameToInfoMap, moduleName);
            }
        }

        /// <summary>
        /// Releases exactly one reference with reason Stop. True means the token was known, even if
        /// other references keep the module loaded.
        /// </summary>
        public bool Unregister(Guid token)
        {
            lock (this._RootSync)
            {
                return Unregister(ModuleUnregisterReason.Stop, token, 1);
            }
        }

        /// <summary>
        /// Tokens are copied under the lock, and then each is released under its own lock, so other
        /// calls can run between modules; a token removed in between just yields false.
        /// </summary>
        public void UnregisterAll(ModuleUnregisterReason unregisterReason)
        {
            List<Guid> tokens;
            lock (this._RootSync)
            {
                tokens = this._TokenToPathNameMap.Select(pair => pair.Key).ToList();
            }

            foreach(var token in tokens)
            {
                lock (this._RootSync)
                {
                    // A count of 0 releases until no reference is left, however many there are.
                    Unregister(unregisterReason, token, 0);
                }
            }
        }

        #endregion Public Methods


        #region Private Methods

        /// <summary>
        /// Finds the primary entry for the key and returns its container's descriptor. Returns null
        /// if the key is unknown, no entry is primary, or the primary path is no longer registered.
        /// </summary>
        private ServiceFactoryDescriptor Request<TKey>(Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap, TKey key)
        {
            OrderedDictionary<string, ModuleInfo> modules;
            if (moduleToInfoMap.TryGetValue(key, out modules))
            {
                ModuleInfo moduleInfo = modules.Select(item => item.Value).FirstOrDefault(item => item.IsPrimary);
                ContainerInfo containerInfo;
                if (moduleInfo != null && this._PathNameToContainerInfoMap.TryGetValue(moduleInfo.AssemblyPathName, out containerInfo))
                {
                    return containerInfo.Container.FactoryDescriptor;
                }
            }

            return null;
        }

        /// <summary>
        /// The caller must hold _RootSync. With count &gt; 0 it calls Release exactly count times;
        /// with 0 it repeats Release until it reports 0. Example: count 2 on a container holding 3
        /// references leaves 1, so the maps keep it and the method still returns true.
        /// </summary>
        private bool Unregister(ModuleUnregisterReason unregisterReason, Guid token, int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), count, "count must be greater or equal to 0");
            }

            string assemblyPathName;
            if (this._TokenToPathNameMap.TryGetValue(token, out assemblyPathName))
            {
                _Logger.Info($"'{assemblyPathName}' module unregistration is requested");
                ContainerInfo containerInfo;
                if (this._PathNameToContainerInfoMap.TryGetValue(assemblyPathName, out containerInfo))
                {
                    // GUID and name are read before releasing, because they are needed to clean up
                    // the lookup maps afterwards.
                    Guid moduleGuid = containerInfo.Container.ModuleGuid;
                    string moduleName = containerInfo.Container.ModuleName;

                    int remainingCount;
                    if (count > 0)
                    {
                        do
                        {
                            remainingCount = containerInfo.Container.Release(unregisterReason);
                        }
                        while(--count > 0);
                    }
                    else
                    {
                        do
                        {
                            remainingCount = containerInfo.Container.Release(unregisterReason);
                        }
                        while(remainingCount > 0);
                    }
                    // Only a fully released container is dropped from all four maps.
                    if (remainingCount == 0)
                    {
                        this._PathNameToContainerInfoMap.Remove(assemblyPathName);
                        this._TokenToPathNameMap.Remove(token);
	                    RemoveModuleInfo(this._ModuleGuidToInfoMap, moduleGuid, assemblyPathName);
                        RemoveModuleInfo(this._ModuleNameToInfoMap, moduleName, assemblyPathName);
                        _Logger.Info($"'{assemblyPathName}' is unregistered");
                    }

                    return true;
                }
                else
                {
                    // A token whose path no longer has a container is stale, so it is removed and
                    // false is returned.
                    this._TokenToPathNameMap.Remove(token);
                }
            }

            return false;
        }

        /// <summary>
        /// Handles a container's state changes, and only a move to Idle matters. The work is queued
        /// to a task so the lock is taken off the thread that raised the event.
        /// </summary>
        private async void ServiceFactoryContainer_StateChanged(object sender, ValueChangeEventArgs<ServiceState> e)
        {
            ServiceFactoryContainer container = (ServiceFactoryContainer)sender;
            if (e.Next == ServiceState.Idle)
            {
                await Task.Factory.StartNew(() =>
                {
                    lock (this._RootSync)
                    {
                        ContainerInfo containerInfo;
                        // State and count are checked again under the lock, since the container
                        // may have left Idle or been unregistered before the task ran.
                        if (this._PathNameToContainerInfoMap.TryGetValue(container.ModulePathName, out containerInfo) &&
                            containerInfo.Container.State == ServiceState.Idle &&
                            containerInfo.AutoUnregisterCount > 0)
                        {
                            _Logger.Info($"Confirmed idle state for '{container.ModuleName}' with {containerInfo.AutoUnregisterCount} auto-registered references to unregister");
                            // Releases just the auto-unregister references. For example, two of
                            // them plus one from a plain Register leave one reference, so the
                            // module stays loaded but will not auto-release again.
                            Unregister(ModuleUnregisterReason.Stop, container.FactoryDescriptor.Token, containerInfo.AutoUnregisterCount);
                            containerInfo.AutoUnregisterCount = 0;
                        }
                    }
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns false for a missing file or when verification throws; the exception is logged at
        /// Debug level only.
        /// </summary>
        private static bool IsAssemblySignatureValid(string assemblyPathName)
        {
            if (!File.Exists(assemblyPathName))
            {
                _Logger.Error($"Cannot find assembly {assemblyPathName}");
                return false;
            }

            try
            {
                return VerificationProvider.IsTorritixSigned(assemblyPathName);
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);
            }

            return false;
        }

        /// <summary>
        /// A new key's first entry is primary. For an existing key, the new entry is primary only
        /// if its list is empty, which happens after earlier entries were removed, because
        /// RemoveModuleInfo leaves empty lists in place.
        /// </summary>
        private static void AddModuleInfo<TKey>(Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap, TKey key, string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> lookup;
            if (!moduleToInfoMap.TryGetValue(key, out lookup))
            {
                moduleToInfoMap.Add(key, new OrderedDictionary<string, ModuleInfo> { { assemblyPathName, new ModuleInfo(assemblyPathName, true) } });
            }
            else
            {
                lookup.Add(assemblyPathName, new ModuleInfo(assemblyPathName, !lookup.Any()));
            }
        }

        private static void RemoveModuleInfo<TKey>(Dictionary<TKey, OrderedDictionary<string, ModuleInfo>> moduleToInfoMap, TKey key, string assemblyPathName)
        {
            OrderedDictionary<string, ModuleInfo> lookup;
            if (moduleToInfoMap.TryGetValue(key, out lookup))
            {
                lookup.Remove(assemblyPathName);
            }
        }

        #endregion // Private Methods
    }
}
