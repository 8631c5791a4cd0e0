using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;

namespace Torritix.Obviria.UserSettings.Configuration
{
    public static class ConfigureUserSettings
    {
        /// <summary>
        /// Binds Settings to the local registry; used by the service and in each module domain.
        /// </summary>
        public static void Default()
        {
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(new ConfigStorage[] { new RegistryStorage(SettingsStorage.SETTINGS_KEY) }), true);
        }
    }
}
