using Torritix.Obviria.Interop;

namespace Torritix.App.Core.Interop
{
    public static class PInvoke
    {
        /// <summary>
        /// True when the machine runs on AC power (kernel32's power status; the device stand-in
        /// off Windows).
        /// </summary>
        public static bool IsSystemPluggedIn()
        {
            return PlatformAPI.IsSystemPluggedIn();
        }
    }
}
