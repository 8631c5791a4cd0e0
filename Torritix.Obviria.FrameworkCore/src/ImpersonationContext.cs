using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Runs code under the Windows token of another process (for example the user's explorer.exe).
    /// </summary>
    public sealed class ImpersonationContext
    {
        private const uint TOKEN_DUPLICATE = 0x0002;
        private const uint TOKEN_IMPERSONATE = 0x0004;
        private const uint TOKEN_QUERY = 0x0008;

        private readonly IntPtr _Token;

        private ImpersonationContext(IntPtr token)
        {
            _Token = token;
        }

        public static ImpersonationContext From(Process process)
        {
            if (!OpenProcessToken(process.Handle, TOKEN_DUPLICATE | TOKEN_IMPERSONATE | TOKEN_QUERY, out IntPtr token))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return new ImpersonationContext(token);
        }

        /// <summary>
        /// Impersonates the token on this thread until the result is disposed. The process token
        /// is closed here; the impersonation keeps its own copy.
        /// </summary>
        public IDisposable Impersonate()
        {
            try
            {
                return WindowsIdentity.Impersonate(_Token);
            }
            finally
            {
                CloseHandle(_Token);
            }
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);
    }
}
