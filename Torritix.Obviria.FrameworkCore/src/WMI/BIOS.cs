/*
 * Lists the machine's Win32_BIOS instances as wrappers whose properties read the same-named WMI
 * property from the kept instance each time they are accessed.
 */
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.WMI
{
    /// <summary>
    /// Win32_BIOS: the service tag and the BIOS version.
    /// </summary>
    public class BIOS : WmiObject
    {
        private const string _Scope = @"root\CIMV2";
        private const string _ClassName = "Win32_BIOS";

        private BIOS(IManagementInstance instance) : base(_Scope, _ClassName, instance) { }

        public static IEnumerable<BIOS> GetInstances()
        {
            // ToList builds all wrappers at this call rather than on each enumeration.
            return Query(_Scope, _ClassName).Select(instance => new BIOS(instance)).ToList();
        }

        public string SerialNumber => Get<string>();
        public string SMBIOSBIOSVersion => Get<string>();
    }
}
