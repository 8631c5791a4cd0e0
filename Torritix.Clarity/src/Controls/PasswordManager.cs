using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// Moves passwords between the plain strings of the settings and the SecureString of a
    /// PasswordBox binding.
    /// </summary>
    public static class PasswordManager
    {
        public static SecureString ConvertStringToSecureString(string value)
        {
            var secure = new SecureString();
            foreach (char c in value ?? string.Empty)
            {
                secure.AppendChar(c);
            }

            secure.MakeReadOnly();
            return secure;
        }

        public static string ConvertSecureStringToString(SecureString value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            IntPtr buffer = Marshal.SecureStringToBSTR(value);
            try
            {
                return Marshal.PtrToStringBSTR(buffer);
            }
            finally
            {
                Marshal.ZeroFreeBSTR(buffer);
            }
        }
    }
}
