using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_EncryptableVolume: a volume's BitLocker state. The methods return WMI's result code
    /// (0 on success, 0x80310060 for a locked volume).
    /// </summary>
    public class EncryptableVolume : WmiObject
    {
        private const string _Scope = @"root\CIMV2\Security\MicrosoftVolumeEncryption";
        private const string _ClassName = "Win32_EncryptableVolume";

        private EncryptableVolume(IManagementInstance instance) : base(_Scope, _ClassName, instance) { }

        public static IEnumerable<EncryptableVolume> GetInstances()
        {
            return Query(_Scope, _ClassName).Select(instance => new EncryptableVolume(instance)).ToList();
        }

        public string DeviceID => Get<string>();
        public string DriveLetter => Get<string>();

        /// <summary>
        /// protectionStatus: 0 off, 1 on, 2 unknown (locked).
        /// </summary>
        public uint GetProtectionStatus(out uint protectionStatus)
        {
            IDictionary<string, object> result = Invoke("GetProtectionStatus");
            protectionStatus = Out<uint>(result, "ProtectionStatus");
            return Out<uint>(result, "ReturnValue");
        }

        /// <summary>
        /// conversionStatus: 0 fully decrypted, 1 fully encrypted, 2 encrypting, 3 decrypting,
        /// 4 and 5 paused.
        /// </summary>
        public uint GetConversionStatus(uint precisionFactor, out uint conversionStatus, out uint encryptionPercentage, out uint encryptionFlags, out uint wipingStatus, out uint wipingPercentage)
        {
            IDictionary<string, object> result = Invoke("GetConversionStatus", new Dictionary<string, object> { ["PrecisionFactor"] = precisionFactor });
            conversionStatus = Out<uint>(result, "ConversionStatus");
            encryptionPercentage = Out<uint>(result, "EncryptionPercentage");
            encryptionFlags = Out<uint>(result, "EncryptionFlags");
            wipingStatus = Out<uint>(result, "WipingStatus");
            wipingPercentage = Out<uint>(result, "WipingPercentage");
            return Out<uint>(result, "ReturnValue");
        }

        /// <summary>
        /// Suspends the protection until disableCount reboots have passed.
        /// </summary>
        public uint DisableKeyProtectors(uint disableCount)
        {
            return Out<uint>(Invoke("DisableKeyProtectors", new Dictionary<string, object> { ["DisableCount"] = disableCount }), "ReturnValue");
        }
    }
}
