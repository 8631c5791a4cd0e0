using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Where the WMI wrappers read the machine from.
    /// </summary>
    public interface IManagementProvider
    {
        IEnumerable<IManagementInstance> GetInstances(string scope, string className);

        /// <summary>
        /// The class itself, to call its static methods on.
        /// </summary>
        IManagementInstance GetClass(string scope, string className);
    }

    /// <summary>
    /// One instance (or class) with its property values as WMI gives them.
    /// </summary>
    public interface IManagementInstance
    {
        /// <summary>
        /// The property's value; null when it is not set.
        /// </summary>
        object this[string propertyName] { get; }

        /// <summary>
        /// Calls the method with named in-parameters; returns its out-parameters and ReturnValue.
        /// </summary>
        IDictionary<string, object> InvokeMethod(string methodName, IDictionary<string, object> inParameters);
    }

    /// <summary>
    /// The seam between the wrappers and the machine: WMI (System.Management) on Windows. WMI does
    /// not exist elsewhere, so there the device stand-in (stubs/device) is loaded by its name.
    /// </summary>
    public static class ManagementProvider
    {
        private const string _StandInTypeName = "Torritix.Stubs.Device.SimulatedDevice, Torritix.Stubs.Device";
        private static readonly Lazy<IManagementProvider> _Current = new Lazy<IManagementProvider>(Create);

        public static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        public static IManagementProvider Current
        {
            get { return _Current.Value; }
        }

        private static IManagementProvider Create()
        {
            return IsWindows ? new WmiProvider() : (IManagementProvider)Activator.CreateInstance(Type.GetType(_StandInTypeName, true));
        }

        private sealed class WmiProvider : IManagementProvider
        {
            public IEnumerable<IManagementInstance> GetInstances(string scope, string className)
            {
                using (ManagementClass managementClass = Open(scope, className))
                {
                    return managementClass.GetInstances().Cast<ManagementObject>().Select(instance => new WmiInstance(instance)).ToList();
                }
            }

            public IManagementInstance GetClass(string scope, string className)
            {
                return new WmiInstance(Open(scope, className));
            }

            private static ManagementClass Open(string scope, string className)
            {
                // Privileges are enabled so that methods such as Reboot may run.
                var managementScope = new ManagementScope(scope, new ConnectionOptions { EnablePrivileges = true });
                return new ManagementClass(managementScope, new ManagementPath(className), null);
            }
        }

        private sealed class WmiInstance : IManagementInstance
        {
            private readonly ManagementObject _Object;

            public WmiInstance(ManagementObject managementObject)
            {
                _Object = managementObject;
            }

            public object this[string propertyName]
            {
                get { return _Object[propertyName]; }
            }

            public IDictionary<string, object> InvokeMethod(string methodName, IDictionary<string, object> inParameters)
            {
                ManagementBaseObject parameters = inParameters.Count == 0 ? null : _Object.GetMethodParameters(methodName);
                foreach (KeyValuePair<string, object> parameter in inParameters)
                {
                    parameters[parameter.Key] = parameter.Value;
                }
                ManagementBaseObject result = _Object.InvokeMethod(methodName, parameters, null);
                return result.Properties.Cast<PropertyData>().ToDictionary(property => property.Name, property => property.Value);
            }
        }
    }
}
