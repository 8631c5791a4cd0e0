/*
 * Wraps the machine's one Win32_OperatingSystem instance. The constructor queries it through
 * ManagementProvider and keeps it; each property then reads the WMI property of its own name from
 * that instance and converts it with WmiObject.To. Value-typed properties read 0, false or
 * DateTime.MinValue when unset, so each has an Is...Null flag that tests the raw value instead.
 * The nested enums name WMI's coded numbers, and Reboot calls the instance's method and returns
 * its ReturnValue.
 */
using System;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_OperatingSystem: the running Windows. A new object reads the one instance again.
    /// </summary>
    public class OperatingSystem : WmiObject
    {
        private const string _Scope = @"root\CIMV2";
        private const string _ClassName = "Win32_OperatingSystem";

        /// <summary>
        /// Members are given WMI's numbers explicitly, so their order does not matter; only the
        /// listed numbers have names.
        /// </summary>
        public enum DataExecutionPrevention_SupportPolicyValues
        {
            Always_Off = 0,
            Always_On = 1,
            Opt_In = 2,
            Opt_Out = 3
        }

        public enum EncryptionLevelValues
        {
            RC2_40_bit = 0,
            RC2_128_bit = 1,
            n_bit = 2
        }

        public enum ForegroundApplicationBoostValues
        {
            None = 0,
            Minimum = 1,
            Maximum = 2
        }

        public enum LargeSystemCacheValues
        {
            Favor_program_responsiveness = 0,
            Favor_system_performance = 1
        }

        public enum OSProductSuiteValues
        {
            No_Microsoft_Product_Installed = 0
        }

        public enum OSTypeValues
        {
            Unknown = 0,
            Other = 1,
            WINNT = 18
        }

        public enum ProductTypeValues
        {
            Unknown = 0,
            Work_Station = 1,
            Domain_Controller = 2,
            Server = 3
        }

        public enum SuiteMaskValues
        {
            No_Microsoft_Product_Installed = 0
        }

        /// <summary>
        /// Single throws InvalidOperationException when the query returns no instance or more than
        /// one, so construction fails rather than picking one; two objects query separately and may
        /// read different values.
        /// </summary>
        public OperatingSystem() : base(_Scope, _ClassName, Query(_Scope, _ClassName).Single()) { }

        /// <summary>
        /// Get receives this property's own name through CallerMemberName, so renaming a property
        /// changes which WMI property it reads.
        /// </summary>
        public string BootDevice => Get<string>();
        public string BuildNumber => Get<string>();
        public string BuildType => Get<string>();
        public string Caption => Get<string>();
        public string CodeSet => Get<string>();
        public string CountryCode => Get<string>();
        public string CreationClassName => Get<string>();
        public string CSCreationClassName => Get<string>();
        public string CSDVersion => Get<string>();
        public string CSName => Get<string>();
        public short CurrentTimeZone => Get<short>();
        public bool DataExecutionPrevention_32BitApplications => Get<bool>();
        public bool DataExecutionPrevention_Available => Get<bool>();
        public bool DataExecutionPrevention_Drivers => Get<bool>();
        /// <summary>
        /// The raw WMI number is not of the enum type, so it converts through ConvertEx; an unset
        /// value reads as the member for 0, Always_Off, so check
        /// IsDataExecutionPrevention_SupportPolicyNull.
        /// </summary>
        public DataExecutionPrevention_SupportPolicyValues DataExecutionPrevention_SupportPolicy => Get<DataExecutionPrevention_SupportPolicyValues>();
        public bool Debug => Get<bool>();
        public string Description => Get<string>();
        public bool Distributed => Get<bool>();
        public EncryptionLevelValues EncryptionLevel => Get<EncryptionLevelValues>();
        public ForegroundApplicationBoostValues ForegroundApplicationBoost => Get<ForegroundApplicationBoostValues>();
        /// <summary>
        /// When the raw value is already a ulong, To returns it unchanged; otherwise ConvertEx
        /// converts it.
        /// </summary>
        public ulong FreePhysicalMemory => Get<ulong>();
        public ulong FreeSpaceInPagingFiles => Get<ulong>();
        public ulong FreeVirtualMemory => Get<ulong>();
        /// <summary>
        /// The first 21 characters of the WMI datetime text are parsed as UTC, the trailing minute
        /// offset is subtracted, and the result is turned into local time: 12:00:00 with offset
        /// +060 gives 11:00 UTC. Unset reads as DateTime.MinValue.
        /// </summary>
        public DateTime InstallDate => Get<DateTime>();
        public LargeSystemCacheValues LargeSystemCache => Get<LargeSystemCacheValues>();
        public DateTime LastBootUpTime => Get<DateTime>();
        public DateTime LocalDateTime => Get<DateTime>();
        public string Locale => Get<string>();
        public string Manufacturer => Get<string>();
        public uint MaxNumberOfProcesses => Get<uint>();
        public ulong MaxProcessMemorySize => Get<ulong>();
        /// <summary>
        /// An array value is returned as is, and comma-separated text is split, trimmed and
        /// converted item by item; unset reads as null, so it needs no Is...Null flag.
        /// </summary>
        public string[] MUILanguages => Get<string[]>();
        public string Name => Get<string>();
        public uint NumberOfLicensedUsers => Get<uint>();
        public uint NumberOfProcesses => Get<uint>();
        public uint NumberOfUsers => Get<uint>();
        public uint OperatingSystemSKU => Get<uint>();
        public string Organization => Get<string>();
        public string OSArchitecture => Get<string>();
        public uint OSLanguage => Get<uint>();
        public OSProductSuiteValues OSProductSuite => Get<OSProductSuiteValues>();
        public OSTypeValues OSType => Get<OSTypeValues>();
        public string OtherTypeDescription => Get<string>();
        public bool PAEEnabled => Get<bool>();
        public string PlusProductID => Get<string>();
        public string PlusVersionNumber => Get<string>();
        public bool PortableOperatingSystem => Get<bool>();
        public bool Primary => Get<bool>();
        public ProductTypeValues ProductType => Get<ProductTypeValues>();
        public string RegisteredUser => Get<string>();
        public string SerialNumber => Get<string>();
        public ushort ServicePackMajorVersion => Get<ushort>();
        public ushort ServicePackMinorVersion => Get<ushort>();
        public ulong SizeStoredInPagingFiles => Get<ulong>();
        public string Status => Get<string>();
        public SuiteMaskValues SuiteMask => Get<SuiteMaskValues>();
        public string SystemDevice => Get<string>();
        public string SystemDirectory => Get<string>();
        public string SystemDrive => Get<string>();
        public ulong TotalSwapSpaceSize => Get<ulong>();
        public ulong TotalVirtualMemorySize => Get<ulong>();
        public ulong TotalVisibleMemorySize => Get<ulong>();
        public string Version => Get<string>();
        public string WindowsDirectory => Get<string>();
        /// <summary>
        /// IsNull gets the flag's own name and drops the leading "Is" and trailing "Null":
        /// "IsOSTypeNull" has 12 characters, so Substring(2, 6) gives "OSType". A flag must keep
        /// that exact pattern.
        /// </summary>
        public bool IsCurrentTimeZoneNull => IsNull();
        public bool IsDataExecutionPrevention_32BitApplicationsNull => IsNull();
        public bool IsDataExecutionPrevention_AvailableNull => IsNull();
        public bool IsDataExecutionPrevention_DriversNull => IsNull();
        public bool IsDataExecutionPrevention_SupportPolicyNull => IsNull();
        public bool IsDebugNull => IsNull();
        public bool IsDistributedNull => IsNull();
        public bool IsEncryptionLevelNull => IsNull();
        public bool IsForegroundApplicationBoostNull => IsNull();
        public bool IsFreePhysicalMemoryNull => IsNull();
        public bool IsFreeSpaceInPagingFilesNull => IsNull();
        public bool IsFreeVirtualMemoryNull => IsNull();
        public bool IsInstallDateNull => IsNull();
        public bool IsLargeSystemCacheNull => IsNull();
        public bool IsLastBootUpTimeNull => IsNull();
        public bool IsLocalDateTimeNull => IsNull();
        public bool IsMaxNumberOfProcessesNull => IsNull();
        public bool IsMaxProcessMemorySizeNull => IsNull();
        public bool IsNumberOfLicensedUsersNull => IsNull();
        public bool IsNumberOfProcessesNull => IsNull();
        public bool IsNumberOfUsersNull => IsNull();
        public bool IsOperatingSystemSKUNull => IsNull();
        public bool IsOSLanguageNull => IsNull();
        public bool IsOSProductSuiteNull => IsNull();
        public bool IsOSTypeNull => IsNull();
        public bool IsPAEEnabledNull => IsNull();
        public bool IsPortableOperatingSystemNull => IsNull();
        public bool IsPrimaryNull => IsNull();
        public bool IsProductTypeNull => IsNull();
        public bool IsServicePackMajorVersionNull => IsNull();
        public bool IsServicePackMinorVersionNull => IsNull();
        public bool IsSizeStoredInPagingFilesNull => IsNull();
        public bool IsSuiteMaskNull => IsNull();
        public bool IsTotalSwapSpaceSizeNull => IsNull();
        public bool IsTotalVirtualMemorySizeNull => IsNull();
        public bool IsTotalVisibleMemorySizeNull => IsNull();

        /// <summary>
        /// Restarts the machine; returns WMI's result code.
        /// </summary>
        public uint Reboot()
        {
            // Invoke passes an empty dictionary, so the provider calls Reboot with no parameter
            // object; Out gives 0 when the result holds no ReturnValue. The connection is opened
            // with privileges enabled, which this call relies on.
            return Out<uint>(Invoke("Reboot"), "ReturnValue");
        }
    }
}
