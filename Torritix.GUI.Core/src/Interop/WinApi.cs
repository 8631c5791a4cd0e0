using System;
using System.Runtime.InteropServices;

namespace Torritix.GUI.Core.Interop
{
    /// <summary>
    /// Calls into user32.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Brings the window to the foreground and activates it; false when Windows refused.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
