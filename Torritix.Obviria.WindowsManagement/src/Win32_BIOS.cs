/*
 * WCF service that reads the BIOS through the WMI wrapper and returns its serial number and SMBIOS
 * version.
 */
using System.Linq;
using System.ServiceModel;
using Torritix.Obviria.WindowsManagement.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class Win32_BIOS : IWin32_BIOS
    {
        public Win32_BIOSModel Get()
        {
            // Single throws when WMI yields no BIOS or more than one, and the exception's detail
            // then reaches the caller in the fault.
            FrameworkCore.WMI.BIOS bios = FrameworkCore.WMI.BIOS.GetInstances().Single();
            return new Win32_BIOSModel { SerialNumber = bios.SerialNumber, SMBIOSBIOSVersion = bios.SMBIOSBIOSVersion };
        }
    }
}
