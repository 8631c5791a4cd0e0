namespace Torritix.Obviria.Update
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Outcome of applying one package. The engine, the command line and the GUI each name the
    /// outcomes their own way; names of one outcome share a value, so each part reads what another
    /// writes. Only the first name of a group is an EnumMember, so one name goes on the wire.
    /// </summary>
    [DataContract(Name = "ApplyResultCode")]
    public enum ApplyResultCode
    {
        /// <summary>Installed; no reboot needed.</summary>
        [EnumMember]
        InstallSucceeded = 0,
        PackageInstalled = InstallSucceeded,
        Success = InstallSucceeded,
        Successful = InstallSucceeded,
        Ok = InstallSucceeded,

        /// <summary>Installed; a reboot completes it.</summary>
        [EnumMember]
        RequiresReboot = 1,
        Reboot_Required = RequiresReboot,
        RebootRequired = RequiresReboot,
        RestartRequired = RequiresReboot,
        SuccessfulReboot = RequiresReboot,

        /// <summary>Installed; the package is rebooting the system.</summary>
        [EnumMember]
        RebootingSystem = 2,
        RebootPending = RebootingSystem,

        /// <summary>The package ran and failed.</summary>
        [EnumMember]
        Failed = 3,

        [EnumMember]
        ExitedWithErrors = 4,

        /// <summary>The package file could not be had: not found, not downloaded, network error.</summary>
        [EnumMember]
        FileNotFound = 5,
        PackageDownloadTimeout = FileNotFound,
        DownloadFailure = FileNotFound,
        NetworkFailure = FileNotFound,
        Error = FileNotFound,

        /// <summary>The downloaded file does not match its hash.</summary>
        [EnumMember]
        InvalidChecksum = 6,
        PackageHashError = InvalidChecksum,
        ValidationFailure = InvalidChecksum,

        [EnumMember]
        InvalidDigitalSignature = 7,
        PackageSignatureError = InvalidDigitalSignature,

        [EnumMember]
        MissingDependency = 8,
        MissingDependentPackage = MissingDependency,

        [EnumMember]
        NotApplicable = 9,

        [EnumMember]
        Canceled = 10,

        /// <summary>Installed after the next reboot.</summary>
        [EnumMember]
        Pending = 11,
        PendingInstallAfterReboot = Pending,

        /// <summary>A self-update of the service, installed later.</summary>
        [EnumMember]
        SelfUpdateRequired = 12,
        DelayInstallOrSelfUpdate = SelfUpdateRequired,

        /// <summary>Installed and waiting for a reboot; the install is resumed by a scheduled task.</summary>
        [EnumMember]
        ResumePending = 13,

        [EnumMember]
        PackageRequiresAdapter = 14,

        [EnumMember]
        PackageBitLockerSuspensionFailed = 15
    }
}
