using System;
using System.ServiceModel;

namespace Torritix.Obviria.ServiceShell.Core
{
    public enum ModuleUnregisterReason
    {
        Stop,
        Shutdown
    }

    /// <summary>
    /// Same values as ModuleUnregisterReason: a boxed unregister reason is unboxed as this type.
    /// </summary>
    public enum ModuleUnloadReason
    {
        Stop = ModuleUnregisterReason.Stop,
        Shutdown = ModuleUnregisterReason.Shutdown
    }

    /// <summary>
    /// Looks up loaded modules for clients.
    /// </summary>
    [ServiceContract]
    public interface IModuleContainer
    {
        [OperationContract(Name = "RequestByGuid")]
        ServiceFactoryDescriptor Request(Guid moduleGuid);

        [OperationContract(Name = "RequestByName")]
        ServiceFactoryDescriptor Request(string moduleName);
    }

    /// <summary>
    /// Loads and releases modules.
    /// </summary>
    [ServiceContract]
    public interface IModuleController
    {
        [OperationContract]
        ServiceFactoryDescriptor Register(string assemblyPathName, bool autoUnregister);

        [OperationContract]
        bool Unregister(Guid token);
    }

    public interface IModuleManager : IModuleContainer, IModuleController
    {
        void UnregisterAll(ModuleUnregisterReason unregisterReason);
    }

    public interface IEmbeddedModuleContainer
    {
        string ModulePathName { get; }
        Guid ModuleGuid { get; }
        bool Load(string modulePathName);
        void Unload(ModuleUnloadReason unloadReason);
        void Ping();
    }
}
