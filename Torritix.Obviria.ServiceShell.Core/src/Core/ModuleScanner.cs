using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using Torritix.Obviria.ServiceShell.ContinualService;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// The kind of a module, which sets its registration order at startup.
    /// </summary>
    public enum ModuleType
    {
        Unknown,
        ServiceContainer,
        Service,
        Driver,
        LateDriver
    }

    /// <summary>
    /// Marks an assembly as a service module: its name (as clients ask for it), GUID and kind.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ModuleAttribute : Attribute
    {
        public string Name { get; }
        public Guid Guid { get; }
        public ModuleType Type { get; }

        public ModuleAttribute(string name, string guid, ModuleType type)
        {
            Name = name;
            Guid = new Guid(guid);
            Type = type;
        }
    }

    /// <summary>
    /// Reads a module assembly: its ModuleAttribute, the classes that implement WCF contracts and
    /// the continual services. Loads the assembly into the current domain, so it is run in a
    /// domain that is unloaded afterwards.
    /// </summary>
    public class ModuleScanner : MarshalByRefObject
    {
        [Serializable]
        public sealed class ContractInfo
        {
            public Type InterfaceType { get; set; }
            public BindingBehavior? BindingBehavior { get; set; }
        }

        [Serializable]
        public sealed class ServiceInfo
        {
            public Type ClassType { get; set; }
            public List<ContractInfo> ContractInfoList { get; set; }
        }

        public string ModulePathName { get; private set; }
        public string ModuleName { get; private set; }
        public Guid ModuleGuid { get; private set; }
        public List<ServiceInfo> ServiceInfoList { get; } = new List<ServiceInfo>();
        public List<Type> ContinualServiceList { get; } = new List<Type>();

        public ModuleType Scan(string modulePathName)
        {
            Reset();
            ModulePathName = modulePathName;

            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(modulePathName);
            }
            catch (BadImageFormatException)
            {
                return ModuleType.Unknown;
            }

            ModuleAttribute moduleAttribute = assembly.GetCustomAttribute<ModuleAttribute>();
            if (moduleAttribute == null)
            {
                return ModuleType.Unknown;
            }

            ModuleName = moduleAttribute.Name;
            ModuleGuid = moduleAttribute.Guid;
            foreach (Type type in assembly.GetTypes().Where(type => type.IsClass && !type.IsAbstract && type.IsPublic))
            {
                List<ContractInfo> contractInfoList = type.GetInterfaces()
                    .Where(iface => iface.IsDefined(typeof(ServiceContractAttribute), false))
                    .Select(iface => new ContractInfo { InterfaceType = iface })
                    .ToList();
                if (contractInfoList.Count > 0)
                {
                    ServiceInfoList.Add(new ServiceInfo { ClassType = type, ContractInfoList = contractInfoList });
                }
                if (typeof(IContinual).IsAssignableFrom(type))
                {
                    ContinualServiceList.Add(type);
                }
            }

            return moduleAttribute.Type;
        }

        public void Reset()
        {
            ModulePathName = null;
            ModuleName = null;
            ModuleGuid = Guid.Empty;
            ServiceInfoList.Clear();
            ContinualServiceList.Clear();
        }
    }
}
