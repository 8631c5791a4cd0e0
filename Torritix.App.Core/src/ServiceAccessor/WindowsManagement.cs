using System;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.WindowsManagement;

namespace Torritix.App.Core.ServiceAccessor
{
    /// <summary>
    /// The machine's boot time and restart, through the service's "WindowsManagement.Principal"
    /// module.
    /// </summary>
    public static class WindowsManagement
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(WindowsManagement));

        public static DateTime LastRebootTime()
        {
            DateTime lastBootUpTime = DateTime.MinValue;
            OperatingSystemHandler().ExecuteCommand(os => lastBootUpTime = os.Get(new[] { "LastBootUpTime" }).LastBootUpTime);
            return lastBootUpTime;
        }

        /// <summary>
        /// Asks the service to restart the machine; false when the request failed.
        /// </summary>
        public static bool DoSystemRestart()
        {
            try
            {
                OperatingSystemHandler().ExecuteCommand(os => os.Reboot());
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error("The restart request failed.", exception);
                return false;
            }
        }

        private static ServiceHandler<IWin32_OperatingSystem> OperatingSystemHandler()
        {
            return new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));
        }
    }
}
