using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.FrameworkCore.WMI;

namespace Torritix.App.Core.Utilities
{
    /// <summary>
    /// BitLocker on the machine's boot volumes, read from WMI.
    /// </summary>
    public static class BitLocker
    {
        /// <summary>
        /// True when a boot volume is protected (protection status 1 on, or 2 unknown: locked).
        /// </summary>
        public static bool IsBitLockerEnabled()
        {
            return BootVolumes().Any(volume => volume.GetProtectionStatus(out uint protectionStatus) == 0 && (protectionStatus == 1 || protectionStatus == 2));
        }

        /// <summary>
        /// True while a boot volume is being encrypted (conversion status 2) or decrypted (3).
        /// </summary>
        public static bool IsBitLockerOperationInProgress()
        {
            return BootVolumes().Any(volume => volume.GetConversionStatus(0, out uint conversionStatus, out _, out _, out _, out _) == 0 && (conversionStatus == 2 || conversionStatus == 3));
        }

        private static IEnumerable<EncryptableVolume> BootVolumes()
        {
            var bootVolumeIds = new HashSet<string>(Volume.GetInstances().Where(volume => volume.BootVolume).Select(volume => volume.DeviceID));
            return EncryptableVolume.GetInstances().Where(volume => bootVolumeIds.Contains(volume.DeviceID));
        }
    }
}
