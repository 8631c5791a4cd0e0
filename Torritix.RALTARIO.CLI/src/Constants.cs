/*
 * Declares the process exit codes, a shared network error message and the contract for console
 * process forms. The return codes are grouped by numeric range: 0 to 8 for general outcomes, the
 * 100s for argument parsing, the 500s for scanning, the 1000s for applying updates, 1505 for
 * exporting settings, the 2000s for driver installation, the 2500s for encryption and the 3000s
 * for the service.
 */
namespace Torritix.RALTARIO.CLI {
    /// <summary>
    /// Defines the system return codes.
    /// </summary>
    public enum ReturnCodes : int {
        Normal = 0,
        /// <summary>
        /// RebootRequired is nonzero, yet unlike the codes below it its name carries no Error
        /// suffix, so a script that checks only for zero would count it as a failure.
        /// </summary>
        RebootRequired = 1,
        FatalError = 2,
        NonTorritixSystemError = 3,
        NoAdminPrivilegesError = 4,
        RebootPendingError = 5,
        AnotherClientInstanceRunningError = 6,
        UnsupportedModelError = 7,
        NoFiltersAppliedError = 8,
        ParseNoInputArgumentsError = 100,
        ParseNoCommandsProvidedError = 101,
        ParseInvalidCommandsProvidedError = 102,
        ParseInvalidDuplicateCommandError = 103,
        ParseInvalidCommandSyntaxError = 104,
        ParseInvalidOptionSyntaxError = 105,
        ParseInvalidOptionsError = 106,
        ParseInvalidOptionDataError = 107,
        ParseRequiredOptionsNotProvidedError = 108,
        ParseInvalidOptionCombinationError = 109,
        ParseMultipleCommandsError = 110,
        ParseInvalidDuplicateOptionError = 111,
        ParseInvalidCatalogError = 112,
        ScanNoAvailableUpdatesError = 500,
        ScanUnableToDetermineUpdatesError = 501,
        ScanCheckForUpdatesCancelledError = 502,
        ScanDownloadError = 503,
        ApplyUpdatesRetrieveInstallationResultsError = 1000,
        ApplyUpdatesCancelledError = 1001,
        ApplyDownloadError = 1002,
        ConfigureExportSettingsError = 1505,
        DriverInstallRetrieveInstallationResultsError = 2000,
        DriverInstallFailInstallationError = 2001,
        DriverInstallMultipleCatalogPathError = 2002,
        DriverInstallDriverCabPathValidationError = 2003,
        DriverInstallCancelledError = 2004,
        DriverInstallDownloadError = 2005,
        EncryptionError = 2500,
        EncryptionCryptographicException = 2501,
        EncryptionDataMisMatchError = 2502,
        EncryptionDateExpiredError = 2503,
        ServiceIsNotRunningError = 3000,
        ServiceIsUnavailableError = 3001,
        ServiceIsDisabledError = 3002,
    }

    /// <summary>
    /// Defines system string constants.
    /// </summary>
    public static class Constants {
        /// <summary>
        /// User-facing text for network connection failures, declared as a compile-time constant so
        /// that every caller embeds the same wording.
        /// </summary>
        public const string MSG_APP_NW_ERROR = "A problem occurred attempting to connect to your network. Please check your network settings and try again.";
    }

    /// <summary>
    /// Defines a common interface for command line process forms.
    /// </summary>
    public interface IConsoleProcess {
        /// <summary>
        /// Reports whether the process form is currently active.
        /// </summary>
        bool IsRunning { get; }

        /// <summary>
        /// Executes the process form.
        /// </summary>
        void Run();
    }
}
