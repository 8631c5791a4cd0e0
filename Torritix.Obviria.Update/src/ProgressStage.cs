namespace Torritix.Obviria.Update
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Stage of a running operation. The engine, the command line and the GUI name the stages
    /// their own way; names of one stage share a value, so each part reads what the engine
    /// writes. Only the first name of a group is an EnumMember, so one name goes on the wire.
    /// </summary>
    [DataContract(Name = "ProgressStage")]
    public enum ProgressStage
    {
        [EnumMember]
        NotInitialized = 0,
        Initializing = NotInitialized,

        /// <summary>Updating the inventory collector.</summary>
        [EnumMember]
        CheckingForApplicationUpdates = 1,
        ExecutingLiveUpdateStage = CheckingForApplicationUpdates,
        CollectingInventory = CheckingForApplicationUpdates,

        /// <summary>Reading the system's devices (the inventory).</summary>
        [EnumMember]
        ScanningSystem = 2,
        Scanning = ScanningSystem,
        GettingInventory = ScanningSystem,
        StartingUpdateScan = ScanningSystem,
        ScanningDependencies = ScanningSystem,

        /// <summary>Matching the catalog to the inventory.</summary>
        [EnumMember]
        ScanningForApplicableUpdates = 3,
        Determining = ScanningForApplicableUpdates,
        AnalyzingInventory = ScanningForApplicableUpdates,
        FindingRequestedUpdates = ScanningForApplicableUpdates,

        [EnumMember]
        DownloadingPackage = 4,
        Downloading = DownloadingPackage,
        DownloadingUpdates = DownloadingPackage,
        DownloadingRequestedUpdates = DownloadingPackage,

        /// <summary>Checking the downloaded package (the command line prints "Validating").</summary>
        [EnumMember]
        ExtractingPackage = 5,
        Verifying = ExtractingPackage,
        VerifyingRequestedUpdates = ExtractingPackage,

        /// <summary>Unpacking the downloaded package (the command line prints "Extracting").</summary>
        [EnumMember]
        ApplyingTorritixUpdatePackage = 6,
        Extracting = ApplyingTorritixUpdatePackage,
        ExtractingDownloadedPackages = ApplyingTorritixUpdatePackage,

        [EnumMember]
        CreatingRestorePoint = 7,
        CreatingSystemRestorePoint = CreatingRestorePoint,

        [EnumMember]
        InstallingDrivers = 8,
        Installing = InstallingDrivers,
        ApplyingUpdates = InstallingDrivers,

        [EnumMember]
        GettingCatalogs = 9,

        [EnumMember]
        GatheringSystemData = 10,

        [EnumMember]
        ExecutingUpdateScan = 11,

        [EnumMember]
        UpdatesScan = 12,

        [EnumMember]
        UpdatesFiltering = 13,

        [EnumMember]
        UpdatingCatalog = 14
    }
}
