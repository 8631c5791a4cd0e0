using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Core.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    public static class ConfigureConfiguration
    {
        /// <summary>
        /// Binds ServiceCfg and CommonCfg to the service's registry keys; runs in every domain of
        /// the service.
        /// </summary>
        public static void Default()
        {
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new RegistryStorage(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Service")), true);
            ConfigManager.Configure(typeof(CommonCfg), new FirstReadLastWriteSelector(new RegistryStorage(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Common")), true);
        }
    }
}
