using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Torritix.Obviria.Verification
{
    /// <summary>
    /// Names of one algorithm share a value.
    /// </summary>
    public enum HashType
    {
        Md5,
        MD5 = Md5,
        SHA,
        SHA1 = SHA,
        SHA256,
        SHA_256 = SHA256,
        SHA_384,
        SHA_512
    }

    /// <summary>
    /// Checks the Authenticode signature and the hash of files that the service loads or runs.
    /// </summary>
    public static class VerificationProvider
    {
        private const string TORRITIX_ORGANIZATION = "O=Torritix";

        /// <summary>
        /// True when the file's Authenticode signature is valid and chains to a trusted root.
        /// </summary>
        public static bool IsSigned(string filePathName)
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? WinVerifyTrust(filePathName) : OpenSslVerify(filePathName, out string signerSubject);
        }

        /// <summary>
        /// True when the file is validly signed and its signer is Torritix.
        /// </summary>
        public static bool IsTorritixSigned(string filePathName)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mono reads the signer of PE files only; osslsigncode names it for cabs too.
                return OpenSslVerify(filePathName, out string signerSubject) && signerSubject.Split('/').Contains(TORRITIX_ORGANIZATION);
            }

            if (!IsSigned(filePathName))
            {
                return false;
            }

            var signer = X509Certificate.CreateFromSignedFile(filePathName);
            return signer.Subject.Split(',').Select(part => part.Trim()).Contains(TORRITIX_ORGANIZATION);
        }

        /// <summary>
        /// True when the file's signature is valid and its signer is Torritix; false also when the
        /// check itself fails.
        /// </summary>
        public static bool SafeIsTorritixSigned(this string filePathName)
        {
            try
            {
                return IsTorritixSigned(filePathName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The catalog's hash algorithm (Torritix.Obviria.Update.HashAlgorithm) mapped to its HashType.
        /// </summary>
        public static bool VerifyHash(string filePathName, string expectedHash, Update.HashAlgorithm hashAlgorithm)
        {
            var hashTypes = new[] { HashType.Md5, HashType.SHA1, HashType.SHA_256, HashType.SHA_384, HashType.SHA_512 };
            return VerifyHash(filePathName, expectedHash, hashTypes[(int)hashAlgorithm]);
        }

        public static bool VerifyHash(string filePathName, string expectedHash, HashType hashType = HashType.Md5)
        {
            using (HashAlgorithm algorithm = CreateAlgorithm(hashType))
            using (var stream = File.OpenRead(filePathName))
            {
                string actualHash = BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-", string.Empty);
                return string.Equals(actualHash, expectedHash?.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }

        private static HashAlgorithm CreateAlgorithm(HashType hashType)
        {
            switch (hashType)
            {
                case HashType.Md5:
                    return MD5.Create();
                case HashType.SHA:
                    return SHA1.Create();
                case HashType.SHA_384:
                    return SHA384.Create();
                case HashType.SHA_512:
                    return SHA512.Create();
                default:
                    return SHA256.Create();
            }
        }

        /// <summary>
        /// Off Windows, osslsigncode checks the signature, the file's digest and the chain against
        /// the machine's trusted roots.
        /// </summary>
        private static bool OpenSslVerify(string filePathName, out string signerSubject)
        {
            var startInfo = new ProcessStartInfo("osslsigncode", $"verify -in \"{filePathName}\" -CAfile /etc/ssl/certs/ca-certificates.crt")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                // The first "Subject: /CN=…/O=…" line is the signer's.
                signerSubject = output.Split('\n').Select(line => line.Trim()).FirstOrDefault(line => line.StartsWith("Subject:", StringComparison.Ordinal))?.Substring(8).Trim() ?? string.Empty;
                return process.ExitCode == 0;
            }
        }

        private static bool WinVerifyTrust(string filePathName)
        {
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = (uint)Marshal.SizeOf<WINTRUST_FILE_INFO>(), pcwszFilePath = filePathName };
            IntPtr pFileInfo = Marshal.AllocHGlobal(Marshal.SizeOf<WINTRUST_FILE_INFO>());
            try
            {
                Marshal.StructureToPtr(fileInfo, pFileInfo, false);
                var data = new WINTRUST_DATA
                {
                    cbStruct = (uint)Marshal.SizeOf<WINTRUST_DATA>(),
                    dwUIChoice = 2,          // WTD_UI_NONE
                    fdwRevocationChecks = 0, // WTD_REVOKE_NONE
                    dwUnionChoice = 1,       // WTD_CHOICE_FILE
                    pFile = pFileInfo,
                    dwStateAction = 0
                };
                Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); // WINTRUST_ACTION_GENERIC_VERIFY_V2
                return WinVerifyTrust(IntPtr.Zero, ref action, ref data) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(pFileInfo);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public uint cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public uint cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public uint dwUIChoice;
            public uint fdwRevocationChecks;
            public uint dwUnionChoice;
            public IntPtr pFile;
            public uint dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public uint dwProvFlags;
            public uint dwUIContext;
            public IntPtr pSignatureSettings;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid action, ref WINTRUST_DATA data);
    }
}
