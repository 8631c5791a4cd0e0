using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.FrameworkCore.ApplicationModel
{
    /// <summary>
    /// How the running application was installed.
    /// </summary>
    public static class ApplicationRuntime
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, char[] packageFullName);

        /// <summary>
        /// True when the process runs with a package identity (a containerized, universal app).
        /// </summary>
        public static bool IsContainerized
        {
            get
            {
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return false;
                }
                try
                {
                    int length = 0;
                    return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
                }
                catch (EntryPointNotFoundException)
                {
                    // Windows before 8 has no packages.
                    return false;
                }
            }
        }
    }
}
