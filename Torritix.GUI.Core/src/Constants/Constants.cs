namespace Torritix.GUI.Core.Constants
{
    public enum DownloadStatusValue
    {
        Success,
        Failed
    }
}

namespace Torritix.GUI.Core.Constants
{
    /// <summary>
    /// What the update view is doing. The view models name one step in two ways (the Base
    /// classes by operation, the Concrete ones by service stage); both names of a step share its
    /// value, so that a stage set by one is recognised by the other.
    /// </summary>
    public enum ActivityState
    {
        NoActivity,
        Idle,
        initial,

        CheckForUpdatesExtendedInventoryCollectorUpdate,
        RunningCommand = CheckForUpdatesExtendedInventoryCollectorUpdate,
        CheckForUpdatesScanSystem,
        ScanningSystem = CheckForUpdatesScanSystem,
        CheckForUpdatesDetermineUpdates,
        DeterminingUpdates = CheckForUpdatesDetermineUpdates,
        determineSuccess = CheckForUpdatesDetermineUpdates,

        InstallUpdatesDownload,
        DownLoadingUpdates = InstallUpdatesDownload,
        InstallUpdatesDependencyInstall,
        PreparingInstall = InstallUpdatesDependencyInstall,
        InstallUpdatesBIOSInstall,
        Scanning = InstallUpdatesBIOSInstall,
        InstallUpdatesInstall,
        InstallingUpdates = InstallUpdatesInstall,

        RestoreScanSystem,
        RestoreDetermineCab,
        RestoreDownloadCab,
        RestoreVerifyCab,
        Verifying = RestoreVerifyCab,
        RestoreExtractCab,
        Extracting = RestoreExtractCab,
        RestoreApplyDrivers
    }

    /// <summary>
    /// How an operation ended; the Base and Concrete names of one outcome share its value.
    /// </summary>
    public enum FinishStatus
    {
        Successful,
        Completed = Successful,
        Error,
        Failed = Error,
        Canceled,
        Cancelled = Canceled,
        NetworkError,
        NetBlockingIssue = NetworkError,
        ModelNotSupported,
        OsNotFound,
        NoUpdateReferencesCab
    }

    /// <summary>
    /// The update view's State names. Those before SystemRestart are resting states in which a
    /// notification may start a new check; from SystemRestart on, an operation runs or has a
    /// result newer than the notification.
    /// </summary>
    public enum GUIVisualState
    {
        Welcome,
        Maintenance_Check_Error,
        Maintenance_Check_ModelNotSupported,
        Maintenance_Check_NoAvailableUpdates,
        Maintenance_Check_AllUpdatesHidden,
        Maintenance_Check_AvailableUpdates,
        Maintenance_Update_Error,
        Maintenance_Update_Downloads_TotalFail,
        Restore_Error,
        Restore_Downloading_Fail,
        Blocking_Finished,
        SystemRestart,
        Blocking_On_Another_Operation_In_Progress,
        Maintenance_Check_InvColUpdate,
        Maintenance_Check_Scanning,
        Maintenance_Check_DeterminingUpdates,
        Maintenance_Update_Downloading,
        Maintenance_Update_DownloadsReady,
        Maintenance_Update_Downloads_PartialFail,
        Maintenance_Update_Installing,
        Maintenance_Update_Complete,
        Maintenance_Update_CompleteWithRestart,
        Last_Update_Requires_Restart,
        Restore_Check_InvColUpdate,
        Restore_Scanning,
        Restore_DetermineCabFile,
        Restore_Downloading,
        Restore_Verify,
        Restore_Extracting,
        Restore_Installing,
        Restore_Complete,
        Restore_CompleteWithRestart
    }

    public enum ApplicationErrorType
    {
        None,
        Default,
        Unknown,
        UnknownError,
        FatalError,
        GUIError,
        ErrorGettingUpdates,
        SCAN_GENERIC
    }

    /// <summary>
    /// The programs that share this library; the name is also their assembly name in pack URIs.
    /// </summary>
    public enum ApplicationEdition
    {
        TorritixCommandUpdate,
        TorritixUpdate
    }

    /// <summary>
    /// Level names of the activity log entries. The service writes the user-facing activity
    /// entries at level Normal (its CustomLevel.Normal), which is what the activity log lists.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Normal,
        Information,
        Fatal
    }

    /// <summary>
    /// Exit codes of the program after an unattended check; those that the command line program
    /// also has keep its numbers (ScanNoAvailableUpdatesError, ScanUnableToDetermineUpdatesError,
    /// UnsupportedModelError).
    /// </summary>
    public enum ReturnCodes
    {
        NoUpdatesToInstall = 500,
        CheckForUpdatesError = 501,
        ModelNotSupported = 7,
        InvalidSandboxDir = 504
    }

    public enum VerifyDriverLibraryResult
    {
        Success,
        StaleSystem,
        SystemNotFound,
        CatalogNotFound
    }

    public enum DetermineSystemDriverLibraryResult
    {
        Success,
        OsNotFound,
        OsNotSupported,
        SystemNotFound
    }

    public enum SettingsTab
    {
        General,
        OnlineAlertSettingsTab,
        UpdateFilter
    }

    /// <summary>
    /// The Win32_SystemEnclosure ChassisTypes values that the side bar tells apart.
    /// </summary>
    public enum SystemChassisType
    {
        Mini_tower = 6,
        Tower = 7,
        Notebook = 10,
        Docking_Station = 12,
        All_in_One = 13,
        Sealed_case_PC = 24,
        Convertible = 31,
        IoT_Gateway_Device = 33
    }

    public enum SystemType
    {
        Other,
        Desktop,
        Notebook,
        Tablet,
        Dock
    }

    /// <summary>
    /// Update urgency, most urgent first (lists sort by value).
    /// </summary>
    public enum ComponentUrgencyType
    {
        Critical,
        Recommended,
        Optional
    }

    public enum ComponentUpdateType
    {
        Application,
        Bios,
        Driver,
        Firmware,
        Utility,
        Other,
        Unknown
    }

    /// <summary>
    /// Activity log ranges; the value is the number of days.
    /// </summary>
    public enum LogDateRangeOption
    {
        OneWeek = 7,
        TwoWeeks = 14,
        OneMonth = 30,
        ThreeMonths = 90,
        OneYear = 365
    }

    public enum ScanExitStates
    {
        Unknown,
        Error
    }

    public enum InfDriversInstallProgress
    {
        RestorePoint,
        InstallDrivers
    }

    public enum DriverUpdateState
    {
        Updating,
        UpdateSucceeded,
        RebootRequred,
        UpdatePreReqInstalledBySoftwareComponent
    }

    public enum CreateSandboxDirectoryResult
    {
        Success,
        RevertedToDefault,
        Unrecoverable
    }

    public enum LogDataProcess
    {
        AdvDrvRestore
    }
}
