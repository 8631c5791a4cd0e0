using System;
using System.ComponentModel;
using Torritix.Obviria.Configuration;

namespace Torritix.App.Core.Configuration
{
    /// <summary>
    /// The client programs' own preferences (DCUCfg.xml, then the service's registry key
    /// ...\Clients\CommandUpdate\Preferences\Cfg), shared by the command line and the GUI.
    /// </summary>
    public static class DCUCfg
    {
        private static readonly ConfigHandler _ConfigHandler = ConfigManager.GetHandler(typeof(DCUCfg));

        /// <summary>
        /// The last boot time at which a reboot was still needed; empty when none is pending.
        /// </summary>
        public static ConfigValue<string> RequiredRebootPending { get { return _ConfigHandler.Get(string.Empty); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<bool> ChainedUpdateAndRebootRequired { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<bool> LockSettings { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<bool> ShowSetupPopup { get { return _ConfigHandler.Get(true); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<TimeSpan> StartupDelay { get { return _ConfigHandler.Get(TimeSpan.Zero); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<string> TorritixCommandURL { get { return _ConfigHandler.Get("https://www.torritix.com/support/command-update"); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<string> MyDocumentsPath { get { return _ConfigHandler.Get(() => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<string[]> ImportedKeyArray { get { return _ConfigHandler.Get(new string[0]); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<string> ActivityLogSortColumn { get { return _ConfigHandler.Get("Date"); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<ListSortDirection> ActivityLogSortDirection { get { return _ConfigHandler.Get(ListSortDirection.Descending); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<bool> UseMockViewModel { get { return _ConfigHandler.Get(false); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// The GUI's start state, a System.Windows.WindowState name (Normal, Minimized, Maximized);
        /// kept as text so that this class needs no WPF (the command line reads it under Mono).
        /// </summary>
        public static ConfigValue<string> DefaultWindowState { get { return _ConfigHandler.Get("Normal"); } set { _ConfigHandler.Set(value); } }

        /// <summary>
        /// Feedback page; {0} language id, {1} version, {2} model, {3} service tag, {4} BIOS, {5} OS,
        /// {6} UI culture.
        /// </summary>
        public static ConfigValue<string> FeedbackURL { get { return _ConfigHandler.Get("https://www.torritix.com/support/command-update/feedback?lang={0}&version={1}&model={2}&tag={3}&bios={4}&os={5}&culture={6}"); } set { _ConfigHandler.Set(value); } }
        public static ConfigValue<int> ActivityLogDateRangeValue { get { return _ConfigHandler.Get(30); } set { _ConfigHandler.Set(value); } }
    }
}
