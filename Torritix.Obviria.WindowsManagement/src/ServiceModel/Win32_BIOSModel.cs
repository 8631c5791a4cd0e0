/*
 * Data contract carrying two BIOS values, the serial number and the SMBIOS BIOS version, which
 * Win32_BIOS.Get copies from WMI.
 */
using System.Runtime.Serialization;

namespace Torritix.Obviria.WindowsManagement.ServiceModel
{
    [DataContract]
    public class Win32_BIOSModel
    {
        /// <summary>
        /// The service tag.
        /// </summary>
        [DataMember] public string SerialNumber { get; set; }
        [DataMember] public string SMBIOSBIOSVersion { get; set; }
    }
}
