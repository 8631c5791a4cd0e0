using System;
using System.IO;
using Torritix.Obviria.Configuration;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The service's own settings, kept in HKLM\SOFTWARE\TORRITIX\UpdateService\Service
    /// (ConfigureConfiguration). Clients that do not configure it read the defaults.
    /// </summary>
    public static class ServiceCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ServiceCfg));

        public static ConfigValue<bool> RegisterAllModulesUponStartup { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Folder of the module DLLs, relative to the service's executable.
        /// </summary>
        public static ConfigValue<string> ModulePath { get { return _ConfigHandler.Get("Modules"); } set { _ConfigHandler.Set(value); } }

        public static class ApplicationData
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ApplicationData));

            public static ConfigValue<string> FullPath
            {
                get { return _ConfigHandler.Get(() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService")); }
                set { _ConfigHandler.Set(value); }
            }

            public static string ServiceLogPathName => Path.Combine(FullPath, "Log", "Service.log");
            public static string ActivityLogPathName => Path.Combine(FullPath, "Log", "Activity.log");
        }

        public static class DemoMode
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DemoMode));

            public static ConfigValue<bool> IsEnabled { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
        }

        public static class Loader
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Loader));

            public static ConfigValue<TimeSpan> IdleTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
        }

        public static class ModuleContainer
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleContainer));

            public static ConfigValue<bool> ExposeEndpoint { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
        }

        public static class ModuleController
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleController));

            public static ConfigValue<bool> ExposeEndpoint { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
        }

        public static class Service
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Service));

            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromHours(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromHours(1)); } set { _ConfigHandler.Set(value); } }
        }

        public static class UpdateScheduler
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateScheduler));

            public static ConfigValue<string> SchedulerStorageFullPath
            {
                get { return _ConfigHandler.Get(() => Path.Combine(ApplicationData.FullPath, "Scheduler.xml")); }
                set { _ConfigHandler.Set(value); }
            }

            public static ConfigValue<int> AutoUpdateIntervalDays { get { return _ConfigHandler.Get(3); } set { _ConfigHandler.Set(value); } }
        }
    }
}
