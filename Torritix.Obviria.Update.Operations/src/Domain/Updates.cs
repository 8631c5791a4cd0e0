using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Configuration;
using System.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;


namespace Torritix.Obviria.Update.Operations.Domain
{
   internal class Updates
   {
      private static readonly ILog _Logger = LogManager.GetLogger(typeof(Updates));

      /// <summary> Determines if a DUP is 3.X DUP format </summary>
      /// <param name="packageInfo">TorritixUpdatePackageInfo instance</param>
      /// <returns>true if packageInfo.File is 3.X DUP</returns>
      public static bool Is3XDup(TorritixUpdatePackageInfo packageInfo)
      {
         // A missing file makes this false, so IsLegacyDup returns true for a package that has not
         // been downloaded.
         if (!File.Exists(packageInfo.File))
         {
            return false;
         }

         FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(packageInfo.File);

         // File versions with major part 3 or 4 both count as the 3.X format.
         return (versionInfo.FileMajorPart == 3) || (versionInfo.FileMajorPart == 4);
      }

      /// <summary> Determines if DUP is legacy format </summary>
      /// <param name="packageInfo">TorritixUpdatePackageInfo instance</param>
      /// <returns> true if update is legacy format </returns>
      public static bool IsLegacyDup(TorritixUpdatePackageInfo packageInfo)
      {
         return !Is3XDup(packageInfo);
      }

      public static bool RequiresPowerAdapter(TorritixUpdatePackageInfo packageInfo)
      {
         if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
         {
            return true;
         }

         return false;
      }

      public static bool AffectsTpmMeasurements(TorritixUpdatePackageInfo packageInfo)
      {
         if (packageInfo.ComponentType.Equals(ComponentType.Bios) || packageInfo.ComponentType.Equals(ComponentType.Firmware))
         {
            return true;
         }

         return false;
      }

      public static bool IsBIOSUpdate(TorritixUpdatePackageInfo packageInfo)
      {
         if (packageInfo.ComponentType.Equals(ComponentType.Bios))
         {
            return true;
         }

         return false;
      }

      public static string DefaultLogPath(TorritixUpdatePackageInfo torritixUpdatePackageInfo)
      {
         if (string.IsNullOrEmpty(torritixUpdatePackageInfo.File))
         {
            return string.Empty;
         }

         ConfigValue<string> updatePackageLogPath = ServiceCfg.ApplicationData.UpdatePackageLogPath;
         // If creating a directory fails, this only logs a warning; the log path is still
         // returned.
         CreateDirectory(updatePackageLogPath);
         string logDirPath = Path.Combine(updatePackageLogPath, "log");
         CreateDirectory(logDirPath);
         // The log is named after the package file with a .txt extension; for example, pkg.exe
         // gives log\pkg.txt.
         string logFilePath = Path.ChangeExtension(Path.GetFileName(torritixUpdatePackageInfo.File), ".txt");

         return Path.Combine(logDirPath, logFilePath);
      }

      private static bool CreateDirectory(string folderPath)
      {
         try
         {
            if (!Directory.Exists(folderPath))
            {
               Directory.CreateDirectory(folderPath);
            }

            return true;
         }
         catch (Exception ex)
         {
            _Logger.Warn(string.Format("Unable to create directory: {0}", folderPath));
            _Logger.Warn(ex.Message);
         }

         return false;
      }

      /// <summary>
      /// Checks whether the path specified by <paramref name="fullPath"/> canonicalizes to a file within <paramref name="basePath"/>,
      /// thus ensuring that the file specified by <paramref name="fullPath"/> is a descendent from <paramref name="basePath"/>
      /// with respect to the file system hierarchy.
      /// </summary>
      /// <param name="basePath">Path from which <paramref name="fullPath"/> should be a file descendant of.</param>
      /// <param name="fullPath">full path to file</param>
      /// <returns>Returns true if <paramref name="fullPath"/> canonicalizes to a file within <paramref name="basePath"/> </returns>
      public static bool CheckPathIsCanonicalize(string basePath, string fullPath)
      {
         if (string.IsNullOrEmpty(basePath) || string.IsNullOrEmpty(fullPath))
         {
            return false;
         }

         try
         {
            string newFilePath = Path.GetFullPath(fullPath);
            string basePathNormalized = Path.GetFullPath(basePath);
            // A trailing separator is added so that a sibling such as C:\base2 does not pass the
            // prefix check for C:\base. The base path itself also fails, since it lacks the
            // separator.
            if (!basePathNormalized.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
               basePathNormalized += Path.DirectorySeparatorChar;
            }

            // The string comparison is ordinal and case-sensitive, so paths that differ only in
            // letter case are treated as outside the base.
            return newFilePath.StartsWith(basePathNormalized);
         }
         catch (Exception ex)
         {
            _Logger.Debug(string.Format("Error checking if path is Canonicalize, Exception: {0}", ex.StackTrace));
            return false;
         }
      }

      public static void TryDeleteFile(string file)
      {
         int retryAttempts = 3;
         // Up to 3 attempts are made with no pause between them. A missing file ends the loop
         // without any log entry.
         while (retryAttempts-- > 0)
         {
            try
            {
               if (File.Exists(file))
               {
                  File.Delete(file);
                  _Logger.Info(string.Format("Deleted [{0}]", file));
                  break;
               }
            }
            //// ArgumentNullException, PathTooLongException
            //// DirectoryNotFoundException, IOException, UnauthorizedAccessException,
            //// ArgumentException, NotSupportedException
            catch (Exception ex)
            {
               _Logger.Warn(string.Format("Unable to delete: {0} , retrying[{1}]...", file, retryAttempts));
               _Logger.Error(ex.Message);
            }
         }

         return;
      }

      /// <summary>
      /// Secures a custom download folder and deletes directories and files in the updates folder that are not applicable.
      /// </summary>
      /// <param name="systemUpdates">list of applicable updates</param>
      public static void DeleteNotApplicableFiles(List<TorritixUpdatePackageInfo> systemUpdates)
      {
         string serviceDownloadDestination = Settings.General.ServiceUniqueDownloadPath;

         var downloadDestinationDirInfo = new DirectoryInfo(serviceDownloadDestination);

         if (Settings.General.IsCustomDownloadPath())
         {
            // Securing the folder is done only for a custom download path, and it comes before
            // listing the files.
            SecureFileUtility.SecureDirectoryTree(downloadDestinationDirInfo, true); // closes any handle without wait
            SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, serviceDownloadDestination);
         }

         if (System.IO.Directory.Exists(serviceDownloadDestination))
         {
            _Logger.Info(String.Format("Analyzing {0}...", serviceDownloadDestination));
            if (systemUpdates == null)
            {
               systemUpdates = new List<TorritixUpdatePackageInfo>(0);
            }
            List<string> applicableFiles = new List<string>(systemUpdates.Count);
            foreach (TorritixUpdatePackageInfo update in systemUpdates)
            {
               // Stored as full paths because the deletion pass compares against
               // FileInfo.FullName; a relative update.File is resolved under the download folder.
               applicableFiles.Add(Path.GetFullPath(Path.Combine(serviceDownloadDestination, update.File)));
            }

            // With a null or empty update list, every file and empty subfolder under the download
            // folder is deleted.
            DeleteUnwantedFilesAndEmptyDirectories(downloadDestinationDirInfo, applicableFiles);
         }
      }

      /// <summary>
      /// Method to delete unwanted files along with all subfolders recursively.
      /// </summary>
      /// <param name="thisDirectory">specifies the directory to analyze</param>
      /// <param name="applicableFiles"></param>
      /// <returns>true when directory and this deleted files, false otherwise.</returns>
      public static bool DeleteUnwantedFilesAndEmptyDirectories(DirectoryInfo thisDirectory, List<string> applicableFiles)
      {
         try
         {
            DirectoryInfo[] subDirectories = thisDirectory.GetDirectories();
            int numSubDirectories = subDirectories.Length;

            /// Find files belonging to this directory
            List<string> thisDirsApplicableFiles = new List<string>();
            if (applicableFiles != null)
            {
               foreach (string applicableFile in applicableFiles)
               {
                  // This is a plain prefix match with no trailing separator, so files in a sibling
                  // folder such as "abc2" also count for "abc". That only narrows the list passed
                  // down.
                  if (applicableFile.StartsWith(thisDirectory.FullName))
                  {
                     thisDirsApplicableFiles.Add(applicableFile);
                  }
               }
            }

            // if applicableFiles has files from this directory, then this statement is going to be false.
            foreach (DirectoryInfo subDirectory in subDirectories)
            {
               // recursively delete subdirectories and files.
               if (DeleteUnwantedFilesAndEmptyDirectories(subDirectory, thisDirsApplicableFiles))
               {
                  try
                  {
                     // DirectoryInfo.Delete with no arguments removes only an empty directory,
                     // which the recursive result is meant to guarantee.
                     subDirectory.Delete();
                     _Logger.Info(string.Format("Deleted empty folder [{0}]", subDirectory));
                     --numSubDirectories;
                  }
                  catch (Exception ex) 
                  {
                     _Logger.Debug(ex.Message, ex);
                  }
               }
            }

            FileInfo[] fileInfoInDirectory = thisDirectory.GetFiles();
            int numFiles = fileInfoInDirectory.Length;
            foreach (FileInfo fileInfo in fileInfoInDirectory)
            {
               // this is why applicableFiles has to be stored as fullPath. (unless its guranteed that TorritixUpdatePackageInfo.File points to the file inside simmiliar directories).
               if (!thisDirsApplicableFiles.Contains(fileInfo.FullName))
               {
                  try
                  {
                       fileInfo.Delete();
                       _Logger.Info(string.Format("Deleted not applicable file [{0}]", fileInfo));
                       --numFiles;
                  }
                  catch (Exception ex) 
                  {
                     _Logger.Debug(ex.Message, ex);
                  }
               }
            }

            // Both counts started at the number found and dropped on each successful delete, so
            // zero means everything present was removed.
            return numFiles == 0 && numSubDirectories == 0;
         }
         catch (Exception e)
         {
            _Logger.Debug(e.Message, e);
         }

         return false;
      }

      /// <summary>Replaces the contents of the given update DUP with that of an empty demo DUP (for demo mode).</summary>
      /// <param name="updateDup">The update DUP.</param>
      /// <returns>True if the demo DUP was successfully created; otherwise, false.</returns>
      public static bool MakeDemoPackage(TorritixUpdatePackageInfo updateDup)
      {
         try
         {
            string demoDupFile = DemoModeResources.GetDemoDupResource(updateDup.Category);
            if (string.IsNullOrWhiteSpace(demoDupFile))
            {
               return false;
            }

            _Logger.Debug(string.Format("Demo Mode: Opening file at '{0}'", demoDupFile));

            // The stream is disposed only through the reader's using block inside the copy. Any
            // failure before that leaves the file open.
            var demoDupBitStream = File.Open(demoDupFile, FileMode.Open);

            _Logger.Debug(
               $"Demo Mode: Overwriting '{updateDup.Name}' package "
               + $"file '{updateDup.File}' with demo DUP file '{demoDupFile}'");

            // The package file is overwritten before the hash check, so if the check fails the
            // original contents are already gone.
            CopyDemoDupToUpdateDupContents(demoDupBitStream, updateDup);

            if (!DemoModeResources.IsValidDemoDup(demoDupFile, updateDup.File))
            {
               _Logger.Error($"Demo Mode: Failed to validate package file "
               + $"'{updateDup.File}' with demo DUP file '{demoDupFile}'. "
               + "Hash check failed.");

               return false;
            }
         }
         catch (Exception ex)
         {
            _Logger.Error(string.Format("Demo Mode: Unable to make demo DUP for '{0}'", updateDup.Name));
            _Logger.Error(ex.StackTrace);
            return false;
         }

         return true;
      }

      private static void CopyDemoDupToUpdateDupContents(Stream demoDupBitStream, TorritixUpdatePackageInfo updateDup)
      {
         if (demoDupBitStream == null)
         {
            _Logger.Error("Demo Mode: Cannot continue with null file stream.");
            return;
         }

         _Logger.Debug($"Demo Mode: Copying Demo Dup to Contents of production Dup");

         using (BinaryReader reader = new BinaryReader(demoDupBitStream))
         {
            using (MemoryStream ms = new MemoryStream())
            {
               int bufferSize = 1024 * 10;

               var buffer = new byte[bufferSize];

               int read;
               do
               {
                  read = reader.Read(buffer, 0, bufferSize);
                  if (read > 0)
                  {
                     ms.Write(buffer, 0, read);
                  }
               } while (read == bufferSize);

               _Logger.Debug($"Demo Mode: Copied to Demo Dup Stream");

               File.WriteAllBytes(updateDup.File, ms.ToArray());
               return;
            }
         }
      }

      /// <summary>
      /// Calls provided cancellation delegates if user cancels the job.
      /// </summary>
      /// <param name="applicationName">Name of application.</param>
      /// <param name="cancellationToken">Cancellation token</param>
      /// <param name="cleanUp">cleanup action.</param>
      public static void AbortIfCanceled(string applicationName, CancellationToken cancellationToken, Action CleanUp = null)
      {
         if (cancellationToken.IsCancellationRequested)
         {
            _Logger.ActivityNormal(applicationName, "Operation Canceled by user.");
            if (CleanUp != null)
            {
               CleanUp();
            }

            // Cleanup runs before the throw, so it cannot be skipped. If cleanup itself throws,
            // that exception replaces the cancellation exception.
            cancellationToken.ThrowIfCancellationRequested();
         }
      }

      /// <summary>
      /// Maps a hash algorithm name to the matching verification hash type.
      /// </summary>
      /// <param name="hashAlgorithmName"></param>
      /// <returns></returns>
      public static HashType MapHash(HashAlgorithmName hashAlgorithmName)
      {
         switch (hashAlgorithmName)
         {
            case HashAlgorithmName.MD5:
               return HashType.MD5;
            case HashAlgorithmName.SHA256:
               return HashType.SHA_256;
            case HashAlgorithmName.SHA384:
               return HashType.SHA_384;
            case HashAlgorithmName.SHA512:
               return HashType.SHA_512;
            case HashAlgorithmName.SHA1:
               return HashType.SHA1;
            // Any algorithm not listed here falls back to MD5.
            default:
               return HashType.MD5;
         }
      }
   }
}
