using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// Where Settings are kept: one registry key, read and written directly by the service and
    /// through the service by its clients.
    /// </summary>
    public static class SettingsStorage
    {
        internal const string SETTINGS_KEY = @"HKLM\SOFTWARE\TORRITIX\UpdateService\Settings";

        private static ConfigStorage _RemoteSettingsRegistryStorage;

        public static ConfigStorage RemoteSettingsRegistryStorage
        {
            get { return _RemoteSettingsRegistryStorage ?? (_RemoteSettingsRegistryStorage = new RemoteRegistryStorage(SETTINGS_KEY)); }
        }
    }
}
