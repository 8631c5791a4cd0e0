using System.Runtime.InteropServices;
using Torritix.Obviria.FrameworkCore.WMI;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// The users logged on to the machine.
    /// </summary>
    public static class LogonUser
    {
        private const uint NO_SESSION = 0xFFFFFFFF;

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// True when a user session is attached to the console. Off Windows the service sees no
        /// console session.
        /// </summary>
        public static bool AnyActiveConsoleSession => ManagementProvider.IsWindows && WTSGetActiveConsoleSessionId() != NO_SESSION;
    }
}
