namespace Torritix.Obviria.FrameworkCore
{
    public static class OperatingSystemInfo
    {
        /// <summary>
        /// The version of the running Windows (Win32_OperatingSystem.Version, "10.0.22631").
        /// </summary>
        public static string GetOSVersion()
        {
            return new WMI.OperatingSystem().Version;
        }
    }
}
