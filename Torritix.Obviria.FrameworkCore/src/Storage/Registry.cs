using System;
using Microsoft.Win32;

namespace Torritix.Obviria.FrameworkCore.Storage
{
    /// <summary>
    /// Registry values addressed by one composite path: root key, subkeys and value name, for
    /// example "HKLM\SOFTWARE\Vendor\Key\Value" (the root may also be "HKEY_LOCAL_MACHINE").
    /// </summary>
    public static class Registry
    {
        /// <summary>
        /// The value, or defaultValue when the key or the value does not exist.
        /// </summary>
        public static object GetValue(string compositePath, object defaultValue)
        {
            Split(compositePath, out RegistryKey rootKey, out string subKeyName, out string valueName);
            using (RegistryKey key = rootKey.OpenSubKey(subKeyName))
            {
                return key == null ? defaultValue : key.GetValue(valueName, defaultValue);
            }
        }

        /// <summary>
        /// Writes the value, creating the missing keys on the way.
        /// </summary>
        public static void SetValue(string compositePath, object value, RegistryValueKind valueKind)
        {
            Split(compositePath, out RegistryKey rootKey, out string subKeyName, out string valueName);
            using (RegistryKey key = rootKey.CreateSubKey(subKeyName))
            {
                key.SetValue(valueName, value, valueKind);
            }
        }

        /// <summary>
        /// Deletes the value; a missing key or value is not an error.
        /// </summary>
        public static void DeleteValue(string compositePath)
        {
            Split(compositePath, out RegistryKey rootKey, out string subKeyName, out string valueName);
            using (RegistryKey key = rootKey.OpenSubKey(subKeyName, true))
            {
                key?.DeleteValue(valueName, false);
            }
        }

        private static void Split(string compositePath, out RegistryKey rootKey, out string subKeyName, out string valueName)
        {
            int rootEnd = compositePath.IndexOf('\\');
            int valueStart = compositePath.LastIndexOf('\\');
            if (rootEnd < 0 || valueStart == rootEnd)
            {
                throw new ArgumentException(string.Format("'{0}' is not a root\\key\\value path", compositePath), nameof(compositePath));
            }
            switch (compositePath.Substring(0, rootEnd).ToUpperInvariant())
            {
                case "HKLM":
                case "HKEY_LOCAL_MACHINE":
                    rootKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unsupported root key in '{0}'", compositePath), nameof(compositePath));
            }
            subKeyName = compositePath.Substring(rootEnd + 1, valueStart - rootEnd - 1);
            valueName = compositePath.Substring(valueStart + 1);
        }
    }
}
