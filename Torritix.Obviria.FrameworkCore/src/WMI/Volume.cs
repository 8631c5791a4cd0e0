/*
 * Lists the machine's Win32_Volume instances, one wrapper around each IManagementInstance the
 * provider returns. Each property reads the WMI property of its own name when accessed and
 * converts it with WmiObject.To. Value-typed properties read 0, false or DateTime.MinValue when
 * unset, so each has an Is...Null flag that tests the raw value instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_Volume: one volume of the machine. The coded values (Access, DriveType, ...) are WMI's
    /// numbers.
    /// </summary>
    public class Volume : WmiObject
    {
        private const string _Scope = @"root\CIMV2";
        private const string _ClassName = "Win32_Volume";

        /// <summary>
        /// Private, so wrappers come only from GetInstances.
        /// </summary>
        private Volume(IManagementInstance instance) : base(_Scope, _ClassName, instance) { }

        public static IEnumerable<Volume> GetInstances()
        {
            // ToList builds all wrappers at this call; with no volumes the list is empty.
            return Query(_Scope, _ClassName).Select(instance => new Volume(instance)).ToList();
        }

        /// <summary>
        /// CallerMemberName passes "Access" to Get, so each property's name must match the WMI
        /// property name exactly.
        /// </summary>
        public ushort Access => Get<ushort>();
        public bool Automount => Get<bool>();
        public ushort Availability => Get<ushort>();
        public ulong BlockSize => Get<ulong>();
        public bool BootVolume => Get<bool>();
        public ulong Capacity => Get<ulong>();
        public string Caption => Get<string>();
        public bool Compressed => Get<bool>();
        public uint ConfigManagerErrorCode => Get<uint>();
        public bool ConfigManagerUserConfig => Get<bool>();
        public string CreationClassName => Get<string>();
        public string Description => Get<string>();
        public string DeviceID => Get<string>();
        public bool DirtyBitSet => Get<bool>();
        /// <summary>
        /// Strings read null when unset, so they have no Is...Null flag.
        /// </summary>
        public string DriveLetter => Get<string>();
        public uint DriveType => Get<uint>();
        public bool ErrorCleared => Get<bool>();
        public string ErrorDescription => Get<string>();
        public string ErrorMethodology => Get<string>();
        public string FileSystem => Get<string>();
        public ulong FreeSpace => Get<ulong>();
        public bool IndexingEnabled => Get<bool>();
        /// <summary>
        /// The first 21 characters are parsed as UTC, shifted by the trailing minute offset and
        /// returned in local time; unset reads as DateTime.MinValue.
        /// </summary>
        public DateTime InstallDate => Get<DateTime>();
        public string Label => Get<string>();
        public uint LastErrorCode => Get<uint>();
        public uint MaximumFileNameLength => Get<uint>();
        public string Name => Get<string>();
        public ulong NumberOfBlocks => Get<ulong>();
        public bool PageFilePresent => Get<bool>();
        public string PNPDeviceID => Get<string>();
        /// <summary>
        /// Comes back as a ushort array, or is split from comma-separated text and converted item
        /// by item; unset reads as null.
        /// </summary>
        public ushort[] PowerManagementCapabilities => Get<ushort[]>();
        public bool PowerManagementSupported => Get<bool>();
        public string Purpose => Get<string>();
        public bool QuotasEnabled => Get<bool>();
        public bool QuotasIncomplete => Get<bool>();
        public bool QuotasRebuilding => Get<bool>();
        /// <summary>
        /// A uint here, unlike the string properties: unset reads 0, the same as a real 0, hence
        /// IsSerialNumberNull.
        /// </summary>
        public uint SerialNumber => Get<uint>();
        public string Status => Get<string>();
        public ushort StatusInfo => Get<ushort>();
        public bool SupportsDiskQuotas => Get<bool>();
        public bool SupportsFileBasedCompression => Get<bool>();
        public string SystemCreationClassName => Get<string>();
        public string SystemName => Get<string>();
        public bool SystemVolume => Get<bool>();
        /// <summary>
        /// IsNull cuts "Is" and "Null" from the flag's name: "IsAccessNull" has 12 characters, so
        /// Substring(2, 6) gives "Access". A flag named outside this pattern checks a different
        /// property.
        /// </summary>
        public bool IsAccessNull => IsNull();
        public bool IsAutomountNull => IsNull();
        public bool IsAvailabilityNull => IsNull();
        public bool IsBlockSizeNull => IsNull();
        public bool IsBootVolumeNull => IsNull();
        public bool IsCapacityNull => IsNull();
        public bool IsCompressedNull => IsNull();
        public bool IsConfigManagerErrorCodeNull => IsNull();
        public bool IsConfigManagerUserConfigNull => IsNull();
        public bool IsDirtyBitSetNull => IsNull();
        public bool IsDriveTypeNull => IsNull();
        public bool IsErrorClearedNull => IsNull();
        public bool IsFreeSpaceNull => IsNull();
        public bool IsIndexingEnabledNull => IsNull();
        public bool IsInstallDateNull => IsNull();
        public bool IsLastErrorCodeNull => IsNull();
        public bool IsMaximumFileNameLengthNull => IsNull();
        public bool IsNumberOfBlocksNull => IsNull();
        public bool IsPageFilePresentNull => IsNull();
        public bool IsPowerManagementSupportedNull => IsNull();
        public bool IsQuotasEnabledNull => IsNull();
        public bool IsQuotasIncompleteNull => IsNull();
        public bool IsQuotasRebuildingNull => IsNull();
        public bool IsSerialNumberNull => IsNull();
        public bool IsStatusInfoNull => IsNull();
        public bool IsSupportsDiskQuotasNull => IsNull();
        public bool IsSupportsFileBasedCompressionNull => IsNull();
        public bool IsSystemVolumeNull => IsNull();
    }
}
