/*
 * Holds one Win32_Volume instance as a plain object that DataContractSerializer can write and
 * read. Coded WMI fields are typed as the nested enums, and every value-type field has a matching
 * Is...Null flag, since a ulong, bool, uint, DateTime or enum cannot itself be null. Strings and
 * the capabilities array show absence as null instead. The class has no logic: whatever fills it
 * has to set each flag along with its value, and readers should check the flag before trusting the
 * value.
 */
using System;
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// A snapshot of Win32_Volume. The enums hold WMI's coded values.
    /// </summary>
    [DataContract]
    [KnownType(typeof(Win32_VolumeModelFinal))]
    public class Win32_VolumeModel
    {
        /// <summary>
        /// The default value 0 maps to Unknown, so an Access that was never assigned reads as
        /// Unknown; IsAccessNull is what tells that apart from a reported 0.
        /// </summary>
        public enum AccessValues
        {
            Unknown = 0,
            Readable = 1,
            Writeable = 2,
            Read_Write_Supported = 3,
            Write_Once = 4
        }

        /// <summary>
        /// No member is 0, so an unset Availability holds the unnamed value 0 and ToString gives
        /// "0". A code above 3 can also be stored by a cast, but it too prints as a number.
        /// </summary>
        public enum AvailabilityValues
        {
            Other = 1,
            Unknown = 2,
            Running_Full_Power = 3
        }

        /// <summary>
        /// Only code 0 is named, so any other stored code stays a bare number; a stored 5 prints as
        /// "5".
        /// </summary>
        public enum ConfigManagerErrorCodeValues
        {
            This_device_is_working_properly = 0
        }

        /// <summary>
        /// Here 0 is Unknown, so a default DriveType reads as Unknown; IsDriveTypeNull separates
        /// that from a value that was actually set.
        /// </summary>
        public enum DriveTypeValues
        {
            Unknown = 0,
            No_Root_Directory = 1,
            Removable_Disk = 2,
            Local_Disk = 3,
            Network_Drive = 4,
            Compact_Disc = 5,
            RAM_Disk = 6
        }

        /// <summary>
        /// As with AvailabilityValues, there is no 0 member, so a default StatusInfo holds an
        /// unnamed value.
        /// </summary>
        public enum StatusInfoValues
        {
            Other = 1,
            Unknown = 2,
            Enabled = 3,
            Disabled = 4,
            Not_Applicable = 5
        }

        /// <summary>
        /// This is the element type of the PowerManagementCapabilities array, which can list
        /// several values at once.
        /// </summary>
        public enum PowerManagementCapabilitiesValues
        {
            Unknown = 0,
            Not_Supported = 1,
            Disabled = 2,
            Enabled = 3
        }

        /// <summary>
        /// None of these members sets an Order, so DataContractSerializer writes them in
        /// alphabetical order rather than declaration order.
        /// </summary>
        [DataMember] public AccessValues Access { get; set; }
        [DataMember] public bool Automount { get; set; }
        [DataMember] public AvailabilityValues Availability { get; set; }
        [DataMember] public ulong BlockSize { get; set; }
        [DataMember] public bool BootVolume { get; set; }
        [DataMember] public ulong Capacity { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public bool Compressed { get; set; }
        [DataMember] public ConfigManagerErrorCodeValues ConfigManagerErrorCode { get; set; }
        [DataMember] public bool ConfigManagerUserConfig { get; set; }
        [DataMember] public string CreationClassName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DeviceID { get; set; }
        [DataMember] public bool DirtyBitSet { get; set; }
        [DataMember] public string DriveLetter { get; set; }
        [DataMember] public DriveTypeValues DriveType { get; set; }
        [DataMember] public bool ErrorCleared { get; set; }
        [DataMember] public string ErrorDescription { get; set; }
        [DataMember] public string ErrorMethodology { get; set; }
        [DataMember] public string FileSystem { get; set; }
        [DataMember] public ulong FreeSpace { get; set; }
        [DataMember] public bool IndexingEnabled { get; set; }
        /// <summary>
        /// An unset DateTime is DateTime.MinValue, so IsInstallDateNull is the way to detect a
        /// missing date.
        /// </summary>
        [DataMember] public DateTime InstallDate { get; set; }
        [DataMember] public string Label { get; set; }
        [DataMember] public uint LastErrorCode { get; set; }
        [DataMember] public uint MaximumFileNameLength { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public ulong NumberOfBlocks { get; set; }
        [DataMember] public bool PageFilePresent { get; set; }
        [DataMember] public string PNPDeviceID { get; set; }
        /// <summary>
        /// This array has no Is...Null flag; a null array itself marks a missing value.
        /// </summary>
        [DataMember] public PowerManagementCapabilitiesValues[] PowerManagementCapabilities { get; set; }
        [DataMember] public bool PowerManagementSupported { get; set; }
        [DataMember] public string Purpose { get; set; }
        [DataMember] public bool QuotasEnabled { get; set; }
        [DataMember] public bool QuotasIncomplete { get; set; }
        [DataMember] public bool QuotasRebuilding { get; set; }
        [DataMember] public uint SerialNumber { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public StatusInfoValues StatusInfo { get; set; }
        [DataMember] public bool SupportsDiskQuotas { get; set; }
        [DataMember] public bool SupportsFileBasedCompression { get; set; }
        [DataMember] public string SystemCreationClassName { get; set; }
        [DataMember] public string SystemName { get; set; }
        [DataMember] public bool SystemVolume { get; set; }
        /// <summary>
        /// Each flag pairs with the value property of the same name. True means that value holds
        /// only its type default: IsCapacityNull true with Capacity 0 means no capacity was given,
        /// not an empty volume.
        /// </summary>
        [DataMember] public bool IsAccessNull { get; set; }
        [DataMember] public bool IsAutomountNull { get; set; }
        [DataMember] public bool IsAvailabilityNull { get; set; }
        [DataMember] public bool IsBlockSizeNull { get; set; }
        [DataMember] public bool IsBootVolumeNull { get; set; }
        [DataMember] public bool IsCapacityNull { get; set; }
        [DataMember] public bool IsCompressedNull { get; set; }
        [DataMember] public bool IsConfigManagerErrorCodeNull { get; set; }
        [DataMember] public bool IsConfigManagerUserConfigNull { get; set; }
        [DataMember] public bool IsDirtyBitSetNull { get; set; }
        [DataMember] public bool IsDriveTypeNull { get; set; }
        [DataMember] public bool IsErrorClearedNull { get; set; }
        [DataMember] public bool IsFreeSpaceNull { get; set; }
        [DataMember] public bool IsIndexingEnabledNull { get; set; }
        [DataMember] public bool IsInstallDateNull { get; set; }
        [DataMember] public bool IsLastErrorCodeNull { get; set; }
        [DataMember] public bool IsMaximumFileNameLengthNull { get; set; }
        [DataMember] public bool IsNumberOfBlocksNull { get; set; }
        [DataMember] public bool IsPageFilePresentNull { get; set; }
        [DataMember] public bool IsPowerManagementSupportedNull { get; set; }
        [DataMember] public bool IsQuotasEnabledNull { get; set; }
        [DataMember] public bool IsQuotasIncompleteNull { get; set; }
        [DataMember] public bool IsQuotasRebuildingNull { get; set; }
        [DataMember] public bool IsSerialNumberNull { get; set; }
        [DataMember] public bool IsStatusInfoNull { get; set; }
        [DataMember] public bool IsSupportsDiskQuotasNull { get; set; }
        [DataMember] public bool IsSupportsFileBasedCompressionNull { get; set; }
        [DataMember] public bool IsSystemVolumeNull { get; set; }
        /// <summary>
        /// These strings have no flag; null marks absence, as for the other string members.
        /// </summary>
        [DataMember] public string ManagementClassName { get; set; }
        [DataMember] public string OriginatingNamespace { get; set; }
    }
}
