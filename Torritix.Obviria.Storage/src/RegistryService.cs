/*
 * Exposes the registry helper as the IRegistry WCF contract. The assembly attribute marks this as
 * the Service-kind module "Storage.Principal", and its scan finds RegistryService through its
 * ServiceContract interface.
 */
using System.ServiceModel;
using Microsoft.Win32;
using Torritix.Obviria.ServiceShell.Core;

[assembly: Module("Storage.Principal", "6c1f1d0e-52a4-4f3e-9a43-4d8f0c2b7e11", ModuleType.Service)]

namespace Torritix.Obviria.Storage
{
    /// <summary>
    /// The "Storage.Principal" module's registry service: the machine's registry, as the service
    /// sees it.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public sealed class RegistryService : IRegistry
    {
        /// <summary>
        /// Each operation forwards unchanged to FrameworkCore.Storage.Registry in the service's
        /// process; exceptions return to the client as fault details.
        /// </summary>
        public object GetValue(string compositePath, object defaultValue)
        {
            return FrameworkCore.Storage.Registry.GetValue(compositePath, defaultValue);
        }

        public void SetValue(string compositePath, object value, RegistryValueKind valueKind)
        {
            FrameworkCore.Storage.Registry.SetValue(compositePath, value, valueKind);
        }

        public void DeleteValue(string compositePath)
        {
            FrameworkCore.Storage.Registry.DeleteValue(compositePath);
        }
    }
}
