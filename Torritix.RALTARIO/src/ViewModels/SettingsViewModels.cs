namespace Torritix.RALTARIO.ViewModels
{
    /// <summary>
    /// The settings view models, by class name: SettingsViewModelBase parses a view model's type
    /// name to find the Settings class it saves to. The first value is also what a name that does
    /// not parse gives, so it must save nothing.
    /// </summary>
    public enum SettingsViewModels
    {
        SettingsViewModel,
        ProxySettingsViewModel,
        AdvancedDriverRestoreSettingsViewModel,
        DownloadLocationSettingsViewModel,
        SourceLocationSettingsViewModel,
        BIOSSettingsViewModel,
        UserConsentViewModel,
        ScheduleTabViewModel,
        FilterSettingsViewModel,

        /// <summary>
        /// The class name of the update filter view model (the locator calls it FilterSettingsViewModel).
        /// </summary>
        UpdateFilterTabViewModel = FilterSettingsViewModel
    }
}
