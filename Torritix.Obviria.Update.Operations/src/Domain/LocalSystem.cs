/*
 * Inspects and adjusts the local Windows machine: it creates a System Restore point, reads the
 * hardware model, checks AC power, and queries or suspends BitLocker on boot volumes through WMI
 * wrappers. Creating a restore point overrides one registry value and then puts it back, so the
 * save and restore helpers must run as a pair around the WMI calls. The model and SKU lookups
 * share one cached ComputerSystem instance. SetClassForTest replaces that instance with null, so
 * those lookups return fixed test strings. The BitLocker methods match encryptable volumes to boot
 * volumes by DeviceID before inspecting each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using _Registry = Torritix.Obviria.FrameworkCore.Storage.Registry;
using _WmiSystemRestore = Torritix.Obviria.FrameworkCore.WMI.SystemRestore;
using Torritix.Obviria.Interop;
using Torritix.Obviria.FrameworkCore.WMI;
using Microsoft.Win32;

namespace Torritix.Obviria.Update.Operations.Domain
{
    internal class LocalSystem
    {
        private static readonly Logger.ILog _Logger = Logger.LogManager.GetLogger(typeof(LocalSystem));
        /// <summary>
        /// Queried once, when the class is first used. Single requires exactly one ComputerSystem
        /// instance, otherwise type initialization fails. The field becomes null only through
        /// SetClassForTest.
        /// </summary>
        private static ComputerSystem _System = ComputerSystem.GetInstances().Cast<ComputerSystem>().Single();
        private const string _SystemRestoreFrequencyValuePath = @"HKLM\Software\Microsoft\Windows NT\CurrentVersion\SystemRestore\SystemRestorePointCreationFrequency";
        private const string _SystemRestoreEnabledValuePath = @"HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion\SystemRestore\RPSessionInterval";
        /// <summary>
        /// Read only when _System is null, to choose which test model name GetModel returns.
        /// </summary>
        private static bool _isServer = false;


        /// <summary>
        /// Returns true only when both the begin and end restore point calls succeed. A disabled
        /// System Restore, a failed WMI call or any logged exception gives false. The frequency
        /// value is forced to zero before the two calls, so Windows does not skip the new point
        /// because another was created recently, and it is put back afterwards.
        /// </summary>
        public static bool CreateSystemRestore(string restorePointName)
        {
            try
            {
                if (!IsSystemRestoreEnabled())
                {
                    _Logger.Info("System Restore is disabled");
                    return false;
                }

                // Presence is recorded so that the value can later be restored if it existed or
                // deleted if it was absent.
                bool hasRestoreFrequencyValue = _Registry.GetValue(_SystemRestoreFrequencyValuePath, null) != null;
                int oldRestoreFrequency = SaveCurrentRestoreFrequency(hasRestoreFrequencyValue);

                // The begin and end calls use the same name, so together they bracket one change.
                if (!_WmiSystemRestore.CreateRestorePoint(restorePointName, _WmiSystemRestore.SystemRestoreEventType.BeginSystemChange, _WmiSystemRestore.SystemRestorePointType.DeviceDriverInstall))
                {
                    return false;
                }

                if (!_WmiSystemRestore.CreateRestorePoint(restorePointName, _WmiSystemRestore.SystemRestoreEventType.EndSystemChange, _WmiSystemRestore.SystemRestorePointType.DeviceDriverInstall))
                {
                    return false;
                }

                RestoreCurrentRestoreFrequency(hasRestoreFrequencyValue, oldRestoreFrequency);

                return true;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the current frequency, or 0 when the value did not exist, and writes 0 in both
        /// cases. The caller hands this return and the same flag to RestoreCurrentRestoreFrequency.
        /// </summary>
        private static int SaveCurrentRestoreFrequency(bool hasRestoreFrequencyValue)
        {
            int regValue = 0;
            if (hasRestoreFrequencyValue)
            {
                // The cast assumes a DWORD value. Any other type throws, and CreateSystemRestore
                // catches it.
                regValue = (int)_Registry.GetValue(_SystemRestoreFrequencyValuePath, 0);
                _Registry.SetValue(_SystemRestoreFrequencyValuePath, 0, RegistryValueKind.DWord);
            }
            else
            {
                _Registry.SetValue(_SystemRestoreFrequencyValuePath, 0, RegistryValueKind.DWord);
            }
            return regValue;
        }

        /// <summary>
        /// A missing value counts as 0, so only an explicit value of 1 reports System Restore as
        /// enabled. For example, 0 or 2 both give false.
        /// </summary>
        private static bool IsSystemRestoreEnabled()
        {
            return ((int?)_Registry.GetValue(_SystemRestoreEnabledValuePath, null) ?? 0) == 1;
        }

        /// <summary>
        /// Undoes SaveCurrentRestoreFrequency when given the same flag. A value that already
        /// existed gets its saved number back, and a value created only for this run is deleted.
        /// </summary>
        private static void RestoreCurrentRestoreFrequency(bool hasRestoreFrequencyValue, int oldRestoreFrequency)
        {
            if (hasRestoreFrequencyValue)
            {
                _Registry.SetValue(_SystemRestoreFrequencyValuePath, oldRestoreFrequency, RegistryValueKind.DWord);
            }
            else
            {
                _Registry.DeleteValue(_SystemRestoreFrequencyValuePath);
            }
        }

        public static string SystemModel()
        {
            string model = GetModel();
            _Logger.Info($"SystemModelNumber [{model}]");
            return model;
        }

        /// <summary>
        /// Case-insensitive match anywhere in the model string. For example, "PowerEdge R740" and
        /// the test model "PoweredgeTestModel" give true, while "TestModel" gives false.
        /// </summary>
        public static bool IsServer()
        {
            return Regex.IsMatch(SystemModel(), "poweredge", RegexOptions.IgnoreCase);
        }

        public static bool IsPowerAdapterConnected()
        {
            bool isPowerAdapterConnected = false;

            isPowerAdapterConnected = PlatformAPI.IsSystemPluggedIn();

            // The call yields only a boolean, so a false result is logged as offline or unknown.
            _Logger.Info(isPowerAdapterConnected ? "Power Adapter Status [Online]" : "Power Adapter Status [Offline or Unknown]");
            return isPowerAdapterConnected;
        }

        //TPM section
        public static bool IsBitLockerEnabledOnAnyVolume()
        {
            bool isBitlockerEnabled = false;

            // Stops at the first volume whose protection status is 1 or 2. Every encryptable
            // volume counts here, not only boot volumes.
            foreach (EncryptableVolume volume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>())
            {
                volume.GetProtectionStatus(out uint protectionStatus);
                if (protectionStatus == 1 || protectionStatus == 2)
                {
                    isBitlockerEnabled = true;
                    break;
                }
            }

            var result = isBitlockerEnabled ? "BitLocker is Enabled on at least one drive" : "BitLocker is Disabled";

            _Logger.Info(result);

            return isBitlockerEnabled;
        }

        //TPM section
        public static bool IsBitLockerEnabledOnAnyOSVolume()
        {
            var encryptedList = new List<EncryptableVolume>();
            // Keeps only boot volumes. The join below then keeps only encryptable volumes whose
            // DeviceID matches one of them, so data drives are ignored.
            var osVolume = Volume.GetInstances().Cast<Volume>().Where(volume => volume.BootVolume.Equals(true));

            foreach (var volume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>().Join(osVolume, encryptedvolume => encryptedvolume.DeviceID, osVolume => osVolume.DeviceID, (encryptedvolume, osVolume) => encryptedvolume))
            {
                volume.GetProtectionStatus(out uint protectionStatus);
                if (protectionStatus == 1 || protectionStatus == 2)
                {
                    encryptedList.Add(volume);
                }
            }

            // The count covers only OS volumes with status 1 or 2. The method returns true when at
            // least one was found.
            var res = encryptedList.Any() ? $"BitLocker is enabled on at least [{encryptedList.Count}] OS volume(s)" : $"Bitlocker in not enabled on any OS volume";
            _Logger.Info(res);
            return encryptedList.Any();
        }

        //TPM section
        public static bool IsBitLockerOperationInProgress()
        {
            var encryptedList = new List<EncryptableVolume>();
            var osVolume = Volume.GetInstances().Cast<Volume>().Where(volume => volume.BootVolume.Equals(true));

            foreach (var volume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>().Join(osVolume, encryptedvolume => encryptedvolume.DeviceID, osVolume => osVolume.DeviceID, (encryptedvolume, osVolume) => encryptedvolume))
            {
                const uint all = 0;
                // Only the conversion status output is used; the other outputs are discarded. A
                // nonzero rc means the status was not read, so that volume is never counted as in
                // progress.
                uint rc = volume.GetConversionStatus(all, out var conversionStatus, out _, out _, out _, out _);
                if (rc == 0)
                {
                    // A conversion status of 2 or 3 counts as an operation under way. Any other
                    // value is logged as no activity.
                    if (conversionStatus == 2 || conversionStatus == 3)
                    {
                        _Logger.Info(!String.IsNullOrEmpty(volume.DriveLetter)
                            ? $"BitLocker activity is detected for Volume [{volume.DriveLetter}]"
                            : $"BitLocker activity is detected for DeviceID [{volume.DeviceID}]");

                        encryptedList.Add(volume);
                    }
                    else
                    {
                        _Logger.Info(!String.IsNullOrEmpty(volume.DriveLetter)
                            ? $"BitLocker activity is not detected for Volume [{volume.DriveLetter}]"
                            : $"BitLocker activity is not detected for DeviceID [{volume.DeviceID}]");
                    }
                }
                else if (rc == 0x80310060) // FVE_E_LOCKED_VOLUME
                {
                    _Logger.Info(!String.IsNullOrEmpty(volume.DriveLetter)
                        ? $"BitLocker has a locked volume for {volume.DriveLetter}"
                        : $"BitLocker has is has a locked DeviceID {volume.DeviceID}");
                }
                else
                {
                    // Unexpected return codes are only logged as warnings, so those volumes do not
                    // make the method return true.
                    _Logger.Warn($"Warning unable to check if BitLocker operation is in progress. BitLocker has return code: {rc}");
                }
            }

            return encryptedList.Any();
        }

        //TPM section
        public static bool SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> bitLockerOsVolumes)
        {
            bool isBitLockerSuspended = false;
            bitLockerOsVolumes = new List<EncryptableVolume>();
            var osVolume = Volume.GetInstances().Cast<Volume>().Where(volume => volume.BootVolume.Equals(true));

            foreach (var volume in EncryptableVolume.GetInstances().Cast<EncryptableVolume>().Join(osVolume, encryptedvolume => encryptedvolume.DeviceID, osVolume => osVolume.DeviceID, (encryptedvolume, osVolume) => encryptedvolume))
            {
                volume.GetProtectionStatus(out uint protectionStatus);
                if (protectionStatus == 1 || protectionStatus == 2)
                {
                    var retCode = volume.DisableKeyProtectors(1);
                    if (retCode == 0x0)
                    {
                        _Logger.Info(!String.IsNullOrEmpty(volume.DriveLetter)
                            ? $"BitLocker has been suspended for volume for {volume.DriveLetter}"
                            : $"BitLocker has been suspended for DeviceID {volume.DeviceID}");

                        isBitLockerSuspended = true;
                        bitLockerOsVolumes.Add(volume);
                    }
                    else if (retCode == 0x80310060)
                    {
                        _Logger.Info(!String.IsNullOrEmpty(volume.DriveLetter)
                            ? $"BitLocker has a locked volume for {volume.DriveLetter}"
                            : $"BitLocker has is has a locked DeviceID {volume.DeviceID}");
                    }
                    else
                    {
                        _Logger.Warn($"Unable to suspend BitLocker. Return code: {retCode}");
                    }
                }
            }

            return isBitLockerSuspended;
        }

        public static bool IsTrustedPlatformModuleUtilized()
        {
            bool isTpmUtilized = false;
            var tpm = new Tpm();

            tpm.IsActivated(out bool isActivated);
            tpm.IsEnabled(out bool isEnabled);
            tpm.IsOwned(out bool isOwned);

            // All three flags must be true. Any false flag leaves the result false.
            if (isActivated && isEnabled && isOwned)
            {
                isTpmUtilized = true;
            }

            return isTpmUtilized;
        }

        /// <summary>
        /// Returns a fixed test name when SetClassForTest has cleared _System, choosing the server
        /// name from _isServer. Otherwise it returns the WMI model.
        /// </summary>
        private static string GetModel()
        {
            if (_System is null)
            {
                if (_isServer)
                {
                    return "PoweredgeTestModel";
                }
                else
                {
                    return "TestModel";
                }
            }
            else
            {
                return _System.Model;
            }            
        }

        
        /// <summary>
        /// Uses the same null fallback as GetModel but has no server variant, so it returns
        /// "TestSku" whatever _isServer holds.
        /// </summary>
        private static string GetSystemSkuNumber()
        {
            if (_System != null)
            {
                return _System.ChassisSKUNumber;
            }
            else
            {
                return "TestSku";
            }
        }

        /// <summary>
        /// Call this before model or SKU queries in tests. Nothing in this class reassigns _System
        /// afterwards, so the WMI instance stays discarded for the rest of the process.
        /// </summary>
        public static void SetClassForTest(bool isServer = false)
        {
            _System = null;
            _isServer = isServer;
        }
    }
}
