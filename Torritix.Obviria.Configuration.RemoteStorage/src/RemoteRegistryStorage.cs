/*
 * Reads, writes and deletes registry values through an IRegistry service instead of the local
 * registry, using a factory taken from a pool under "Storage.Principal". Each operation creates
 * its own service handle and disposes it when that call ends, so no handle is held between calls.
 */
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Storage;

namespace Torritix.Obviria.Configuration.RemoteStorage
{
    public sealed class RemoteRegistryStorage : RegistryStorageBase
    {
        private readonly IServiceFactory _ServiceFactory;


        public RemoteRegistryStorage(string rootKey) : base(rootKey)
        {
            // The factory is fetched once per instance and reused by every operation below.
            this._ServiceFactory = ServiceFactoryPool.Get("Storage.Principal");
        }

        #region RegistryStorageBase Members

        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            using (_ServiceFactory.Create(out IRegistry registry))
            {
                return registry.GetValue(compositePath, defaultValue);
            }
        }

        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            using (_ServiceFactory.Create(out IRegistry registry))
            {
                // The enum cast converts by underlying integer value, so each
                // LocalRegistryValueKind member maps to the RegistryValueKind member with the same
                // number.
                registry.SetValue(compositePath, value, (Microsoft.Win32.RegistryValueKind)valueType);
            }
        }

        protected override void DeleteRegistryValue(string compositePath)
        {
            using (_ServiceFactory.Create(out IRegistry registry))
            {
                registry.DeleteValue(compositePath);
            }
        }

        #endregion
    }
}
