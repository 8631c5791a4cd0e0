// Stand-in for Windows' Service Control Manager status query (ServiceController.Status), for
// Mono, where mono-service stands in for the Service Control Manager. mono-service writes the
// service's process id into its lock file (-l:); the README's start command puts it at
// /tmp/<service name>.lock (TORRITIX_SERVICE_LOCK_DIR changes the folder). A service runs when
// that process is alive.
using System;
using System.IO;

namespace Torritix.Stubs.ServiceControl
{
    public static class ServiceControlManager
    {
        public static bool IsRunning(string serviceName)
        {
            string lockDirectory = Environment.GetEnvironmentVariable("TORRITIX_SERVICE_LOCK_DIR") ?? "/tmp";
            string lockFile = Path.Combine(lockDirectory, serviceName + ".lock");
            if (!File.Exists(lockFile) || !int.TryParse(File.ReadAllText(lockFile).Trim(), out int processId))
            {
                return false;
            }

            string commandLine = Path.Combine("/proc", processId.ToString(), "cmdline");
            return File.Exists(commandLine) && File.ReadAllText(commandLine).Contains("mono-service");
        }
    }
}
