/*
 * Builds a Win32_VolumeModel data-contract object from a Volume source by copying a fixed set of
 * its properties one at a time. Any failure is logged and construction goes on. One constructor
 * copies every property in that set, each in its own try/catch. The other copies only the
 * properties whose names appear in a caller-supplied array. Raw enum values are assigned only when
 * Enum.IsDefined accepts the integer; otherwise the property keeps the 0 it was given at the top
 * of the constructor. Instances are serialized under the data contract name Win32_VolumeModel, so
 * consumers see the base model name, and all instances share one static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.WMI;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ServiceModel;
using LogManager = Torritix.Obviria.Logger.LogManager;
using ILog = Torritix.Obviria.Logger.ILog;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// 磁盘分区
    /// </summary>
    [Serializable()]
    [System.Runtime.Serialization.DataContract(Name = "Win32_VolumeModel")]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    internal class Win32_VolumeModelFinal : Win32_VolumeModel
    {
        /// <summary>
        /// Static, so every instance of both constructors reports through this one logger. Rejected
        /// enum values and exceptions thrown while copying are written here instead of being
        /// rethrown, so a single bad property does not abort building the rest of the model.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_VolumeModelFinal));

        /// <summary>
        /// Copies every property in the fixed list from source into this model. Each copy sits in
        /// its own try/catch, so a getter or setter that throws costs only that one property; the
        /// error is logged under the property name and the next copy still runs. Because source is
        /// first dereferenced inside each try, a null source yields one logged exception per
        /// property rather than a thrown one. The result is an object holding only the 0 defaults
        /// assigned just above.
        /// </summary>
        public Win32_VolumeModelFinal(Volume source)
        {
            //Access
            this.Access = (AccessValues)0;
            //Availability
            this.Availability = (AvailabilityValues)0;
            //ConfigManagerErrorCode
            this.ConfigManagerErrorCode = (ConfigManagerErrorCodeValues)0;
            //DriveType
            this.DriveType = (DriveTypeValues)0;
            //StatusInfo
            this.StatusInfo = (StatusInfoValues)0;

            // The five enum-typed properties were preset to 0 above. Each enum block overwrites
            // that 0 only when the raw source value passes Enum.IsDefined. A value with no
            // matching member, or a read that throws, therefore leaves the property at 0.
            try
            {
                // The raw value is cast to int and checked for membership before any enum cast.
                // For example, a raw value that matches no AccessValues member is logged as
                // "Invalid value: Win32_VolumeModel.Access [n]", with n the raw number, and Access
                // stays 0.
                if (Enum.IsDefined(typeof (AccessValues), (int) source.Access))
                {
                    // The cast happens only after the membership check, so this path never stores
                    // an unnamed numeric value in Access.
                    this.Access = (AccessValues)source.Access;
                }
                else
                    _Logger.Error("Invalid value: Win32_VolumeModel.Access [" + source.Access + "]");
            }
            catch (Exception err)
            {
                // Two log forms are used: this one, with the exception attached, means reading or
                // assigning threw. The "Invalid value" form above means the read worked but the
                // value was rejected.
                _Logger.Error("Win32_VolumeModel.Access", err);
            }
            try
            {
                // Non-enum properties are copied as they are, with no range or membership check.
                // Only the exception handling applies to them.
                this.Automount = source.Automount;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Automount", err);
            }
            try
            {
                // Same check-then-cast pattern as Access. An undefined raw Availability value is
                // logged with its number and Availability keeps its preset 0.
                if (Enum.IsDefined(typeof (AvailabilityValues), (int) source.Availability))
                {
                    this.Availability = (AvailabilityValues)source.Availability;
                }
                else
                    _Logger.Error("Invalid value: Win32_VolumeModel.Availability [" + source.Availability + "]");
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Availability", err);
            }
            try
            {
                // BlockSize and the numeric copies that follow are taken unchanged; no unit
                // conversion or bounds check is done here.
                this.BlockSize = source.BlockSize;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.BlockSize", err);
            }
            try
            {
                this.BootVolume = source.BootVolume;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.BootVolume", err);
            }
            try
            {
                // Capacity is copied as is; its companion IsCapacityNull flag is copied separately
                // further down, in the run of null flags.
                this.Capacity = source.Capacity;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Capacity", err);
            }
            try
            {
                // Caption has no Is...Null companion in either constructor. Whatever the source
                // getter returns is assigned directly.
                this.Caption = source.Caption;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Caption", err);
            }
            try
            {
                this.Compressed = source.Compressed;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Compressed", err);
            }
            try
            {
                // Same validation as the other enum properties. The "Invalid value" message is
                // split over two source lines but is still one log entry that carries the raw
                // number.
                if (Enum.IsDefined(typeof (ConfigManagerErrorCodeValues), (int) source.ConfigManagerErrorCode))
                {
                    this.ConfigManagerErrorCode = (ConfigManagerErrorCodeValues)source.ConfigManagerErrorCode;
                }
                else
                    _Logger.Error("Invalid value: Win32_VolumeModel.ConfigManagerErrorCode [" +
                                  source.ConfigManagerErrorCode + "]");
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ConfigManagerErrorCode", err);
            }
            try
            {
                // ConfigManagerUserConfig is a plain copy; its null flag is handled later in the
                // flag run.
                this.ConfigManagerUserConfig = source.ConfigManagerUserConfig;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ConfigManagerUserConfig", err);
            }
            try
            {
                this.CreationClassName = source.CreationClassName;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.CreationClassName", err);
            }
            try
            {
                this.Description = source.Description;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Description", err);
            }
            try
            {
                // DeviceID is copied as returned, with no check for an empty or missing value.
                this.DeviceID = source.DeviceID;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.DeviceID", err);
            }
            try
            {
                this.DirtyBitSet = source.DirtyBitSet;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.DirtyBitSet", err);
            }
            try
            {
                this.DriveLetter = source.DriveLetter;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.DriveLetter", err);
            }
            try
            {
                // DriveType follows the enum pattern. An unrecognised raw drive type leaves
                // DriveType at its preset 0 and is logged with the raw number.
                if (Enum.IsDefined(typeof (DriveTypeValues), (int) source.DriveType))
                {
                    this.DriveType = (DriveTypeValues)source.DriveType;
                }
                else
                    _Logger.Error("Invalid value: Win32_VolumeModel.DriveType [" + source.DriveType + "]");
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.DriveType", err);
            }
            try
            {
                this.ErrorCleared = source.ErrorCleared;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ErrorCleared", err);
            }
            try
            {
                this.ErrorDescription = source.ErrorDescription;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ErrorDescription", err);
            }
            try
            {
                this.ErrorMethodology = source.ErrorMethodology;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ErrorMethodology", err);
            }
            try
            {
                this.FileSystem = source.FileSystem;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.FileSystem", err);
            }
            try
            {
                // FreeSpace is copied independently of Capacity; nothing here relates the two or
                // checks that one fits within the other.
                this.FreeSpace = source.FreeSpace;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.FreeSpace", err);
            }
            try
            {
                this.IndexingEnabled = source.IndexingEnabled;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IndexingEnabled", err);
            }
            try
            {
                // InstallDate is assigned directly, with no conversion; its null flag follows in
                // the flag run below.
                this.InstallDate = source.InstallDate;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.InstallDate", err);
            }
            try
            {
                // From here on, the Is...Null flags are copied in their own run after the value
                // copies, each in a separate try. A flag and its value therefore succeed or fail
                // independently. The selective constructor instead copies each flag just before
                // its value, inside one try.
                this.IsAccessNull = source.IsAccessNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsAccessNull", err);
            }
            try
            {
                this.IsAutomountNull = source.IsAutomountNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsAutomountNull", err);
            }
            try
            {
                this.IsAvailabilityNull = source.IsAvailabilityNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsAvailabilityNull", err);
            }
            try
            {
                this.IsBlockSizeNull = source.IsBlockSizeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsBlockSizeNull", err);
            }
            try
            {
                this.IsBootVolumeNull = source.IsBootVolumeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsBootVolumeNull", err);
            }
            try
            {
                this.IsCapacityNull = source.IsCapacityNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsCapacityNull", err);
            }
            try
            {
                this.IsCompressedNull = source.IsCompressedNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsCompressedNull", err);
            }
            try
            {
                // The null flag is copied even when the value above was rejected as undefined. In
                // that case the flag reflects the source while ConfigManagerErrorCode still holds
                // 0.
                this.IsConfigManagerErrorCodeNull = source.IsConfigManagerErrorCodeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsConfigManagerErrorCodeNull", err);
            }
            try
            {
                this.IsConfigManagerUserConfigNull = source.IsConfigManagerUserConfigNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsConfigManagerUserConfigNull", err);
            }
            try
            {
                this.IsDirtyBitSetNull = source.IsDirtyBitSetNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsDirtyBitSetNull", err);
            }
            try
            {
                // The same applies to DriveType: the flag mirrors the source regardless of whether
                // the enum check accepted the value.
                this.IsDriveTypeNull = source.IsDriveTypeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsDriveTypeNull", err);
            }
            try
            {
                this.IsErrorClearedNull = source.IsErrorClearedNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsErrorClearedNull", err);
            }
            try
            {
                this.IsFreeSpaceNull = source.IsFreeSpaceNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsFreeSpaceNull", err);
            }
            try
            {
                this.IsIndexingEnabledNull = source.IsIndexingEnabledNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsIndexingEnabledNull", err);
            }
            try
            {
                this.IsInstallDateNull = source.IsInstallDateNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsInstallDateNull", err);
            }
            try
            {
                this.IsLastErrorCodeNull = source.IsLastErrorCodeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsLastErrorCodeNull", err);
            }
            try
            {
                this.IsMaximumFileNameLengthNull = source.IsMaximumFileNameLengthNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsMaximumFileNameLengthNull", err);
            }
            try
            {
                this.IsNumberOfBlocksNull = source.IsNumberOfBlocksNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsNumberOfBlocksNull", err);
            }
            try
            {
                this.IsPageFilePresentNull = source.IsPageFilePresentNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsPageFilePresentNull", err);
            }
            try
            {
                this.IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsPowerManagementSupportedNull", err);
            }
            try
            {
                this.IsQuotasEnabledNull = source.IsQuotasEnabledNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsQuotasEnabledNull", err);
            }
            try
            {
                this.IsQuotasIncompleteNull = source.IsQuotasIncompleteNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsQuotasIncompleteNull", err);
            }
            try
            {
                this.IsQuotasRebuildingNull = source.IsQuotasRebuildingNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsQuotasRebuildingNull", err);
            }
            try
            {
                this.IsSerialNumberNull = source.IsSerialNumberNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsSerialNumberNull", err);
            }
            try
            {
                // StatusInfo is copied later than this flag, so during construction the flag can
                // be set before the value it describes.
                this.IsStatusInfoNull = source.IsStatusInfoNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsStatusInfoNull", err);
            }
            try
            {
                this.IsSupportsDiskQuotasNull = source.IsSupportsDiskQuotasNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsSupportsDiskQuotasNull", err);
            }
            try
            {
                this.IsSupportsFileBasedCompressionNull = source.IsSupportsFileBasedCompressionNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsSupportsFileBasedCompressionNull", err);
            }
            try
            {
                this.IsSystemVolumeNull = source.IsSystemVolumeNull;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.IsSystemVolumeNull", err);
            }
            try
            {
                // Value copies resume after the flag run. Label is a plain copy with no null flag.
                this.Label = source.Label;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Label", err);
            }
            try
            {
                // LastErrorCode is copied as a raw value, not validated against any enum, unlike
                // ConfigManagerErrorCode.
                this.LastErrorCode = source.LastErrorCode;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.LastErrorCode", err);
            }
            try
            {
                this.ManagementClassName = source.ManagementClassName;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.ManagementClassName", err);
            }
            try
            {
                this.MaximumFileNameLength = source.MaximumFileNameLength;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.MaximumFileNameLength", err);
            }
            try
            {
                // Name is copied directly; like the other string-valued properties it has no null
                // flag in either constructor.
                this.Name = source.Name;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Name", err);
            }
            try
            {
                this.NumberOfBlocks = source.NumberOfBlocks;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.NumberOfBlocks", err);
            }
            try
            {
                this.OriginatingNamespace = source.OriginatingNamespace;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.OriginatingNamespace", err);
            }
            try
            {
                // PageFilePresent is a plain copy. Its null flag was copied earlier, in the flag
                // run.
                this.PageFilePresent = source.PageFilePresent;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.PageFilePresent", err);
            }
            try
            {
                this.PNPDeviceID = source.PNPDeviceID;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.PNPDeviceID", err);
            }
            try
            {
                // Builds a filtered copy in which each raw entry is kept, in source order, only if
                // it is a defined PowerManagementCapabilitiesValues member. For example, raw
                // entries [a, x, b] with x undefined produce [a, b], plus one "Invalid value" log
                // line for x.
                var resourceList = new List<PowerManagementCapabilitiesValues>();
                // If source.PowerManagementCapabilities is null, foreach throws a
                // NullReferenceException. The catch below logs it and PowerManagementCapabilities
                // is left unassigned. An empty source array yields an empty result array.
                foreach (var resource in source.PowerManagementCapabilities)
                {
                    if (Enum.IsDefined(typeof (PowerManagementCapabilitiesValues), (int) resource))
                    {
                        resourceList.Add((PowerManagementCapabilitiesValues) resource);
                    }
                    else
                        _Logger.Error("Invalid value: Win32_VolumeModel.PowerManagementCapabilities [" +
                                      resource + "]");
                }
                // The property is assigned only after the whole loop finishes. An exception
                // partway through discards the partial list and leaves the property as it was.
                this.PowerManagementCapabilities = resourceList.ToArray();
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.PowerManagementCapabilities", err);
            }
            try
            {
                this.PowerManagementSupported = source.PowerManagementSupported;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.PowerManagementSupported", err);
            }
            try
            {
                // Purpose is copied unchanged and has no null flag.
                this.Purpose = source.Purpose;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Purpose", err);
            }
            try
            {
                this.QuotasEnabled = source.QuotasEnabled;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.QuotasEnabled", err);
            }
            try
            {
                this.QuotasIncomplete = source.QuotasIncomplete;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.QuotasIncomplete", err);
            }
            try
            {
                this.QuotasRebuilding = source.QuotasRebuilding;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.QuotasRebuilding", err);
            }
            try
            {
                // SerialNumber is copied unchanged; its null flag was set earlier in the flag run.
                this.SerialNumber = source.SerialNumber;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SerialNumber", err);
            }
            try
            {
                // Status is a plain copy. It is distinct from StatusInfo, which is enum-validated
                // just below.
                this.Status = source.Status;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.Status", err);
            }
            try
            {
                // The last enum-validated property. An undefined raw value keeps the preset 0 and
                // is logged with its number.
                if (Enum.IsDefined(typeof (StatusInfoValues), (int) source.StatusInfo))
                {
                    this.StatusInfo = (StatusInfoValues)source.StatusInfo;
                }
                else
                    _Logger.Error("Invalid value: Win32_VolumeModel.StatusInfo [" + source.StatusInfo + "]");
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.StatusInfo", err);
            }
            try
            {
                this.SupportsDiskQuotas = source.SupportsDiskQuotas;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SupportsDiskQuotas", err);
            }
            try
            {
                this.SupportsFileBasedCompression = source.SupportsFileBasedCompression;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SupportsFileBasedCompression", err);
            }
            try
            {
                this.SystemCreationClassName = source.SystemCreationClassName;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SystemCreationClassName", err);
            }
            try
            {
                this.SystemName = source.SystemName;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SystemName", err);
            }
            try
            {
                // The final copy. After it the constructor returns normally, even if every earlier
                // copy failed and was logged.
                this.SystemVolume = source.SystemVolume;
            }
            catch (Exception err)
            {
                _Logger.Error("Win32_VolumeModel.SystemVolume", err);
            }
        }

        /// <summary>
        /// Copies only the properties named in selectedProperties, in array order. Names are
        /// matched by the switch with exact, case-sensitive string comparison, so "access" copies
        /// nothing. A name with no matching case is ignored silently, and a name listed twice is
        /// simply copied twice. The array must not be null: the loop sits outside any try, so a
        /// null array throws out of the constructor after the enum defaults are set.
        /// </summary>
        public Win32_VolumeModelFinal(Volume source, string[] selectedProperties)
        {
            //Access
            this.Access = (AccessValues)0;
            //Availability
            this.Availability = (AvailabilityValues)0;
            //ConfigManagerErrorCode
            this.ConfigManagerErrorCode = (ConfigManagerErrorCodeValues)0;
            //DriveType
            this.DriveType = (DriveTypeValues)0;
            //StatusInfo
            this.StatusInfo = (StatusInfoValues)0;

            // Each name gets its own try, so an exception while copying one property is logged and
            // the loop moves on to the next name. Properties that are never named keep the preset
            // enum 0s or whatever the base class gives them.
            foreach (var selectedProperty in selectedProperties)
            {
                try
                {
                    // A name that matches no case falls through the switch and is neither copied
                    // nor logged.
                    switch (selectedProperty)
                    {
                        case "Access":
                            // Within a case, the Is...Null flag is copied first and then the
                            // value. If reading the value throws, the flag has already been set;
                            // if the flag getter throws, the value is not copied at all.
                            this.IsAccessNull = source.IsAccessNull;
                            // Same validation as in the full constructor: an undefined raw Access
                            // value is logged and Access keeps its preset 0, although IsAccessNull
                            // was already copied.
                            if (Enum.IsDefined(typeof (AccessValues), (int) source.Access))
                            {
                                this.Access = (AccessValues)source.Access;
                            }
                            else
                                _Logger.Error("Invalid value: Win32_VolumeModel.Access [" + source.Access + "]");
                            break;
                        case "Automount":
                            // For non-enum properties with a null flag, the flag and the value are
                            // copied together with no validation.
                            this.IsAutomountNull = source.IsAutomountNull;
                            this.Automount = source.Automount;
                            break;
                        case "Availability":
                            this.IsAvailabilityNull = source.IsAvailabilityNull;
                            // Availability is checked the same way; a rejected value leaves its
                            // preset 0 and a log entry.
                            if (Enum.IsDefined(typeof (AvailabilityValues), (int) source.Availability))
                            {
                                this.Availability = (AvailabilityValues)source.Availability;
                            }
                            else
                                _Logger.Error("Invalid value: Win32_VolumeModel.Availability [" +
                                              source.Availability + "]");
                            break;
                        case "BlockSize":
                            // Selecting BlockSize copies both IsBlockSizeNull and BlockSize, so
                            // the flag never has to be requested as a separate name.
                            this.IsBlockSizeNull = source.IsBlockSizeNull;
                            this.BlockSize = source.BlockSize;
                            break;
                        case "BootVolume":
                            this.IsBootVolumeNull = source.IsBootVolumeNull;
                            this.BootVolume = source.BootVolume;
                            break;
                        case "Capacity":
                            this.IsCapacityNull = source.IsCapacityNull;
                            this.Capacity = source.Capacity;
                            break;
                        case "Caption":
                            // Caption has no null flag to copy, so its case assigns the value
                            // alone.
                            this.Caption = source.Caption;
                            break;
                        case "Compressed":
                            this.IsCompressedNull = source.IsCompressedNull;
                            this.Compressed = source.Compressed;
                            break;
                        case "ConfigManagerErrorCode":
                            this.IsConfigManagerErrorCodeNull = source.IsConfigManagerErrorCodeNull;
                            // The membership check is done on the raw integer before the cast. The
                            // log message on rejection includes the raw number in brackets.
                            if (
                                Enum.IsDefined(typeof (ConfigManagerErrorCodeValues),
                                    (int) source.ConfigManagerErrorCode))
                            {
                                this.ConfigManagerErrorCode = (ConfigManagerErrorCodeValues)
                                                              source.ConfigManagerErrorCode;
                            }
                            else
                                _Logger.Error("Invalid value: Win32_VolumeModel.ConfigManagerErrorCode [" +
                                              source.ConfigManagerErrorCode + "]");
                            break;
                        case "ConfigManagerUserConfig":
                            this.IsConfigManagerUserConfigNull = source.IsConfigManagerUserConfigNull;
                            this.ConfigManagerUserConfig = source.ConfigManagerUserConfig;
                            break;
                        case "CreationClassName":
                            // CreationClassName is a plain copy with no flag.
                            this.CreationClassName = source.CreationClassName;
                            break;
                        case "Description":
                            this.Description = source.Description;
                            break;
                        case "DeviceID":
                            this.DeviceID = source.DeviceID;
                            break;
                        case "DirtyBitSet":
                            this.IsDirtyBitSetNull = source.IsDirtyBitSetNull;
                            this.DirtyBitSet = source.DirtyBitSet;
                            break;
                        case "DriveLetter":
                            // DriveLetter has no null flag in either constructor and is assigned
                            // directly.
                            this.DriveLetter = source.DriveLetter;
                            break;
                        case "DriveType":
                            this.IsDriveTypeNull = source.IsDriveTypeNull;
                            // DriveType uses the enum pattern; IsDriveTypeNull is copied even when
                            // the value itself is rejected.
                            if (Enum.IsDefined(typeof (DriveTypeValues), (int) source.DriveType))
                            {
                                this.DriveType = (DriveTypeValues)source.DriveType;
                            }
                            else
                                _Logger.Error("Invalid value: Win32_VolumeModel.DriveType [" + source.DriveType +
                                              "]");
                            break;
                        case "ErrorCleared":
                            this.IsErrorClearedNull = source.IsErrorClearedNull;
                            this.ErrorCleared = source.ErrorCleared;
                            break;
                        case "ErrorDescription":
                            this.ErrorDescription = source.ErrorDescription;
                            break;
                        case "ErrorMethodology":
                            this.ErrorMethodology = source.ErrorMethodology;
                            break;
                        case "FileSystem":
                            this.FileSystem = source.FileSystem;
                            break;
                        case "FreeSpace":
                            // FreeSpace is copied with its null flag; Capacity must be named
                            // separately if it is wanted too.
                            this.IsFreeSpaceNull = source.IsFreeSpaceNull;
                            this.FreeSpace = source.FreeSpace;
                            break;
                        case "IndexingEnabled":
                            this.IsIndexingEnabledNull = source.IsIndexingEnabledNull;
                            this.IndexingEnabled = source.IndexingEnabled;
                            break;
                        case "InstallDate":
                            this.IsInstallDateNull = source.IsInstallDateNull;
                            this.InstallDate = source.InstallDate;
                            break;
                        case "Label":
                            // Label is copied alone, with no flag.
                            this.Label = source.Label;
                            break;
                        case "LastErrorCode":
                            // LastErrorCode and its null flag are copied together, with no enum
                            // check.
                            this.IsLastErrorCodeNull = source.IsLastErrorCodeNull;
                            this.LastErrorCode = source.LastErrorCode;
                            break;
                        case "ManagementClassName":
                            this.ManagementClassName = source.ManagementClassName;
                            break;
                        case "MaximumFileNameLength":
                            this.IsMaximumFileNameLengthNull = source.IsMaximumFileNameLengthNull;
                            this.MaximumFileNameLength = source.MaximumFileNameLength;
                            break;
                        case "Name":
                            // Name has no null flag; only the value is copied.
                            this.Name = source.Name;
                            break;
                        case "NumberOfBlocks":
                            this.IsNumberOfBlocksNull = source.IsNumberOfBlocksNull;
                            this.NumberOfBlocks = source.NumberOfBlocks;
                            break;
                        case "OriginatingNamespace":
                            this.OriginatingNamespace = source.OriginatingNamespace;
                            break;
                        case "PageFilePresent":
                            this.IsPageFilePresentNull = source.IsPageFilePresentNull;
                            this.PageFilePresent = source.PageFilePresent;
                            break;
                        case "PNPDeviceID":
                            // PNPDeviceID is a plain copy.
                            this.PNPDeviceID = source.PNPDeviceID;
                            break;
                        case "PowerManagementCapabilities":
                            // Same filtering as in the full constructor: entries are kept in order
                            // only if they are defined members, and each rejected entry is logged.
                            var resourceList = new List<PowerManagementCapabilitiesValues>();
                            // A null source array throws here. The outer catch logs it under this
                            // name and PowerManagementCapabilities is not assigned.
                            foreach (var resource in source.PowerManagementCapabilities)
                            {
                                if (Enum.IsDefined(typeof (PowerManagementCapabilitiesValues), (int) resource))
                                {
                                    resourceList.Add((PowerManagementCapabilitiesValues) resource);
                                }
                                else
                                    _Logger.Error(
                                        "Invalid value: Win32_VolumeModel.PowerManagementCapabilities [" + resource +
                                        "]");
                            }
                            // Assigned only when the loop completes, so a failure partway leaves
                            // the property unchanged.
                            this.PowerManagementCapabilities = resourceList.ToArray();
                            break;
                        case "PowerManagementSupported":
                            // The null flag is copied before the value, so a throwing value getter
                            // still leaves the flag set.
                            this.IsPowerManagementSupportedNull = source.IsPowerManagementSupportedNull;
                            this.PowerManagementSupported = source.PowerManagementSupported;
                            break;
                        case "Purpose":
                            this.Purpose = source.Purpose;
                            break;
                        case "QuotasEnabled":
                            this.IsQuotasEnabledNull = source.IsQuotasEnabledNull;
                            this.QuotasEnabled = source.QuotasEnabled;
                            break;
                        case "QuotasIncomplete":
                            this.IsQuotasIncompleteNull = source.IsQuotasIncompleteNull;
                            this.QuotasIncomplete = source.QuotasIncomplete;
                            break;
                        case "QuotasRebuilding":
                            this.IsQuotasRebuildingNull = source.IsQuotasRebuildingNull;
                            this.QuotasRebuilding = source.QuotasRebuilding;
                            break;
                        case "SerialNumber":
                            // SerialNumber is copied along with its null flag.
                            this.IsSerialNumberNull = source.IsSerialNumberNull;
                            this.SerialNumber = source.SerialNumber;
                            break;
                        case "Status":
                            // Status is copied alone; StatusInfo must be requested by its own
                            // name.
                            this.Status = source.Status;
                            break;
                        case "StatusInfo":
                            this.IsStatusInfoNull = source.IsStatusInfoNull;
                            // The last enum case. It behaves like the others: an undefined raw
                            // value is logged and StatusInfo keeps its preset 0.
                            if (Enum.IsDefined(typeof (StatusInfoValues), (int) source.StatusInfo))
                            {
                                this.StatusInfo = (StatusInfoValues)source.StatusInfo;
                            }
                            else
                                _Logger.Error("Invalid value: Win32_VolumeModel.StatusInfo [" + source.StatusInfo +
                                              "]");
                            break;
                        case "SupportsDiskQuotas":
                            this.IsSupportsDiskQuotasNull = source.IsSupportsDiskQuotasNull;
                            this.SupportsDiskQuotas = source.SupportsDiskQuotas;
                            break;
                        case "SupportsFileBasedCompression":
                            this.IsSupportsFileBasedCompressionNull = source.IsSupportsFileBasedCompressionNull;
                            this.SupportsFileBasedCompression = source.SupportsFileBasedCompression;
                            break;
                        case "SystemCreationClassName":
                            // SystemCreationClassName is a plain copy with no flag.
                            this.SystemCreationClassName = source.SystemCreationClassName;
                            break;
                        case "SystemName":
                            this.SystemName = source.SystemName;
                            break;
                        case "SystemVolume":
                            // SystemVolume and its null flag are copied together, flag first.
                            this.IsSystemVolumeNull = source.IsSystemVolumeNull;
                            this.SystemVolume = source.SystemVolume;
                            break;
                    }
                }
                catch (Exception err)
                {
                    // Logs under "Win32_VolumeModel." plus the requested name, so the entry shows
                    // which selected property failed. A null source sends every requested name
                    // here in turn.
                    _Logger.Error("Win32_VolumeModel." + selectedProperty, err);
                }
            }
        }
    }
}
