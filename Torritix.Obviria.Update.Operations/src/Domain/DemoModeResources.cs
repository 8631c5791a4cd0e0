/*
 * Locates the demo-mode installer packages. It reads a configured CAB path, checks it, unpacks it
 * into a DemoMode folder under the service temp path and returns the extracted executable that
 * matches an update category. A separate check compares an update file's MD5 against a built-in
 * hash chosen by the demo file's name. Failures are logged and reported as an empty string or
 * false. FileHashes serves both as the list of files that must exist after extraction and as the
 * hash lookup table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Verification;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Manage Demo Mode Resources
    /// </summary>
    public static class DemoModeResources
    {
        #region Constants

        private const string DemoModeFolder = "DemoMode";
        /// <summary>
        /// Compared without the leading dot and ignoring case, so .cab, .Cab and .CAB all pass.
        /// </summary>
        private const string DemoModeFileExtension = "CAB";
        private const string BiosAndDriverDupDemoFile = "DemoDupv2.exe";
        private const string DupDemoFile = "DemoDupv3.exe";

        #endregion Constants

        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(DemoModeResources));

        #endregion Fields

        #region Properties

        /// <summary>
        /// Returns the MD5 hashes of the proprietary files.
        /// </summary>
        private static Dictionary<string, string> FileHashes => new Dictionary<string, string>
        {
            { BiosAndDriverDupDemoFile, "321B5E0F8C49D76D67C909EB8EE3B79F" },
            { DupDemoFile, "B4013137253C3067E00E75FE3F2B8EAE" }
        };

        /// <summary>
        /// Recomputed on each use from the configured temp path; extraction, verification and the
        /// returned file path all rely on it.
        /// </summary>
        private static string ExtractLocation => Path.Combine(ServiceCfg.ApplicationData.TempPath, DemoModeFolder);

        #endregion Properties

        #region Methods

        public static string GetDemoDupResource(Category dupCategory)
        {
            Logger.Debug("Demo Mode: Checking registry for Demo DUP resources.");

            // An empty string is returned on every failure path, so callers cannot tell a bad
            // location from missing extracted files by the result alone.
            var demoResourceLocation = ServiceCfg.DemoModeResourceLocation;
            
            if (!IsValidDemoCabLocation(demoResourceLocation))
            {
                Logger.Debug("Demo Mode: Did not get a valid demo DUP resource location: " + $"{demoResourceLocation}");
                return string.Empty;
            }

            // Unpacks the whole CAB into ExtractLocation; the presence check that follows looks
            // only in that folder.
            RemoteFile.ExtractAllFilesFromCab(demoResourceLocation, ExtractLocation);

            // Only presence is checked here; hashes are compared later by IsValidDemoDup.
            if (!VerifyDemoFiles(demoResourceLocation))
            {
                Logger.Error("Demo Mode: Unable to find propriatery demo mode files at:" + $"{ExtractLocation}.");
                return string.Empty;
            }

            var file = GetDemoDupFile(dupCategory);
            Logger.Debug($"Demo Mode: File Version: {file}");
            return file;
        }

        public static bool IsValidDemoDup(string demoDupFilePath, string updateDupFile)
        {
            Logger.Debug("Demo Mode: Validating hash.");
            // GetFileName gives null only for a null path, and an empty name for a path ending in
            // a separator; both reach the empty-name failure.
            var demoDupFileName = Path.GetFileName(demoDupFilePath) ?? string.Empty;

            if (demoDupFileName == string.Empty)
            {
                Logger.Error("Demo Mode: Cannot get demo filename from path.");
                return false;
            }

            // The lookup is by exact, case-sensitive file name, since the dictionary uses the
            // default string comparer; a renamed demo file has no expected hash.
            if (!FileHashes.ContainsKey(demoDupFileName))
            {
                Logger.Error($"Demo Mode: Unable to find the hash for demo file: {demoDupFileName}");
                return false;
            }

            var expectedHash = FileHashes[demoDupFileName];
            Logger.Debug($"Demo Mode: Checking against hash: {expectedHash}");
            // The hash is computed over updateDupFile, not over the demo file whose name selected
            // the expected value.
            return VerificationProvider.VerifyHash(updateDupFile, expectedHash, HashType.Md5);
        }

        /// <summary>
        /// Check location to the demo CAB file passes the basic check.
        /// </summary>
        private static bool IsValidDemoCabLocation(string demoResourceLocation)
        {
            Logger.Debug($"Demo Mode: Validating resource location: {demoResourceLocation}.");

            // Blank or whitespace-only settings stop here, before any file system call.
            if (string.IsNullOrWhiteSpace(demoResourceLocation))
            {
                Logger.Error("Demo Mode: Demo Resource Location cannot be blank.");
                return false;
            }

            string demoCabFile = Path.GetFileName(demoResourceLocation);
            string directory = Path.GetDirectoryName(demoResourceLocation);

            if (!File.Exists(demoResourceLocation))
            {
                Logger.Error($"Demo Mode: File: {demoCabFile} does not exist in directory: {directory}");
                return false;
            }

            // For a path ending in demo.cab the extension .cab is stripped to cab and matched to
            // CAB; a file with no extension gives an empty string and fails.
            if (!Path.GetExtension(demoResourceLocation).Replace(".", string.Empty).Equals(DemoModeFileExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                Logger.Error($"Demo Mode: File: {demoCabFile} must be a {DemoModeFileExtension} file.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the path of the extracted demo DUP file for the given category.
        /// </summary>
        private static string GetDemoDupFile(Category dupCategory)
        {
            // Bios and Firmware map to the v2 executable; every other category gets the v3 one.
            var demoDupFile = (dupCategory == Category.Bios || dupCategory == Category.Firmware)
                ? BiosAndDriverDupDemoFile
                : DupDemoFile;
            return Path.Combine(ExtractLocation, demoDupFile);
        }

        private static bool VerifyDemoFiles(string demoCabLocation)
        {
            // Every key of FileHashes must exist in the extraction folder, and the first missing
            // one ends the check with false.
            foreach (var fileName in FileHashes.Keys)
            {
                var filePath = Path.Combine(ExtractLocation, fileName);

                if (!File.Exists(filePath))
                {
                    Logger.Error("Demo Mode: Could not find required proprietary file: " + $"{filePath}.");
                    return false;
                }
            }

            return true;
        }

        #endregion Methods
    }
}
