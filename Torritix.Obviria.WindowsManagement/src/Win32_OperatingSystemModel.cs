/*
 * Flat data contract that carries one Win32_OperatingSystem reading across WCF, with strings and
 * arrays passed as they are and coded values typed by the WMI wrapper's enums. Value types cannot
 * hold null, so every value-typed member is paired with an Is...Null flag of the same base name.
 * KnownType lets the serializer send a Win32_OperatingSystemModelFinal wherever this base type is
 * declared. No DataMember gives an explicit name, so the wire names are the property names and
 * renaming a property changes the contract.
 */
using System;
using System.Runtime.Serialization;
using static Torritix.Obviria.FrameworkCore.WMI.OperatingSystem;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// A snapshot of Win32_OperatingSystem, as the service sends it. The coded values use the WMI
    /// wrapper's enums (FrameworkCore.WMI.OperatingSystem).
    /// </summary>
    [DataContract]
    [KnownType(typeof(Win32_OperatingSystemModelFinal))]
    public class Win32_OperatingSystemModel
    {
        [DataMember] public string BootDevice { get; set; }
        /// <summary>
        /// BuildNumber and Version are strings, so comparing them compares text: "9600" sorts after
        /// "19045". Parse them to numbers before comparing builds.
        /// </summary>
        [DataMember] public string BuildNumber { get; set; }
        [DataMember] public string BuildType { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public string CodeSet { get; set; }
        [DataMember] public string CountryCode { get; set; }
        [DataMember] public string CreationClassName { get; set; }
        [DataMember] public string CSCreationClassName { get; set; }
        [DataMember] public string CSDVersion { get; set; }
        [DataMember] public string CSName { get; set; }
        /// <summary>
        /// Minutes of offset from UTC as WMI reports it; a short covers every real offset, e.g.
        /// -300 for five hours behind.
        /// </summary>
        [DataMember] public short CurrentTimeZone { get; set; }
        [DataMember] public bool DataExecutionPrevention_32BitApplications { get; set; }
        [DataMember] public bool DataExecutionPrevention_Available { get; set; }
        [DataMember] public bool DataExecutionPrevention_Drivers { get; set; }
        [DataMember] public DataExecutionPrevention_SupportPolicyValues DataExecutionPrevention_SupportPolicy { get; set; }
        [DataMember] public bool Debug { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public bool Distributed { get; set; }
        [DataMember] public EncryptionLevelValues EncryptionLevel { get; set; }
        [DataMember] public ForegroundApplicationBoostValues ForegroundApplicationBoost { get; set; }
        /// <summary>
        /// This and the other ulong memory and paging-file sizes are in kilobytes as WMI gives
        /// them: 4194304 means 4 GiB.
        /// </summary>
        [DataMember] public ulong FreePhysicalMemory { get; set; }
        [DataMember] public ulong FreeSpaceInPagingFiles { get; set; }
        [DataMember] public ulong FreeVirtualMemory { get; set; }
        [DataMember] public DateTime InstallDate { get; set; }
        [DataMember] public LargeSystemCacheValues LargeSystemCache { get; set; }
        /// <summary>
        /// With LocalDateTime this gives the uptime by subtraction, e.g. a 08:00 boot and a 10:30
        /// local time give 2.5 hours, but only when both Null flags are false.
        /// </summary>
        [DataMember] public DateTime LastBootUpTime { get; set; }
        [DataMember] public DateTime LocalDateTime { get; set; }
        [DataMember] public string Locale { get; set; }
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public uint MaxNumberOfProcesses { get; set; }
        [DataMember] public ulong MaxProcessMemorySize { get; set; }
        /// <summary>
        /// One entry per installed UI language; as a reference type it can be null itself, so it
        /// has no Is...Null flag.
        /// </summary>
        [DataMember] public string[] MUILanguages { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public uint NumberOfLicensedUsers { get; set; }
        [DataMember] public uint NumberOfProcesses { get; set; }
        [DataMember] public uint NumberOfUsers { get; set; }
        /// <summary>
        /// Kept as the raw number rather than an enum, so any SKU value passes through unchanged.
        /// </summary>
        [DataMember] public uint OperatingSystemSKU { get; set; }
        [DataMember] public string Organization { get; set; }
        [DataMember] public string OSArchitecture { get; set; }
        /// <summary>
        /// A Windows language identifier, e.g. 1033 for English (United States).
        /// </summary>
        [DataMember] public uint OSLanguage { get; set; }
        [DataMember] public OSProductSuiteValues OSProductSuite { get; set; }
        [DataMember] public OSTypeValues OSType { get; set; }
        [DataMember] public string OtherTypeDescription { get; set; }
        [DataMember] public bool PAEEnabled { get; set; }
        [DataMember] public string PlusProductID { get; set; }
        [DataMember] public string PlusVersionNumber { get; set; }
        [DataMember] public bool PortableOperatingSystem { get; set; }
        [DataMember] public bool Primary { get; set; }
        [DataMember] public ProductTypeValues ProductType { get; set; }
        [DataMember] public string RegisteredUser { get; set; }
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public ushort ServicePackMajorVersion { get; set; }
        [DataMember] public ushort ServicePackMinorVersion { get; set; }
        [DataMember] public ulong SizeStoredInPagingFiles { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public SuiteMaskValues SuiteMask { get; set; }
        [DataMember] public string SystemDevice { get; set; }
        [DataMember] public string SystemDirectory { get; set; }
        [DataMember] public string SystemDrive { get; set; }
        [DataMember] public ulong TotalSwapSpaceSize { get; set; }
        [DataMember] public ulong TotalVirtualMemorySize { get; set; }
        [DataMember] public ulong TotalVisibleMemorySize { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public string WindowsDirectory { get; set; }
        /// <summary>
        /// Every flag defaults to false, so unless whatever fills the model sets a flag, its member
        /// reads as present even when it only holds its default 0, false or DateTime.MinValue.
        /// </summary>
        [DataMember] public bool IsCurrentTimeZoneNull { get; set; }
        [DataMember] public bool IsDataExecutionPrevention_32BitApplicationsNull { get; set; }
        [DataMember] public bool IsDataExecutionPrevention_AvailableNull { get; set; }
        [DataMember] public bool IsDataExecutionPrevention_DriversNull { get; set; }
        [DataMember] public bool IsDataExecutionPrevention_SupportPolicyNull { get; set; }
        [DataMember] public bool IsDebugNull { get; set; }
        [DataMember] public bool IsDistributedNull { get; set; }
        [DataMember] public bool IsEncryptionLevelNull { get; set; }
        [DataMember] public bool IsForegroundApplicationBoostNull { get; set; }
        [DataMember] public bool IsFreePhysicalMemoryNull { get; set; }
        [DataMember] public bool IsFreeSpaceInPagingFilesNull { get; set; }
        [DataMember] public bool IsFreeVirtualMemoryNull { get; set; }
        [DataMember] public bool IsInstallDateNull { get; set; }
        [DataMember] public bool IsLargeSystemCacheNull { get; set; }
        [DataMember] public bool IsLastBootUpTimeNull { get; set; }
        [DataMember] public bool IsLocalDateTimeNull { get; set; }
        [DataMember] public bool IsMaxNumberOfProcessesNull { get; set; }
        [DataMember] public bool IsMaxProcessMemorySizeNull { get; set; }
        [DataMember] public bool IsNumberOfLicensedUsersNull { get; set; }
        [DataMember] public bool IsNumberOfProcessesNull { get; set; }
        [DataMember] public bool IsNumberOfUsersNull { get; set; }
        [DataMember] public bool IsOperatingSystemSKUNull { get; set; }
        [DataMember] public bool IsOSLanguageNull { get; set; }
        [DataMember] public bool IsOSProductSuiteNull { get; set; }
        [DataMember] public bool IsOSTypeNull { get; set; }
        [DataMember] public bool IsPAEEnabledNull { get; set; }
        [DataMember] public bool IsPortableOperatingSystemNull { get; set; }
        [DataMember] public bool IsPrimaryNull { get; set; }
        [DataMember] public bool IsProductTypeNull { get; set; }
        [DataMember] public bool IsServicePackMajorVersionNull { get; set; }
        [DataMember] public bool IsServicePackMinorVersionNull { get; set; }
        [DataMember] public bool IsSizeStoredInPagingFilesNull { get; set; }
        [DataMember] public bool IsSuiteMaskNull { get; set; }
        [DataMember] public bool IsTotalSwapSpaceSizeNull { get; set; }
        [DataMember] public bool IsTotalVirtualMemorySizeNull { get; set; }
        [DataMember] public bool IsTotalVisibleMemorySizeNull { get; set; }
        /// <summary>
        /// These strings have no flags; a null is their own sign of absence.
        /// </summary>
        [DataMember] public string ManagementClassName { get; set; }
        [DataMember] public string OriginatingNamespace { get; set; }
    }
}
