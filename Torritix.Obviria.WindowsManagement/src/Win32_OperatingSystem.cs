/*
 * WCF service that reports operating-system data and reboots the machine; each call builds a fresh
 * OperatingSystem, so no state is kept between calls.
 */
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;
using System.Linq;
using System.ServiceModel;

namespace Torritix.Obviria.WindowsManagement
{
    /// <summary>
    /// One service object serves all clients, which works because the class has no instance fields.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Win32_OperatingSystem : IWin32_OperatingSystem
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Win32_OperatingSystem));
        public Win32_OperatingSystemModel Get()
        {
            return new Win32_OperatingSystemModelFinal(new OperatingSystem());
        }
        public Win32_OperatingSystemModel Get(string[] selectedProperties)
        {
            return new Win32_OperatingSystemModelFinal(new OperatingSystem(), selectedProperties);
        }

        public void Reboot()
        {
            new OperatingSystem().Reboot();
        }
    }
}
