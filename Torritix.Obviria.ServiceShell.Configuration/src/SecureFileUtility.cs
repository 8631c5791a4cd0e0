/*
 * Creates a folder and replaces its access list with full-control rules for LocalSystem and
 * Administrators alone, cutting off rules inherited from the parent. The outcome is recorded under
 * the folder's full path. SecureDirectoryTree must run first. ReportSecureDirectoryTreeResults
 * later looks the path up and logs one of three cases: never attempted, secured, or failed with
 * the stored exception.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Configuration
{
    /// <summary>
    /// Restricts a folder of the service to SYSTEM and Administrators. The outcome is kept per
    /// folder, because the logger may not be configured yet when the folder is secured, and is
    /// written to the log by ReportSecureDirectoryTreeResults.
    /// </summary>
    public static class SecureFileUtility
    {
        /// <summary>
        /// Keys are full paths compared without case, so paths that differ only in letter case
        /// share one entry; a null value means success.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Exception> _Results = new ConcurrentDictionary<string, Exception>(StringComparer.OrdinalIgnoreCase);

        public static void SecureDirectoryTree(DirectoryInfo directory, bool recursive)
        {
            Exception result = null;
            try
            {
                directory.Create();
                var security = new DirectorySecurity();
                // Protects the list from inheritance and discards the inherited rules instead of
                // copying them, so only the two rules added below apply.
                security.SetAccessRuleProtection(true, false);
                // With recursive false the rules cover the folder itself, and its files and
                // subfolders receive nothing from it.
                var inheritance = recursive ? InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit : InheritanceFlags.None;
                foreach (var sid in new[] { WellKnownSidType.LocalSystemSid, WellKnownSidType.BuiltinAdministratorsSid })
                {
                    security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(sid, null), FileSystemRights.FullControl, inheritance, PropagationFlags.None, AccessControlType.Allow));
                }
                directory.SetAccessControl(security);
            }
            catch (Exception exception)
            {
                result = exception;
            }
            // A later call for the same folder overwrites the earlier outcome.
            _Results[directory.FullName] = result;
        }

        public static void ReportSecureDirectoryTreeResults(ILog logger, string directoryPathName)
        {
            // Path.GetFullPath resolves a relative name against the current directory, so it is
            // looked up in the same form as DirectoryInfo.FullName.
            if (!_Results.TryGetValue(Path.GetFullPath(directoryPathName), out Exception result))
            {
                logger.Warn($"'{directoryPathName}' was not secured");
            }
            else if (result == null)
            {
                logger.Info($"'{directoryPathName}' is secured");
            }
            else
            {
                logger.Warn($"'{directoryPathName}' could not be secured", result);
            }
        }
    }
}
