using System;
using System.ServiceProcess;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Stubs.ServiceControl;

namespace Torritix.App.Core.ServiceAccessor
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Asks the Service Control Manager whether the service runs; throws when it is not
        /// installed or is disabled. Off Windows, the stand-in answers from mono-service.
        /// </summary>
        public static bool GetServiceRunningStatus(string serviceName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return ServiceControlManager.IsRunning(serviceName);
            }
            return GetServiceControllerStatus(serviceName);
        }

        /// <summary>
        /// Apart, so that Mono (whose ServiceController lacks StartType) never compiles it.
        /// </summary>
        private static bool GetServiceControllerStatus(string serviceName)
        {
            using (var serviceController = new ServiceController(serviceName))
            {
                ServiceControllerStatus status;
                try
                {
                    status = serviceController.Status;
                }
                catch (InvalidOperationException)
                {
                    throw new ServiceNotInstalledException(serviceName);
                }
                if (serviceController.StartType == ServiceStartMode.Disabled)
                {
                    throw new ServiceDisabledException(serviceName);
                }
                return status == ServiceControllerStatus.Running;
            }
        }
    }
}
