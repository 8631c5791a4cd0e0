/*
 * Exposes the service's settings as static ConfigValue properties, grouped in nested classes. Each
 * nested class obtains a ConfigHandler for its own type. A getter returns the stored value or the
 * default passed to Get, and a setter writes through the same handler. Defaults passed as
 * delegates can depend on other settings, such as ApplicationData.FullPath or the domain's base
 * directory. PendingNotification is kept as JSON text and converted on each access, and the two
 * log path names are derived rather than stored.
 */
using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Notifications;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// The service's own settings, kept in HKLM\SOFTWARE\TORRITIX\UpdateService\Service
    /// (ConfigureConfiguration). Clients that do not configure it read the defaults.
    /// </summary>
    public static class ServiceCfg
    {
        /// <summary>
        /// Handler for the outer class only; each nested class gets its own, so settings with the
        /// same name in different groups do not collide.
        /// </summary>
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ServiceCfg));

        public static ConfigValue<bool> RegisterAllModulesUponStartup { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Folder of the module DLLs, relative to the service's executable.
        /// </summary>
        public static ConfigValue<string> ModulePath { get { return _ConfigHandler.Get("Modules"); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Folder of the service's programs (the inventory collector); the service's own folder by
        /// default.
        /// </summary>
        public static ConfigValue<string> InstallPath { get { return _ConfigHandler.Get(() => AppDomain.CurrentDomain.BaseDirectory); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Cab of the demo update packages used in demo mode.
        /// </summary>
        public static ConfigValue<string> DemoModeResourceLocation { get { return _ConfigHandler.Get(default(string)); } set { _ConfigHandler.Set(value); } }

        public static ConfigValue<bool> DisableHostCheck { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<bool> DisableProxyCheck { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Every path below defaults to a location under FullPath, so changing FullPath moves Log,
        /// Temp, UpdatePackage and, through UpdateScheduler, Scheduler.xml, unless those settings
        /// are stored separately.
        /// </summary>
        public static class ApplicationData
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ApplicationData));

            public static ConfigValue<string> FullPath
            {
                // The default is the common application data folder plus Torritix\UpdateService,
                // typically C:\ProgramData\Torritix\UpdateService on Windows.
                get { return _ConfigHandler.Get(() => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService")); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// These are not settings: each read combines the current FullPath with Log, so a
            /// FullPath of C:\Data gives C:\Data\Log\Service.log and C:\Data\Log\Activity.log.
            /// </summary>
            public static string ServiceLogPathName => Path.Combine(FullPath, "Log", "Service.log");
            public static string ActivityLogPathName => Path.Combine(FullPath, "Log", "Activity.log");

            /// <summary>
            /// A stored TempPath replaces the default and no longer follows FullPath.
            /// </summary>
            public static ConfigValue<string> TempPath { get { return _ConfigHandler.Get(() => Path.Combine(FullPath, "Temp")); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// The update packages write their logs to its "log" folder.
            /// </summary>
            public static ConfigValue<string> UpdatePackageLogPath { get { return _ConfigHandler.Get(() => Path.Combine(FullPath, "UpdatePackage")); } set { _ConfigHandler.Set(value); } }
        }

        public static class Applicability
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Applicability));

            /// <summary>
            /// How long a scan's applicable updates are reused.
            /// </summary>
            public static ConfigValue<TimeSpan> CacheTimeoutPeriod { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(5)); } set { _ConfigHandler.Set(value); } }
        }

        public static class DemoMode
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DemoMode));

            public static ConfigValue<bool> IsEnabled { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
        }

        public static class PrecedenceDemoMode
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(PrecedenceDemoMode));

            /// <summary>
            /// A precedence catalog XML file used in place of the downloaded one.
            /// </summary>
            public static ConfigValue<string> PrecedenceCatalogFile { get { return _ConfigHandler.Get(default(string)); } set { _ConfigHandler.Set(value); } }
        }

        public static class Eventing
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Eventing));

            /// <summary>
            /// JSON of the last BIOS update (BiosUpdatedInfo).
            /// </summary>
            public static ConfigValue<string> BiosUpdatedInfo { get { return _ConfigHandler.Get(default(string)); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// The telemetry ring of this machine; -1 until one is assigned.
            /// </summary>
            public static ConfigValue<int> RingId { get { return _ConfigHandler.Get(-1); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// JSON list of the client applications that were seen (ApplicationInfo).
            /// </summary>
            public static ConfigValue<string> ClientApps { get { return _ConfigHandler.Get(default(string)); } set { _ConfigHandler.Set(value); } }
        }

        /// <summary>
        /// IdleTimeout is a plain stored TimeSpan with a 10-minute default; nothing here derives it
        /// from the endpoint timeouts.
        /// </summary>
        public static class Loader
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Loader));

            public static ConfigValue<TimeSpan> IdleTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
        }

        /// <summary>
        /// Named like the ModuleContainer endpoint of BindingEndpointFactory; its receive timeout
        /// defaults to ten times its open, close and send timeouts.
        /// </summary>
        public static class ModuleContainer
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleContainer));

            public static ConfigValue<bool> ExposeEndpoint { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
        }

        /// <summary>
        /// The same settings and defaults as ModuleContainer, but read through a separate handler,
        /// so one endpoint's values can be changed without affecting the other.
        /// </summary>
        public static class ModuleController
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ModuleController));

            public static ConfigValue<bool> ExposeEndpoint { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(10)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
        }

        /// <summary>
        /// The same timeout names as the module endpoints, but ReceiveTimeout and SendTimeout
        /// default to one hour, compared with 10 minutes and 1 minute there.
        /// </summary>
        public static class Service
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Service));

            public static ConfigValue<TimeSpan> OpenTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> CloseTimeout { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> ReceiveTimeout { get { return _ConfigHandler.Get(TimeSpan.FromHours(1)); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<TimeSpan> SendTimeout { get { return _ConfigHandler.Get(TimeSpan.FromHours(1)); } set { _ConfigHandler.Set(value); } }
        }

        public static class Settings
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Settings));

            /// <summary>
            /// Days a new release waits before it is offered to "Torritix Update"; -1 until the
            /// machine's rollout ring is drawn (0 no delay, else the delay).
            /// </summary>
            public static ConfigValue<int> InstallDelayInDays { get { return _ConfigHandler.Get(-1); } set { _ConfigHandler.Set(value); } }
        }

        /// <summary>
        /// The scheduler's storage file lies outside this class's own values: its default comes
        /// from ApplicationData.FullPath.
        /// </summary>
        public static class UpdateScheduler
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateScheduler));

            public static ConfigValue<string> SchedulerStorageFullPath
            {
                // With FullPath C:\Data and nothing stored here, the default is
                // C:\Data\Scheduler.xml; the default is taken from FullPath when the value is
                // read.
                get { return _ConfigHandler.Get(() => Path.Combine(ApplicationData.FullPath, "Scheduler.xml")); }
                set { _ConfigHandler.Set(value); }
            }

            /// <summary>
            /// The interval is counted in whole days, with 3 when nothing is stored.
            /// </summary>
            public static ConfigValue<int> AutoUpdateIntervalDays { get { return _ConfigHandler.Get(3); } set { _ConfigHandler.Set(value); } }

            public static ConfigValue<AutoUpdateState> CurrentUpdateState { get { return _ConfigHandler.Get(AutoUpdateState.Idle); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// JSON of the updates that wait for a reboot or a self-update (PendingInstallUpdatesData);
            /// empty when there are none.
            /// </summary>
            public static ConfigValue<string> PendingInstallPackages { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }

            public static ConfigValue<TimeSpan> PendingInstallStartDelay { get { return _ConfigHandler.Get(TimeSpan.FromMinutes(1)); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// The default is a null array, not an empty one, so a reader sees null until something
            /// is stored.
            /// </summary>
            public static ConfigValue<string[]> SelfUpdateInstalledReleaseIdArray { get { return _ConfigHandler.Get(default(string[])); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// The notification last shown to the user, kept as JSON.
            /// </summary>
            public static PendingNotification PendingNotification
            {
                // Reads the raw text and hands it to FromJson, which gives null for null or empty
                // text; the type is qualified by namespace because this property is itself named
                // PendingNotification.
                get { return Notifications.PendingNotification.FromJson(_ConfigHandler.Get(default(string))); }
                // Setting null stores null text, which reads back as null; any other value is
                // serialized again on each set.
                set { _ConfigHandler.Set<string>(value?.ToJson()); }
            }
        }
    }
}
