namespace Torritix.Obviria.UserSettings.Configuration.Constants
{
    public enum Manufacturer
    {
        Unknown,
        Torritix,
        Cyberel,
        OEM
    }

    public enum AutomationModes
    {
        Notify,
        Download,
        Apply,
        DetermineUpdates
    }

    /// <summary>
    /// Everyday is the automatic mode under the GUI's name: both mean the every-N-days event
    /// (ServiceCfg.UpdateScheduler.AutoUpdateIntervalDays).
    /// </summary>
    public enum ScheduleModeOption
    {
        Auto,
        Manual,
        Weekly,
        Monthly,
        Everyday = Auto
    }

    /// <summary>
    /// The values are the minutes to wait before a reboot; /configure -scheduledReboot takes them
    /// as numbers (0, 5, 15, 60).
    /// </summary>
    public enum RebootWaitOption
    {
        Disable = 0,
        Now = 5,
        Postpone = 15,
        DeferReboot = 60,
        Never = -1,
        DefaultTime = -2
    }

    public enum FilterApplicableModes
    {
        None,
        ErrorsOnly
    }
}
