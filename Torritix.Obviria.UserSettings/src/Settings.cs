/*
 * Declares the user's settings as a tree of static classes, each with its own ConfigHandler looked
 * up from ConfigManager by that class's type. Each getter asks its handler for the stored value
 * and passes the value to use when none is stored; each setter hands the new value to the same
 * handler. Which storage the handlers reach depends on how ConfigManager was configured for
 * Settings, for example the registry binding in ConfigureUserSettings. The fixed folder paths are
 * not settings: they are recomputed on each read and cannot be changed through a handler.
 */
using System;
using System.IO;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.Obviria.UserSettings.Configuration
{
    /// <summary>
    /// The user's settings, shared by the service and its clients. The service keeps them in the
    /// registry (ConfigureUserSettings); the clients reach the same keys through the service
    /// (SettingsStorage.RemoteSettingsRegistryStorage).
    /// </summary>
    public static class Settings
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Settings));

        public static class General
        {
            /// <summary>
            /// Every property in this class goes through this handler, keyed by General rather than
            /// by the root Settings type.
            /// </summary>
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(General));

            /// <summary>
            /// An empty or blank value means no custom download folder; see IsCustomDownloadPath.
            /// </summary>
            public static ConfigValue<string> DownloadPath { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// The fallback is a new empty array on each read, so with nothing stored the caller
            /// gets zero catalog paths, not null.
            /// </summary>
            public static ConfigValue<string[]> CatalogsPath { get { return _ConfigHandler.Get(new string[0]); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<string> BIOSPassword { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<string> BIOSEncryptionKey { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<bool> SuspendBitLocker { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<bool> UserConsent { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<bool> TestMode { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }

            /// <summary>
            /// The folders below are fixed, under the machine's common application data.
            /// </summary>
            private static string CommonDataPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService");
            /// <summary>
            /// A blank DownloadPath, for example "   ", counts as not custom and falls back to the
            /// Downloads folder under the common data path. The cast reads the stored string out of
            /// the ConfigValue.
            /// </summary>
            public static string ServiceUniqueDownloadPath => IsCustomDownloadPath() ? (string)DownloadPath : Path.Combine(CommonDataPath, "Downloads");
            public static string PluginDownloadPath => Path.Combine(CommonDataPath, "Plugins");
            /// <summary>
            /// Like the two paths beside it, this is fixed under the common data path and ignores
            /// every stored setting.
            /// </summary>
            public static string TelemetryHoldingDirectory => Path.Combine(CommonDataPath, "Telemetry");
            public static string ClientLogPathName => Path.Combine(CommonDataPath, "Log", "Client.log");

            public static bool IsCustomDownloadPath()
            {
                // The ConfigValue is tested as a string, and whitespace-only counts as unset, so
                // this agrees with the fallback used by ServiceUniqueDownloadPath.
                return !string.IsNullOrWhiteSpace(DownloadPath);
            }

            public static class CustomProxySettings
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(CustomProxySettings));

                /// <summary>
                /// With nothing stored this reads true, while UseAuthentication reads false.
                /// </summary>
                public static ConfigValue<bool> UseDefaultProxy { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<string> Server { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
                /// <summary>
                /// Nullable, so the default reads as no port at all rather than 0.
                /// </summary>
                public static ConfigValue<int?> Port { get { return _ConfigHandler.Get(default(int?)); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> UseAuthentication { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }

                public static class ProxyAuthentication
                {
                    private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(ProxyAuthentication));

                    public static ConfigValue<string> UserName { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
                    public static ConfigValue<string> Password { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
                    public static ConfigValue<string> Domain { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
                }
            }
        }

        public static class AdvancedDriverRestore
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(AdvancedDriverRestore));

            /// <summary>
            /// The three values in this class default to enabled, an empty cab path and true for
            /// the source flag.
            /// </summary>
            public static ConfigValue<bool> IsAdvancedDriverRestoreEnabled { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<string> CabPath { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
            public static ConfigValue<bool> IsCabSourceTorritix { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
        }

        public static class Schedule
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(Schedule));

            public static ConfigValue<AutomationModes> AutomationMode { get { return _ConfigHandler.Get(AutomationModes.Notify); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// Everyday has the same value as Auto, so storing Everyday reads back as Auto.
            /// </summary>
            public static ConfigValue<ScheduleModeOption> ScheduleMode { get { return _ConfigHandler.Get(ScheduleModeOption.Auto); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// The fallback is computed on each read as 12:00 of the day it is read. With nothing
            /// stored, the time of day stays the same but the date moves with each day.
            /// </summary>
            public static ConfigValue<DateTime> Time { get { return _ConfigHandler.Get(DateTime.Today.AddHours(12)); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// The type is fully qualified because inside this class the simple name DayOfWeek
            /// refers to this property.
            /// </summary>
            public static ConfigValue<DayOfWeek> DayOfWeek { get { return _ConfigHandler.Get(System.DayOfWeek.Monday); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// Kept as a string, with "1" as the fallback rather than a number.
            /// </summary>
            public static ConfigValue<string> DayOfMonth { get { return _ConfigHandler.Get("1"); } set { _ConfigHandler.Set(value); } }
            /// <summary>
            /// DefaultTime has the value -2, so the fallback is not a number of minutes the way 0,
            /// 5, 15 or 60 are.
            /// </summary>
            public static ConfigValue<RebootWaitOption> RebootWait { get { return _ConfigHandler.Get(RebootWaitOption.DefaultTime); } set { _ConfigHandler.Set(value); } }
        }

        public static class UpdateFilter
        {
            private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateFilter));

            /// <summary>
            /// The fallback None applies no error-only filtering.
            /// </summary>
            public static ConfigValue<FilterApplicableModes> FilterApplicableMode { get { return _ConfigHandler.Get(FilterApplicableModes.None); } set { _ConfigHandler.Set(value); } }

            public static class UpdateType
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(UpdateType));

                /// <summary>
                /// Every selection in this class and in the two that follow falls back to true, so
                /// with nothing stored all update types, levels and device categories are selected.
                /// </summary>
                public static ConfigValue<bool> IsBiosSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsDriverSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsApplicationSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsFirmwareSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsUtilitySelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsUpdateTypeOtherSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            }

            public static class RecommendedLevel
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(RecommendedLevel));

                public static ConfigValue<bool> IsCriticalUpdatesSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsRecommendedUpdatesSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsOptionalUpdatesSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            }

            public static class DeviceCategory
            {
                private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DeviceCategory));

                public static ConfigValue<bool> IsAudioSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsChipsetSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsInputSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsNetworkSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsStorageSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsVideoSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
                public static ConfigValue<bool> IsDeviceCategoryOtherSelected { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
            }
        }
    }
}
