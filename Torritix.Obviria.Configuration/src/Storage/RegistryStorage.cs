using System;
using System.IO;
using System.Security;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore.Storage;
using Microsoft.Win32;

namespace Torritix.Obviria.Configuration.Storage
{
    /// <summary>
    /// Binds RegistryStorageBase to the FrameworkCore Registry helper, which takes composite paths
    /// of root key, subkeys and value name.
    /// </summary>
    public sealed class RegistryStorage : RegistryStorageBase
    {
        /// <summary>
        /// Local Machine root key shorthand
        /// </summary>
        private const string HKLM = "HKLM";
        /// <summary>
        /// Software key name
        /// </summary>
        private const string SOFTWARE = "SOFTWARE";

        static RegistryStorage()
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="RegistryStorage" /> class.
        /// </summary>
        /// <param name="rootKey">The path to the root registry key</param>
        public RegistryStorage(string rootKey) : base(rootKey) { }

        /// <summary>
        /// Creates service registry keys if it does not exist.
        /// </summary>
        /// <param name="keyPath">The registry key path.</param>
        public static void CreateServiceRegistryKeys(string keyPath)
        {
            // Declared outside the try block so that finally can dispose whichever key handle is
            // currently open.
            RegistryKey rKey = null;

            try
            {
                // The path must look like HKLM\SOFTWARE\a\b. Any other root, or fewer than three
                // segments, is silently ignored. This split uses DirectorySeparatorChar, which is
                // a backslash on Windows.
                var keyNames = keyPath.Split(Path.DirectorySeparatorChar);
                if (keyNames.Length < 3 || !HKLM.Equals(keyNames[0]) || !SOFTWARE.Equals(keyNames[1]))
                {
                    return;
                }

                // Opening for write requires write access to HKLM\SOFTWARE. If access is denied,
                // the exception is swallowed below and nothing is created.
                rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(SOFTWARE, true);

                for (var i = 2; i < keyNames.Length; i++)
                {
                    // CreateSubKey opens the key if it already exists, so repeated calls are
                    // harmless. Each parent handle is released as soon as the child is open.
                    var cKey = rKey.CreateSubKey(keyNames[i], RegistryKeyPermissionCheck.ReadWriteSubTree);
                    rKey.Dispose();
                    rKey = cKey;
                }
            }
            catch (Exception)
            {
                // Suppress any exception
            }
            finally
            {
                if (rKey != null)
                {
                    rKey.Dispose();
                }
            }
        }

        /// <summary>
        /// The default value is returned when the value is absent. The base class relies on this to
        /// detect a missing setting.
        /// </summary>
        protected override object GetRegistryValue(string compositePath, object defaultValue)
        {
            return Torritix.Obviria.FrameworkCore.Storage.Registry.GetValue(compositePath, defaultValue);
        }

        protected override void SetRegistryValue(string compositePath, object value, LocalRegistryValueKind valueType)
        {
            // The local enum values equal the RegistryValueKind numbers, so the cast keeps their
            // meaning.
            Torritix.Obviria.FrameworkCore.Storage.Registry.SetValue(compositePath, value, (RegistryValueKind)valueType);
        }

        protected override void DeleteRegistryValue(string compositePath)
        {
            Torritix.Obviria.FrameworkCore.Storage.Registry.DeleteValue(compositePath);
        }
    }
}
