/*
 * Restores a machine's driver set as one staged, cancellable update operation. Main prepares a
 * working folder under the application temp path and takes a system inventory. It then either uses
 * a caller-supplied cab on a local, non-network path, after checking that the file exists and
 * passes the signature check, or runs Pass1 to locate, download and verify a cab. Pass2 extracts
 * that cab, validates the payload against the inventory, tries to create a restore point and
 * installs the drivers in two passes. The working folder, inventory, cab path and installer live
 * in fields that each step fills for the next, so SetupWorkingDirectory must run first and Pass1
 * must precede Pass2. Most abort calls pass CleanUpWorkingFolder so that partial files are
 * removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Serialization;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Interop;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.Obviria.Update.Operations
{
    internal class AdrOperation : UpdateOperation
    {
        /// <summary>
        /// Name of the catalog XML expected inside the downloaded catalog cab;
        /// GetDriverLibraryCatalogFromTorritixServer returns false if extraction does not leave a
        /// file with this name in the working folder.
        /// </summary>
        private const string DRIVER_PACKAGE_CATALOG_NAME = "DriverPackCatalog.xml";
        /// <summary>
        /// Catalog cab address used only when no cab location was supplied, that is when Pass1 runs
        /// with a null source.
        /// </summary>
        private const string DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION = "https://downloads.vendor.example/catalog/DriverPackCatalog.CAB";
        private const string URL_SCHEME = "https://";
        /// <summary>
        /// Subfolder of the application temp path; CleanUpWorkingFolder empties it but leaves the
        /// folder itself in place.
        /// </summary>
        private const string ADR_SUBFOLDER_NAME = "ADR_working";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AdrOperation));

        /// <summary>
        /// Passed to ScheduleARebootOrNotifyIfNeeded at the end of Main.
        /// </summary>
        private readonly bool _RebootConsent;
        /// <summary>
        /// Cab that Pass2 extracts: either the caller's local file used in place, or the download
        /// target inside the working folder chosen by Pass1.
        /// </summary>
        private string _DriversCabLocalFilePath = string.Empty;
        /// <summary>
        /// Null means the package is looked up in the catalog. A caller value is either used in
        /// place (local file) or downloaded by Pass1. After a catalog lookup, Pass1 overwrites it
        /// with the resolved package URL.
        /// </summary>
        private Uri _DriverCabSourceLocation = null;
        /// <summary>
        /// Set only by the second constructor; Main reads SUPPRESS_NOTIFICATION from it.
        /// </summary>
        private Dictionary<string, object> _ExtendedParameters = null;

        /// <summary>
        /// Weights total 17, with downloading at 4. When a local cab is used, the finding,
        /// downloading and verifying stages are never entered.
        /// </summary>
        protected override StageWeight[] StagesToPerform => new[]
        {
            new StageWeight(ProgressStage.ScanningDependencies, 1),
            new StageWeight(ProgressStage.FindingRequestedUpdates, 1),
            new StageWeight(ProgressStage.DownloadingRequestedUpdates, 4),
            new StageWeight(ProgressStage.VerifyingRequestedUpdates, 3),
            new StageWeight(ProgressStage.ExtractingDownloadedPackages, 3),
            new StageWeight(ProgressStage.CreatingSystemRestorePoint, 2),
            new StageWeight(ProgressStage.ApplyingUpdates, 3)
        };

        /// <summary>
        /// Set by SetupWorkingDirectory, which also makes it the process current directory.
        /// </summary>
        private string _WorkingDirectory;
        /// <summary>
        /// Filled in the ScanningDependencies stage; used both to pick the catalog package and by
        /// the installer in Pass2.
        /// </summary>
        private Inventory _Inventory;
        /// <summary>
        /// Created in Pass2; Main reads its reboot flag, time stamp and install results after Pass2
        /// returns.
        /// </summary>
        private DriverLibraryInstaller _DriverLibraryInstaller;

        /// <summary>
        /// This overload leaves _ExtendedParameters null, so Main has no SUPPRESS_NOTIFICATION
        /// value to read.
        /// </summary>
        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, ProxyInfo proxyInfo = null, Uri cabFilePath = null, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
        }

        /// <summary>
        /// Wraps the reboot consent and extended parameters in a DriverRestoreRequest for the base
        /// class, and keeps the parameters for Main.
        /// </summary>
        public AdrOperation(ApplicationInfo applicationInfo, bool rebootConsent, Dictionary<string, object> extendedParameters, ProxyInfo proxyInfo = null, Uri cabFilePath = null, [CallerMemberName] string invocationName = null)
            : base(new DriverRestoreRequest(applicationInfo, invocationName, rebootConsent, extendedParameters), proxyInfo)
        {
            _DriverCabSourceLocation = cabFilePath;
            _RebootConsent = rebootConsent;
            _ExtendedParameters = extendedParameters;
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // Runs first because every later path, including the cleanup target, is built from
            // _WorkingDirectory.
            if (!SetupWorkingDirectory())
            {
                AbortWithException(new Exception("Cannot start ADR"));
            }

            var isNotificationSuppressed = false;

            if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
            {
                LogExtendedParameters(_ExtendedParameters);
                // The value is cast to bool, so a present non-bool value makes the cast throw; a
                // null value leaves notifications on.
                var suppressNotification = ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION", _ExtendedParameters);
                isNotificationSuppressed = suppressNotification != null && (bool)suppressNotification;
            }

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.ScanningDependencies);
            try
            {
                // The progress callback checks cancellation on every report, so a cancel during
                // the scan is acted on before the scan finishes.
                _Inventory = GetSystemInventory(cancellationToken, false, (total, completed) =>
                {
                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    UpdateStage(completed, total);
                });
            }
            catch (OperationCanceledException)
            {
                // A cancellation raised as an exception is routed through AbortIfCanceled so it is
                // handled like other cancellations, including cleanup.
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            }
            catch (Exception ex)
            {
                AbortWithException(new Exception("IC failed.", ex), CleanUpWorkingFolder);
            }
            ExitStage(ProgressStage.ScanningDependencies);

            // Only a file URI on a non-network path is used in place. Network files and http(s)
            // locations go to Pass1, which copies them into the working folder first.
            if ((_DriverCabSourceLocation != null) && _DriverCabSourceLocation.IsFile && !Shell.PathIsNetworkPath(_DriverCabSourceLocation.LocalPath))
            {
                _DriversCabLocalFilePath = _DriverCabSourceLocation.LocalPath;

                if (!File.Exists(_DriversCabLocalFilePath))
                {
                    AbortWithException(new Exception("File does not exist."), CleanUpWorkingFolder);
                }

                // A local cab gets only the signature check; without a catalog entry there is no
                // MD5 value to compare.
                if (!_DriversCabLocalFilePath.SafeIsTorritixSigned())
                {
                    AbortWithException(new Exception("Unverified driver package."), CleanUpWorkingFolder);
                }
            }
            else
            {
                Pass1(cancellationToken);
            }

            Pass2(cancellationToken);

            // Cleanup runs before reboot scheduling; the installer results Main still needs are
            // already held in memory.
            CleanUpWorkingFolder();

            ScheduleARebootOrNotifyIfNeeded(_RebootConsent, _DriverLibraryInstaller.IsRebootRequired, isNotificationSuppressed);
            // Cleared only on this path, after installation and cleanup have run.
            Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = false;

            _Logger.ActivityNormal(ApplicationName, "Advanced Driver Restore installation complete.");

            ReportOperationComplete();
            return new DriverRestoreApplyResult(_DriverLibraryInstaller.TimeStamp, _DriverLibraryInstaller.InstallResults, _DriverLibraryInstaller.IsRebootRequired);
        }

        /// <summary>
        /// When the source is null, the catalog is fetched and a package is chosen for this system.
        /// With a caller-supplied remote URI the catalog steps are skipped, driverPackage stays
        /// null, and verification falls back to the signature check alone.
        /// </summary>
        private void Pass1(CancellationToken cancellationToken)
        {
            DriverPackage driverPackage = null;

            if (_DriverCabSourceLocation == null)
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

                EnterStage(ProgressStage.FindingRequestedUpdates);

                _Logger.ActivityNormal(ApplicationName, "Locating system driver library...");

                DriverLibraryCatalogManifest driverLibraryCatalog;
                if (!GetDriverLibraryCatalogFromTorritixServer(cancellationToken, out driverLibraryCatalog))
                {
                    // A false result can come from cancellation during the catalog download; that
                    // case is reported as a cancel rather than a failure.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                    }
                    else
                    {
                        AbortWithException(new Exception("Failed to get applicable driver package."), CleanUpWorkingFolder);
                    }
                }
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

                // Picks the package matching the scanned inventory; null means the catalog has no
                // entry for this system.
                driverPackage = driverLibraryCatalog.GetDriverPackageBySystem(_Inventory);
                if (driverPackage == null)
                {
                    AbortWithException(new SystemNotSupportedException("Advanced Driver Restore: System not supported."), CleanUpWorkingFolder);
                }
                _Logger.Debug($"Driver cab found at [{_DriverCabSourceLocation}]");
                ExitStage(ProgressStage.FindingRequestedUpdates);

                var cabBase = new Uri(URL_SCHEME + driverLibraryCatalog.BaseLocation);
                _DriverCabSourceLocation = new Uri(cabBase, driverPackage.Path);
            }

            // Used only in the activity log text; without a catalog entry, the URI's absolute path
            // is logged instead.
            string releaseIdentifier = (driverPackage != null) ? driverPackage.ReleaseID : _DriverCabSourceLocation.AbsolutePath;

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.DownloadingRequestedUpdates, _DriverCabSourceLocation.LocalPath);

            // Keeps the remote file name, so a download of ".../a.cab" lands as "a.cab" in the
            // working folder.
            _DriversCabLocalFilePath = Path.Combine(_WorkingDirectory, Path.GetFileName(_DriverCabSourceLocation.LocalPath));

            // Shared by the three outcome logs below; Status is added just before each log call.
            // "N/A" and 0 fill the fields when there is no catalog entry.
            var logPropertyDictionary = new LogPropertyDictionary()
            {
                {"Type", "Download"},
                {"ReleaseID", (driverPackage == null) ? "N/A" : driverPackage.ReleaseID},
                {"DriverCabFileName", (driverPackage == null) ? null : driverPackage.DriverCabFileName},
                {"Version", (driverPackage == null) ? "N/A" : driverPackage.TorritixVersion},
                {"Date", (driverPackage == null) ? "N/A" : driverPackage.ReleaseDate},
                {"Size", (driverPackage == null) ? 0L : driverPackage.Size}
            };

            // Progress is forwarded only while the transfer status is Transferring.
            var result = DownloadFile(ApplicationIdentifier, _DriverCabSourceLocation, _DriversCabLocalFilePath, ProxyInfo, cancellationToken, true, op =>
            {
                if (op.TransferStatus == TransferOperationStatus.Transferring)
                {
                    UpdateStage(op.BytesTransferred, op.TotalBytesToTransfer);
                }
            });

            if (!result)
            {
                // Cancellation is logged as "Canceled" rather than "Unsuccessful" before the
                // abort.
                if (cancellationToken.IsCancellationRequested)
                {
                    logPropertyDictionary["Status"] = "Canceled";
                    _Logger.ActivityNormal(ApplicationName, $"Download Driver Library : {releaseIdentifier}", logPropertyDictionary);
                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                }
                else
                {
                    logPropertyDictionary["Status"] = "Unsuccessful";
                    _Logger.ActivityNormal(ApplicationName, $"Download Driver Library : {releaseIdentifier}", logPropertyDictionary);
                    AbortWithException(new Exception("Cannot download drivers."), CleanUpWorkingFolder);
                }
            }
            logPropertyDictionary["Status"] = "Successful";
            _Logger.ActivityNormal(ApplicationName, $"Download Driver Library : {releaseIdentifier}", logPropertyDictionary);

            ExitStage(ProgressStage.DownloadingRequestedUpdates);

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.VerifyingRequestedUpdates, _DriversCabLocalFilePath);

            // The hash is checked only when a catalog entry supplies an MD5 value; otherwise
            // hashMatches is true and the signature check alone decides.
            var hashMatches = (driverPackage == null) || driverPackage.Md5HashValue == null
                || VerificationProvider.VerifyHash(_DriversCabLocalFilePath, driverPackage.Md5HashValue);

            if (!hashMatches || !_DriversCabLocalFilePath.SafeIsTorritixSigned())
            {
                AbortWithException(new Exception("Unverified driver package."), CleanUpWorkingFolder);
            }
            ExitStage(ProgressStage.VerifyingRequestedUpdates);
        }

        /// <summary>
        /// Extracts the cab into a "drivers" subfolder of the working folder and validates it
        /// against the inventory. It then attempts a restore point and runs InstallAll twice, first
        /// normally and then with reinstall: true.
        /// </summary>
        private void Pass2(CancellationToken cancellationToken)
        {
            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.ExtractingDownloadedPackages, _DriversCabLocalFilePath);

            var payloadFolderName = Path.Combine(_WorkingDirectory, "drivers");

            if (!Directory.Exists(payloadFolderName))
            {
                _Logger.Debug($"Creating directory [{payloadFolderName}]");
                Directory.CreateDirectory(payloadFolderName);
            }

            // The extraction callback also checks cancellation, so a false result is split below
            // into a cancel or a genuine failure.
            if (!ExtractCab(_DriversCabLocalFilePath, payloadFolderName, (float progress) =>
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                UpdateStage(progress);
            }))
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                }
                else
                {
                    AbortWithException(new Exception("Cannot extract drivers."), CleanUpWorkingFolder);
                }
            }

            ExitStage(ProgressStage.ExtractingDownloadedPackages);

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
            _DriverLibraryInstaller = new DriverLibraryInstaller(payloadFolderName, _Inventory);

            string errMsg;
            // Validation failure aborts with InvalidDriverPackageException carrying the
            // installer's message, before anything is installed.
            if (!_DriverLibraryInstaller.Validate(out errMsg))
            {
                AbortWithException(new InvalidDriverPackageException(errMsg), CleanUpWorkingFolder);
            }

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.CreatingSystemRestorePoint);

            // A failed restore point is only logged; installation still proceeds.
            if (!CreateSystemRestore())
            {
                _Logger.Debug("Cannot create system restore.");
            }

            ExitStage(ProgressStage.CreatingSystemRestorePoint);

            AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);

            EnterStage(ProgressStage.ApplyingUpdates);
            _DriverLibraryInstaller.InstallAll((progress) =>
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                // Index is zero-based here; the +1 makes the first driver show as 1 of Total.
                UpdateStage(progress.Index + 1, progress.Total, progress.Driver.DeviceDescription);

                _Logger.ActivityNormal(
                    ApplicationName,
                    $"Advanced Driver Restore Install: {progress.Driver.ReleaseID} ({progress.Driver.ReleaseType})",
                    new LogPropertyDictionary
                    {
                        {"Type", "Install"},
                        {"Process", "DPInst"},
                        {"ReleaseID", progress.Driver.ReleaseID},
                        {"Name", progress.Driver.DeviceDescription},
                        {"Version", progress.Driver.VendorVersion},
                        {"UpdateType", progress.Driver.ReleaseType},
                        {"Category", progress.Driver.Category},
                        {"Reboot", progress.InstallResult.IsRebootRequired},
                        {"Success", progress.InstallResult.IsCompleted}
                    }
                );

                _Logger.ActivityNormal(
                    ApplicationName,
                    $"Install Log Information: {progress.Driver.ReleaseID} ({progress.Driver.ReleaseType})",
                    new LogPropertyDictionary
                    {
                        {"Type", "Log"},
                        {"Data", progress.DPInstLog}
                    }
                );
            });

            // The pause sits between the two install passes.
            Thread.Sleep(1000); // Provide some space between the two installation loops.

            // The second pass, with reinstall: true, applies the drivers again, and its log
            // entries carry no per-driver fields.
            _DriverLibraryInstaller.InstallAll((progress) =>
            {
                AbortIfCanceled(cancellationToken, CleanUpWorkingFolder);
                UpdateStage(progress.Index, progress.Total, progress.Driver.DeviceDescription);

                _Logger.ActivityNormal(
                    ApplicationName,
                    $"Advanced Driver Restore, refresh all drivers)",
                    new LogPropertyDictionary
                    {
                        {"Type", "Install"},
                        {"Process", "DPInst"},
                        {"Reboot", progress.InstallResult.IsRebootRequired},
                        {"Success", progress.InstallResult.IsCompleted}
                    }
                );

                _Logger.ActivityNormal(
                    ApplicationName,
                    $"Install Log Information:)",
                    new LogPropertyDictionary
                    {
                        {"Type", "Log"},
                        {"Data", progress.DPInstLog}
                    }
                );
            }, reinstall: true);

            // Archived only after both install passes have run.
            ArchiveInventoryXmlFile();

            ExitStage(ProgressStage.ApplyingUpdates);
        }

        /// <summary>
        /// Any exception is logged and turned into false, so Main aborts with a single message.
        /// Changing the process-wide current directory also affects relative paths used anywhere
        /// else in the process.
        /// </summary>
        private bool SetupWorkingDirectory()
        {
            try
            {
                _WorkingDirectory = Path.Combine(ServiceCfg.ApplicationData.TempPath, ADR_SUBFOLDER_NAME);

                if (!Directory.Exists(_WorkingDirectory))
                {
                    _Logger.Debug($"Creating directory [{_WorkingDirectory}]");
                    Directory.CreateDirectory(_WorkingDirectory);
                }

                Directory.SetCurrentDirectory(_WorkingDirectory);
                _Logger.Debug($"Working directory [{Directory.GetCurrentDirectory()}]");

                return true;
            }
            catch (Exception e)
            {
                _Logger.Error(e);
                return false;
            }
        }

        /// <summary>
        /// Steps are download, signature check, extract, then deserialize. Ordinary failures return
        /// false with driverLibraryCatalog null, but RemoteDownloadException is logged and
        /// rethrown, so the caller sees it as an exception.
        /// </summary>
        private bool GetDriverLibraryCatalogFromTorritixServer(CancellationToken cancellationToken, out DriverLibraryCatalogManifest driverLibraryCatalog)
        {
            driverLibraryCatalog = null;
            try
            {
                var localCatalogCabFilePath = Path.Combine(_WorkingDirectory, "catalog.cab");

                if (!DownloadFile(ApplicationName, new Uri(DEFAULT_DRIVER_PACKAGE_CATALOG_LOCATION), localCatalogCabFilePath, ProxyInfo, cancellationToken))
                {
                    _Logger.Error("Cannot download catalog.");
                    return false;
                }

                if (!localCatalogCabFilePath.SafeIsTorritixSigned())
                {
                    _Logger.Error("The catalog file is not signed.");
                    return false;
                }

                var localCatalogFilePath = Path.Combine(_WorkingDirectory, DRIVER_PACKAGE_CATALOG_NAME);

                // Extracts into the working folder itself; success also requires the catalog XML
                // to appear there.
                if (!ExtractCab(localCatalogCabFilePath, _WorkingDirectory) || !File.Exists(localCatalogFilePath))
                {
                    _Logger.Error("Cannot extract the catalog.");
                    return false;
                }

                try
                {
                    driverLibraryCatalog = localCatalogFilePath.LoadFromFile<DriverLibraryCatalogManifest>();
                }
                catch (Exception ex)
                {
                    // A deserialization failure is logged at debug level only and reported as
                    // false.
                    _Logger.Debug(ex.ToString(), ex);
                    return false;
                }

                return true;
            }
            catch (RemoteDownloadException e)
            {
                _Logger.Error(e.ToString(), e);
                throw;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.ToString(), ex);
                return false;
            }
        }

        /// <summary>
        /// Deletes the contents of the working folder but not the folder itself. Each failed delete
        /// is logged and skipped, so one locked file does not stop the rest.
        /// </summary>
        private void CleanUpWorkingFolder()
        {
            _Logger.Debug($"Cleaning up [{_WorkingDirectory}]...");
            var di = new DirectoryInfo(_WorkingDirectory);
            foreach (var file in di.GetFiles())
            {
                try
                {
                    _Logger.Debug($"deleting [{file.FullName}]");
                    file.Delete();
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                }
            }

            foreach (var directory in di.GetDirectories())
            {
                try
                {
                    _Logger.Debug($"deleting [{directory}]");
                    directory.Delete(true);
                }
                catch (Exception e)
                {
                    _Logger.Error(e);
                }
            }
        }

        /// <summary>
        /// Logs only the keys, not the values.
        /// </summary>
        public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
        {
            foreach (KeyValuePair<string, object> extendedParameter in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
            {
                _Logger.Debug($"Extended parameter [{extendedParameter.Key}]");
            }
        }
    }
}
