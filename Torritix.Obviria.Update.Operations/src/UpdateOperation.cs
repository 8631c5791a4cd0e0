/*
 * Downloads, verifies and installs update packages for the operations derived from this class, and
 * reports weighted progress while doing so. Download fetches or reuses each package file and
 * checks its size, hash and signature, giving one result per package. Apply takes those results,
 * drops failed packages and packages whose required dependency is missing, and splits off
 * self-updates for a deferred pass. It then installs plugin, normal, dependency-ordered and BIOS
 * packages in that order, and persists the rest as pending after reboot. Install runs each package
 * with retried argument sets and maps exit codes to apply results. EnterStage, the UpdateStage
 * overloads and ExitStage share _CurrentStageIndex and _CompletedStageWeights to turn
 * StagesToPerform weights into overall completion; the remaining helpers read inventory and
 * catalogs through applicability caches and schedule reboots.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Execution;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.FrameworkCore.Collections;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Notifications;
using static Torritix.Obviria.ServiceShell.Notifications.AppNotifications;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Verification;
using Torritix.Obviria.Transfer;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;
using HostStage = Torritix.Obviria.Update.Custom.HostStage;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Base class for all update operations.
    /// </summary>
    internal abstract class UpdateOperation : Operation
    {
        /// <summary>
        /// Apply sends packages that list this id in SharedModules through the self-update branch.
        /// It also uses the id to pick the self-update entries among those read back from the
        /// persistent pending store.
        /// </summary>
        private const string TORRITIX_CORE_MODULE_ID = "107714";                                            // Torritix Core Module
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(UpdateOperation));           // Logger instance
        /// <summary>
        /// Denominator for per-package install progress. Apply sets it to the number of installable
        /// packages left after failed downloads and missing-dependency packages are removed. It
        /// then adds the self-updates that are about to be installed.
        /// </summary>
        private int _TotalPackage;
        /// <summary>
        /// Index into StagesToPerform of the running stage. EnterStage only moves it forward. If a
        /// stage lies before the current index or is absent, the index ends at
        /// StagesToPerform.Length; Completion becomes 1, and GetCompletion's weight lookup fails
        /// and is logged.
        /// </summary>
        private int _CurrentStageIndex;
        /// <summary>
        /// Sum of the weights of the stages before _CurrentStageIndex. EnterStage and ExitStage
        /// recompute it, and GetCompletion uses it as the base to which the current stage's share
        /// is added.
        /// </summary>
        private int _CompletedStageWeights;
        /// <summary>
        /// 1-based number of the package being installed, shared by Install and
        /// InstallPluginUpdates. It advances before each package's checks, so canceled or skipped
        /// packages still move the count. It is not reset in this class, so a second Apply on the
        /// same instance continues from the last value.
        /// </summary>
        private int _CurrentPackage = 1;
        //30 second delay for the immediate reboot
        private const int IMMEDIATE_REBOOT_INTERVAL = 30;
        /// <summary>
        /// A tuple to store stage-weight for a install update task
        /// </summary>
        protected sealed class StageWeight
        {
            /// <summary>
            /// Pairs a stage with an integer weight. A stage's share of overall progress is its
            /// weight divided by the sum of all weights in StagesToPerform. For example, weights
            /// 20, 30 and 50 give the second stage 30% of the bar, starting at 20%.
            /// </summary>
            public StageWeight(ProgressStage stage, int weight)
            {
                Stage = stage;
                Weight = weight;
            }

            public ProgressStage Stage { get; private set; }
            public int Weight { get; private set; }
        }
        /// <summary>
        /// Stages to be activated when the operation execute 
        /// </summary>
        protected abstract StageWeight[] StagesToPerform { get; }

        /// <summary>
        /// Decides whether a failed run should be retried with another argument set. A 3X package
        /// that exits with either legacy 3x code counts as an argument error at once, without
        /// reading the log. Otherwise the package's default log is read: empty or unreadable text
        /// gives false, and text containing any of the three phrases, matched case-insensitively,
        /// gives true.
        /// </summary>
        private bool IsDupArgumentError(TorritixUpdatePackageInfo package, int exitCode)
        {
            if (Updates.Is3XDup(package) && ((exitCode == (int)UpdateExitCodeType.Legacy3xDupError) || (exitCode == (int)UpdateExitCodeType.Legacy3xDupWarning))) // Return true for 3.x dup retry based on package type
                return true;

            string dupLogContent = ReadLogFile(package);

            if (string.IsNullOrEmpty(dupLogContent))
            {
                return false;
            }

            // The log text is written as a diagnostic activity entry marked Failed before the
            // pattern checks. It is therefore kept whether or not a retry follows.
            _Logger.ActivityDiagnostic(ApplicationName, dupLogContent, new LogPropertyDictionary
            {
                {"Type", "Install"},
                {"Process", "DUP"},
                {"ReleaseID", package.ReleaseId},
                {"Name", package.Name},
                {"VendorVersion", package.VendorVersion},
                {"Criticality", package.Criticality},
                {"Date", package.ReleaseDate},
                {"UpdateType", package.ComponentType},
                {"Category", package.Category.Name},
                {"Reboot", RebootRequiredEnum.No},
                {"ExitCode", exitCode},
                {"Status", InstallStatusEnum.Failed}
            });

            // Each check returns on its first match. The phrases are tested independently, so
            // their order does not change the result.
            if (Regex.Match(dupLogContent, "error converting following parameter", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)
                return true;

            if (Regex.Match(dupLogContent, "invalid option", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)           // Return true for 'invalid option' based on log
                return true;

            if (Regex.Match(dupLogContent, "invalid param", RegexOptions.IgnoreCase | RegexOptions.Compiled).Success)            // Return true for 'invalid param' based on log
                return true;

            return false;
        }
        /// <summary>
        /// Maps a process exit code to an ApplyResultCode. The 3x reboot code counts as
        /// Reboot_Required only when Updates.Is3XDup accepts the package; the same number from any
        /// other package falls through to Failed. Any code not listed here, including negative
        /// values, also gives Failed.
        /// </summary>
        private ApplyResultCode GetApplyResultCode(TorritixUpdatePackageInfo package, int exitCode)
        {
            if (exitCode == (int)UpdateExitCodeType.Success)    // 0
                return ApplyResultCode.PackageInstalled;

            if ((exitCode == (int)UpdateExitCodeType.RebootRequired)    // 2
                || Updates.Is3XDup(package) && (exitCode == (int)UpdateExitCodeType.Legacy3XDupRebootRequired)) // 9, Soft Reboot
                return ApplyResultCode.Reboot_Required;

            if (exitCode == (int)UpdateExitCodeType.RebootStarted)    // 6
                return ApplyResultCode.RebootPending;

            return ApplyResultCode.Failed;
        }
        /// <summary>
        /// Pairs the mapped code with the package, so each result still names the package it
        /// belongs to.
        /// </summary>
        private UpdateComponentApplyResult GetUpdateComponentApplyResult(TorritixUpdatePackageInfo package, int exitCode)
        {
            return new UpdateComponentApplyResult(GetApplyResultCode(package, exitCode), package);
        }
        /// <summary>
        /// Writes one plain log line and one activity entry per run, so a package retried three
        /// times leaves three entries. Reboot_Required and RebootPending are both logged as
        /// successful installs with Reboot set to Yes. Every other code is a warning with status
        /// Failed and the raw exit code.
        /// </summary>
        private void LogExecutionStatus(string applicationName, TorritixUpdatePackageInfo package, int exitCode)
        {
            InstallStatusEnum status;
            RebootRequiredEnum reboot;

            var result = GetApplyResultCode(package, exitCode);
            switch (result)
            {
                case ApplyResultCode.PackageInstalled:
                    _Logger.Info($"Install successful: '{package.Name}' [{package.ReleaseId}]");
                    reboot = RebootRequiredEnum.No;
                    status = InstallStatusEnum.Success;
                    break;

                case ApplyResultCode.Reboot_Required:
                    _Logger.Info($"Install requires reboot: '{package.Name}' [{package.ReleaseId}]");
                    reboot = RebootRequiredEnum.Yes;
                    status = InstallStatusEnum.Success;
                    break;

                case ApplyResultCode.RebootPending:
                    _Logger.Info($"Install is rebooting: '{package.Name}' [{package.ReleaseId}]");
                    reboot = RebootRequiredEnum.Yes;
                    status = InstallStatusEnum.Success;
                    break;

                default:
                    _Logger.Warn($"Install failed: '{package.Name}' [{package.ReleaseId}] (exit code = {exitCode})");
                    reboot = RebootRequiredEnum.No;
                    status = InstallStatusEnum.Failed;
                    break;
            }

            _Logger.ActivityNormal(applicationName, $"Install Update: {package.ReleaseId} ({package.ComponentType})", new LogPropertyDictionary
            {
                {"Type", "Install"},
                {"Process", "DUP"},
                {"ReleaseID", package.ReleaseId},
                {"Name", package.Name},
                {"VendorVersion", package.VendorVersion},
                {"Criticality", package.Criticality},
                {"Date", package.ReleaseDate},
                {"UpdateType", package.ComponentType},
                {"Category", package.Category.Name},
                {"Reboot", reboot},
                {"ExitCode", exitCode},
                {"Status", status}
            });
        }
        /// <summary>
        /// Returns the whole text of the package's default log. It returns an empty string when the
        /// path is blank, the file is missing, or all five reads fail. Each attempt after the first
        /// sleeps 500 to 999 milliseconds, because Random.Next excludes its upper bound. A failed
        /// read logs the error and tries again; a successful one stops the loop.
        /// </summary>
        private string ReadLogFile(TorritixUpdatePackageInfo package)
        {
            var logFileContent = string.Empty;
            var dupLogPath = Updates.DefaultLogPath(package);
            if (!string.IsNullOrWhiteSpace(dupLogPath) && File.Exists(dupLogPath))
            {
                for (int i = 1, attempts = 5; i <= attempts; i++)
                {
                    _Logger.Info($"Reading log file attempt:{i} [{dupLogPath}]");
                    try
                    {
                        if (i > 1)
                        {
                            Thread.Sleep(new Random().Next(500, 1000));
                        }
                        logFileContent = File.ReadAllText(dupLogPath);
                    }
                    catch (Exception e)
                    {
                        _Logger.Error($"Error reading log file [{dupLogPath}]");
                        _Logger.Debug($"{e.StackTrace}");
                        continue;
                    }
                    break;
                }
            }
            else
            {
                _Logger.Error($"Invalid log file path [{dupLogPath}]");
            }
            return logFileContent;
        }

        /// <summary>
        /// Proxy settings passed to every remote call made here: package and plugin downloads,
        /// telemetry proxy selection, inventory, catalogs and applicability configuration.
        /// </summary>
        protected ProxyInfo ProxyInfo { get; }

        /// <summary>
        /// The request is kept by the base Operation. ExecuteBiosFirmwareDup later casts it to
        /// UpdatesApplyRequest to read extended parameters.
        /// </summary>
        protected UpdateOperation(OperationRequest operationRequest, ProxyInfo proxyInfo)
            : base(operationRequest)
        {
            ProxyInfo = proxyInfo;
        }

        /// <summary>
        /// Turns download results into apply results. Failed downloads are reported first, then
        /// packages with a missing required dependency are dropped and self-updates are split off.
        /// Plugin, normal, dependency-ordered and BIOS installs run next, and whatever remains is
        /// reported and persisted as pending after reboot. Only the BIOS group receives
        /// isBitLockerSuspensionRequested; the other groups pass false. The returned flag is
        /// computed over every result, including failed downloads and pending installs.
        /// </summary>
        protected UpdatesApplyResult Apply(List<UpdateComponentDownloadResult> downloadResult, CancellationToken cancellationToken, PluginManager globalPluginManager = null, bool isBitLockerSuspensionRequested = false)
        {
            var applyResults = new List<UpdateComponentApplyResult>();

            // toInstall holds the download results whose Code is anything but NoError. Each one
            // gets an apply result below and is never installed.
            var toInstall = downloadResult.Where(results => results.Code != DownloadResultCode.NoError).Select(result => result).ToList();

            if (toInstall.Count > 0)
            {
                var message = string.Format($"[{toInstall.Count}] package(s) could not be downloaded.");
                _Logger.Info(message);
                _Logger.ActivityNormal(ApplicationName, message);
            }

            foreach (var updateComponentDownloadResult in toInstall)
            {
                _Logger.Info($"Package '{updateComponentDownloadResult.UpdateComponent.Name}' not downloaded, skipping apply");
                _Logger.ActivityNormal(ApplicationName, $"Package '{updateComponentDownloadResult.UpdateComponent.Name}' not downloaded, skipping apply");
                // Hash, signature and timeout failures map one to one. Any other download code
                // becomes ApplyResultCode.Error, such as the Error that Download gives for a
                // size-only failure or a failed plugin fetch. Every branch of the switch assigns,
                // so the initial value never survives.
                ApplyResultCode applyResultCode = ApplyResultCode.PackageDownloadTimeout;
                switch (updateComponentDownloadResult.Code)
                {
                    case DownloadResultCode.HashError:
                        applyResultCode = ApplyResultCode.PackageHashError;
                        break;

                    case DownloadResultCode.SignatureError:
                        applyResultCode = ApplyResultCode.PackageSignatureError;
                        break;

                    case DownloadResultCode.DownloadTimeout:
                        applyResultCode = ApplyResultCode.PackageDownloadTimeout;
                        break;

                    default:
                        applyResultCode = ApplyResultCode.Error;
                        break;
                }
                applyResults.Add(new UpdateComponentApplyResult(applyResultCode, updateComponentDownloadResult.UpdateComponent));
            }
            // Only successful downloads continue. For non-plugin packages these are the copies
            // that Download built with File set to the full local path, which Install hands to the
            // process runner and later deletes.
            var packages = downloadResult.Where(results => results.Code == DownloadResultCode.NoError).Select(package => package.UpdateComponent).ToList();

            #region Remove package where dependency package was missing from the download sucess list.

            // A package is dropped when any identifier in Dependencies.Requires matches no
            // Identifier in this list. For example, if B requires A and A failed to download, B
            // gets MissingDependentPackage. The predicate returns at the first missing identifier,
            // so each package gets at most one such result. A null Dependencies keeps the package.
            packages.RemoveAll(new Predicate<TorritixUpdatePackageInfo>(currentPackage =>
                {
                    if (currentPackage.Dependencies != null)
                    {
                        foreach (var dependency in currentPackage.Dependencies.Requires)
                        {
                            if (!packages.Any(package => package.Identifier.Equals(dependency)))
                            {
                                applyResults.Add(new UpdateComponentApplyResult(ApplyResultCode.MissingDependentPackage, currentPackage));
                                _Logger.Info($"Missing dependent package(s), skipping installation: {currentPackage.ReleaseId}, {currentPackage.Name}, {currentPackage.VendorVersion}");
                                return true;
                            }
                        }
                    }
                    return false;
                })
            );
            #endregion
            // A null SharedModules makes the comparison null == true, which is false, so packages
            // without shared modules are never treated as self-updates.
            var selfUpdates = packages.MoveAll(package => package.SharedModules?.Contains(TORRITIX_CORE_MODULE_ID) == true); // extract all self update packages

            // Counted before any self-update is added, so the total starts with regular and plugin
            // packages and grows only when the install pass below runs.
            _TotalPackage = packages.Count;

            {
                var message = $"Found [{_TotalPackage}] installable package(s)";
                _Logger.Info(message);
                _Logger.ActivityNormal(ApplicationName, message);
            }

            #region Installation of self updates

            // Self-updates are handled in two passes. If no self-update is already pending, the
            // new ones are only persisted and reported as DelayInstallOrSelfUpdate. If pending
            // self-updates remain from an earlier Apply, the ones not yet recorded as installed
            // are installed now and then cleared from the pending store.
            if (selfUpdates.Count > 0)
            {
                var message = $"Found [{selfUpdates.Count}] self-update package(s)";
                _Logger.Info(message);
                _Logger.ActivityNormal(ApplicationName, message);

                // A null store leaves pendingPackages null, and the check below replaces it with
                // an empty list, which leads to the persist-only branch.
                var pendingInstallUpdatesData = PersistentPendingInstallUpdate.Get();   // get pending install packages from persistent data store

                // Only pending entries carrying the core module id count here. Pending regular
                // packages alone do not trigger the install pass.
                var pendingPackages = pendingInstallUpdatesData?.PendingInstallUpdates.Where(item => item.SharedModules?.Contains(TORRITIX_CORE_MODULE_ID) == true).ToList();

                if (pendingPackages == null)
                {
                    pendingPackages = new List<TorritixUpdatePackageInfo>();
                }

                if (pendingPackages.Count > 0)                                          // install the pending reboot packages along with self-update packages again
                {
                    // Create or Update pending reboot packages list with latest self packages (update only if already exist, do not create when does not exit)
                    PersistentPendingInstallUpdate.Update(selfUpdates);

                    // Self-Update Installed package release ids from Service Config
                    var selfUpdateInstalledReleaseIdSet = ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray.Pipe(item => (string[])item).Pipe(item => item != null ? new HashSet<string>(item) : new HashSet<string>());

                    // Packages that need installation from pending reboot packages list.
                    var selfUpdatesToInstall = selfUpdates.Where(item => !selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();

                    // SelfUpdateInstalledReleaseIdArray, read into the set above, lists the
                    // release ids already handed to Install; those ids are not installed again.
                    // The rest raise the progress total. Example: three self-updates with one
                    // already listed raise _TotalPackage by two.
                    _TotalPackage += selfUpdatesToInstall.Count;
                    {
                        var updatedMessage = $"Updated [{_TotalPackage}] installable package(s) with self-update package(s) to install";
                        _Logger.Info(updatedMessage);
                        _Logger.ActivityNormal(ApplicationName, updatedMessage);

                        foreach (var currentUpdatePackage in selfUpdatesToInstall)
                        {
                            var installingMessage = $"Installing '{currentUpdatePackage.Name}' self-update package'";
                            _Logger.Info(installingMessage);
                            _Logger.ActivityNormal(ApplicationName, installingMessage);

                            // The id is added and written to the service config before Install
                            // runs. It therefore stays recorded as installed even if that install
                            // fails or the process ends during it.
                            selfUpdateInstalledReleaseIdSet.Add(currentUpdatePackage.ReleaseId);
                            ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();

                            // Each self-update is installed on its own, with BitLocker suspension
                            // off. The results Install returns are not collected; the outcome
                            // reported for self-updates comes from the block below.
                            Install(new List<TorritixUpdatePackageInfo> { currentUpdatePackage }, cancellationToken, false);
                        }
                    }

                    #region Check for all installed self updates to remove them from pending package list
                    {
                        // After the loop, every self-update's release id is in the set, so this
                        // takes all of selfUpdates. Each one is reported as PackageInstalled
                        // whatever Install returned. Its id is then removed from the config array
                        // and its entry from the persistent pending store.
                        var installedPackages = selfUpdates.Where(item => selfUpdateInstalledReleaseIdSet.Contains(item.ReleaseId)).ToList();
                        if (installedPackages.Count > 0)
                        {
                            installedPackages.ForEach(item => selfUpdateInstalledReleaseIdSet.Remove(item.ReleaseId));
                            ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = selfUpdateInstalledReleaseIdSet.ToArray();

                            // remove them from persistent pending install updates
                            PersistentPendingInstallUpdate.Remove(installedPackages);

                            applyResults.AddRange(installedPackages.Select(item => new UpdateComponentApplyResult(ApplyResultCode.PackageInstalled, item)));
                        }
                    }
                    #endregion
                }
                else                                                                    // if we dont have pending reboot packages, just add new self-update packages
                {
                    // With nothing pending, the installed-id record is cleared, so the next
                    // install pass starts from an empty set.
                    ServiceCfg.UpdateScheduler.SelfUpdateInstalledReleaseIdArray = (string[])null;

                    // Reset is used when the store is empty and Update otherwise. The same choice
                    // is made for pending-reboot packages at the end of Apply.
                    if (PersistentPendingInstallUpdate.IsEmpty)                         // persistant update list is empty
                    {
                        PersistentPendingInstallUpdate.Reset(ApplicationInfo, selfUpdates);
                    }
                    else                                                                // perform update
                    {
                        PersistentPendingInstallUpdate.Update(selfUpdates);
                    }

                    #region Generate apply result for self-updates
                    foreach (var item in selfUpdates)
                    {
                        var pendingMessage = $"Pending self-update installation '{item.Name}', will get installed in sometime";
                        _Logger.Info(pendingMessage);
                        _Logger.ActivityNormal(ApplicationName, pendingMessage);

                        applyResults.Add(new UpdateComponentApplyResult(ApplyResultCode.DelayInstallOrSelfUpdate, item));  // we want client to go ahead with installation and not show failure in client UI
                    }
                    #endregion
                }
            }
            else
            {
                var message = $"Found [0] self-update packages";
                _Logger.Info(message);
                _Logger.ActivityNormal(ApplicationName, message);
            }

            #endregion

            #region Installation of Plugin Updates
            // Plugin packages install only when a global plugin manager is passed. The
            // pending-after-reboot step also skips plugin packages, so with a null manager they
            // end up with no apply result at all.
            if (globalPluginManager != null)
            {
                var pluginUpdates = packages.Where(update => update.PluginId.HasValue).ToList();
                if (pluginUpdates.Count > 0)
                {
                    var result = InstallPluginUpdates(pluginUpdates, globalPluginManager, cancellationToken);
                    applyResults.AddRange(result);
                }
            }
            #endregion

            #region Installation of Normal (regular) updates, move installable normal updates out of process list to install immediately
            {
                // Normal packages have no dependency relation in either direction, are not in the
                // BIOS category and are not plugin-based. They install before dependency chains
                // and BIOS, ordered by SortOrder and then by ReleaseId; for example, two packages
                // with SortOrder 1 install in ReleaseId order.
                var normalPackages = packages.Where(update => !update.HasDependency && !update.IsDependency && update.Category != Category.Bios && !update.PluginId.HasValue).ToList();

                if (normalPackages.Count > 0)
                {
                    var applyResult = Install(normalPackages.OrderBy(pkg => pkg.SortOrder).ThenBy(pkg => pkg.ReleaseId).ToList()
                        , cancellationToken
                        , false);

                    applyResults.AddRange(applyResult);
                }
            }
            #endregion Installation of Normal updates

            #region Installation of Dependency updates

            // Each dependency package chosen for this run gets an install order, and groups run
            // from order 0 upward, so a package installs after those it requires. Orders with no
            // packages are skipped by the Count check. Dependency packages left out of the map,
            // such as those waiting on IsRebootRequiredToContinue, become pending after reboot
            // below.
            var updatesToExecuteWithInstallOrder = GetDependencyUpdatesToInstall(packages);

            if (updatesToExecuteWithInstallOrder != null && updatesToExecuteWithInstallOrder.Count > 0)
            {
                var maxInstallOrder = updatesToExecuteWithInstallOrder.Max(order => order.Value);

                for (var installOrder = 0; installOrder <= maxInstallOrder; installOrder++)
                {
                    var dependencyPackages = updatesToExecuteWithInstallOrder.Where(installOrderValue => installOrderValue.Value == installOrder)
                                                               .Select(package => package.Key)
                                                               .ToList();

                    if (dependencyPackages.Count > 0)
                    {
                        var applyResult = Install(dependencyPackages.OrderBy(pkg => pkg.SortOrder).ThenBy(pkg => pkg.ReleaseId).ToList()
                            , cancellationToken
                            , false);

                        applyResults.AddRange(applyResult);
                    }
                }
            }

            #endregion Installation of Dependency updates

            #region Installation of BIOS updates, move installable BIOS updates out of process list to install immediately

            // BIOS is chosen here by Category, while the dependency analysis excludes by
            // ComponentType. A BIOS-category package with dependency flags is therefore still
            // installed in this last group, with the caller's BitLocker flag.
            var biosPackages = packages.Where(update => update.Category == Category.Bios && !update.PluginId.HasValue).ToList();

            if (biosPackages.Count > 0)
            {
                var applyResult = Install(biosPackages,
                    cancellationToken,
                    isBitLockerSuspensionRequested
                );

                applyResults.AddRange(applyResult);
            }

            #endregion

            #region Records all other pending updates (Pending reboot)

            // Every package from packages with no apply result so far, plugins excepted, becomes
            // PendingInstallAfterReboot. Except compares these packages with the UpdateComponent
            // instances stored in the results, using the packages' equality.
            var installResultPackages = applyResults.Select(result => result.UpdateComponent);

            var pendingReboot = packages.Except(installResultPackages).Where(update => !update.PluginId.HasValue).ToList();

            foreach (var package in pendingReboot)
            {
                var message = $"Pending installation '{package.Name}', will get installed after reboot'";
                _Logger.Info(message);
                _Logger.ActivityNormal(ApplicationName, message);

                applyResults.Add(new UpdateComponentApplyResult(ApplyResultCode.PendingInstallAfterReboot, package));
            }

            // Persist pending reboot packages list
            if (PersistentPendingInstallUpdate.IsEmpty)
            {
                // Called even when pendingReboot is empty. Later runs read this store through
                // PersistentPendingInstallUpdate.Get, as the self-update branch above does.
                PersistentPendingInstallUpdate.Reset(ApplicationInfo, pendingReboot);
            }
            else
            {
                PersistentPendingInstallUpdate.Update(pendingReboot);
            }
            #endregion

            return new UpdatesApplyResult(applyResults, applyResults.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }

        /// <summary>
        /// Installs packages one at a time in the given order and returns one result per package.
        /// Each package first advances the progress counter. It then passes cancellation, power
        /// adapter and BitLocker checks, and any failed check records a result and skips the run. A
        /// package that runs gets a telemetry start event, up to three runs with different
        /// arguments, and a completed or failed event.
        /// </summary>
        private List<UpdateComponentApplyResult> Install(IEnumerable<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken
                                                                                                                        , bool isBitLockerSuspensionRequested = false)
        {
            var results = new List<UpdateComponentApplyResult>();

            foreach (var package in packages)
            {
                UpdateStage(_CurrentPackage++, _TotalPackage, package.Name);

                #region Package conditional checks

                // Cancellation is checked per package and does not throw, so every remaining
                // package still gets a Canceled result and the progress counter runs to the end.
                if (cancellationToken.IsCancellationRequested)
                {
                    var msg = $"Operation canceled by user. Package '{package.Name}' will not be installed";
                    _Logger.ActivityNormal(ApplicationName, msg);
                    _Logger.Info(msg);
                    results.Add(new UpdateComponentApplyResult(ApplyResultCode.Canceled, package));

                    continue;
                }

                // A package flagged by Updates.RequiresPowerAdapter is skipped with
                // PackageRequiresAdapter when no adapter is reported. Its file is left in place.
                if (Updates.RequiresPowerAdapter(package) && !LocalSystem.IsPowerAdapterConnected())
                {
                    var msg = $"Package '{package.Name}' requires an attached power adapter, skipping installation";
                    _Logger.ActivityNormal(ApplicationName, msg);
                    _Logger.Info(msg);
                    results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageRequiresAdapter, package));

                    continue;
                }

                // A package that Updates.IsBIOSUpdate accepts is held back while a BitLocker
                // operation runs. When BitLocker is on for any OS volume, it runs only if the
                // caller asked for suspension and SuspendBitLockerOnOSVolume succeeds. Every
                // refusal records PackageBitLockerSuspensionFailed. With BitLocker off, no
                // suspension is attempted.
                if(Updates.IsBIOSUpdate(package))
                {
                    if (LocalSystem.IsBitLockerOperationInProgress())
                    {
                        var msg = $"Package '{package.Name}' may lock user out of operating system while BitLocker operation is in progress, please wait for activity to complete and re-apply update(s) again";
                        _Logger.ActivityNormal(ApplicationName, msg);
                        _Logger.Info(msg);
                        results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageBitLockerSuspensionFailed, package));

                        continue;
                    }
                    else if (LocalSystem.IsBitLockerEnabledOnAnyOSVolume()) // Only if bitlocker 
                    {
                        if (isBitLockerSuspensionRequested)
                        {
                            // Suspension is attempted again for each BIOS package that reaches
                            // this point.
                            if (LocalSystem.SuspendBitLockerOnOSVolume(out IList<EncryptableVolume> volumesSuspended))
                            {
                                var msg = $"Bitlocker protection suspended, will get re-enabled after reboot";
                                _Logger.ActivityNormal(ApplicationName, msg);
                                _Logger.Info(msg);
                            }
                            else
                            {
                                var msg = $"Unable to suspend BitLocker protection, Package '{package.Name}' may lock user out of operating system while BitLocker protection is ON, please retry applying update(s) again to continue installation";
                                _Logger.ActivityNormal(ApplicationName, msg);
                                _Logger.Info(msg);
                                results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageBitLockerSuspensionFailed, package));

                                continue;
                            }
                        }
                        else
                        {
                            var msg = $"Package '{package.Name}' may lock user out of operating system while BitLocker is in use, please select 'Suspend BitLocker' option and re-apply updates to continue installation";
                            _Logger.ActivityNormal(ApplicationName, msg);
                            _Logger.Info(msg);

                            results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageBitLockerSuspensionFailed, package));

                            continue;
                        }
                    }
                }

                #endregion

                #region Create demo package only when demo mode is enabled
                // In demo or test mode the package first goes through Updates.MakeDemoPackage. If
                // that fails, the package is marked Failed and its file deleted before any run.
                if (ServiceCfg.DemoMode.IsEnabled || Settings.General.TestMode)
                {
                    if (!Updates.MakeDemoPackage(package))
                    {
                        _Logger.Warn($"Install, Failed '{package.Name}' [{package.File}], error making demo DUP");
                        _Logger.ActivityNormal(ApplicationName, $"Failed to install '{package.Name}', error making demo DUP");

                        results.Add(new UpdateComponentApplyResult(ApplyResultCode.Failed, package));
                        Updates.TryDeleteFile(package.File);
                        continue;
                    }
                }
                #endregion Create demo package only when demo mode is enabled

                // Consent comes from ApplicationInfo.TelemetryConsent when it has a value and
                // falls back to Settings.General.UserConsent. Download uses the same rule.
                var hasUserGivenConsent = ApplicationInfo.TelemetryConsent ?? Settings.General.UserConsent;
                string telemetryDataDirectory = Settings.General.TelemetryHoldingDirectory;

                _Logger.Info($"Torritix Improvement Program Participation: {hasUserGivenConsent}");

                var proxy = ProxySelector.GetAutoSelectedWebProxy(new Uri("https://tm-sdk.platinumai.net"), ProxyInfo);

                // A new telemetry sender is created and disposed for each package. The continue
                // inside the using block still disposes it.
                using (var telemetry = new PlatinumEventing(ApplicationName, ApplicationVersion, telemetryDataDirectory, proxy, hasUserGivenConsent, 60))
                {
                    telemetry.SendUpdateStartedEvent("N/A", package.ComponentType.Name, package.ReleaseId, "N/A");

                    _Logger.Info($"Installing '{package.Name}' [{package.File}]");
                    _Logger.ActivityNormal(ApplicationName, $"Installing '{package.Name}' [{package.ReleaseId}]");

                    UpdateComponentApplyResult execResult;
                    int exitcode = 0;
                    // BIOS and Firmware packages get at most three runs. Attempts 2 and 3 run
                    // whenever the previous one did not count as installed, whatever the cause,
                    // and attempt 3 drops the log switch. Other packages retry only when
                    // IsDupArgumentError finds an argument problem.
                    if (package.Category == Category.Bios || package.Category == Category.Firmware)	//Three attempts to get "3 dup sure" command correct
                    {
                        execResult = ExecuteBiosFirmwareDup(package, out exitcode, 1);
                        var result = new ApplyResultCodeUnit(execResult.Code);
                        if (!result.IsPackageInstalled)
                        {
                            execResult = ExecuteBiosFirmwareDup(package, out exitcode, 2);
                            result = new ApplyResultCodeUnit(execResult.Code);
                        }
                        if (!result.IsPackageInstalled)
                        {
                            execResult = ExecuteBiosFirmwareDup(package, out exitcode, 3);
                        }
                    }
                    else
                    {
                        // A 3X package gets one run with its own switches. On an argument error it
                        // gets one fallback run with the bare legacy attempt 3 switches.
                        if (Updates.Is3XDup(package))
                        {
                            execResult = Execute3XDup(package, out exitcode);
                            var result = new ApplyResultCodeUnit(execResult.Code);
                            if (!result.IsPackageInstalled && IsDupArgumentError(package, exitcode))
                            {
                                execResult = ExecuteLegacyDup(package, out exitcode, 3);
                            }
                        }
                        else
                        {
                            //Three attempts at updating - required because some legacy DUPs have cryptic argument requirements	
                            execResult = ExecuteLegacyDup(package, out exitcode, 1);
                            // Legacy packages step through attempts 1, 2 and 3, each with fewer
                            // switches than the last. A step is taken only while the run has
                            // failed and IsDupArgumentError reports an argument problem. exitcode
                            // holds the code of the last run in every path.
                            var result = new ApplyResultCodeUnit(execResult.Code);

                            if (!result.IsPackageInstalled && IsDupArgumentError(package, exitcode))
                            {
                                execResult = ExecuteLegacyDup(package, out exitcode, 2);
                                result = new ApplyResultCodeUnit(execResult.Code);
                            }
                            if (!result.IsPackageInstalled && IsDupArgumentError(package, exitcode))
                            {
                                execResult = ExecuteLegacyDup(package, out exitcode, 3);
                            }
                        }
                    }

                    // Only the last run's result is kept; earlier attempts appear only in the
                    // logs.
                    results.Add(execResult);
                    // On success the file is deleted and the failure handling is skipped.
                    // BiosUpdatedInfo is written only when ApplicationInfo.TelemetryConsent is
                    // explicitly true, not when consent came from the settings fallback.
                    if (new ApplyResultCodeUnit(execResult.Code).IsPackageInstalled)
                    {
                        telemetry.SendUpdateCompletedEvent("N/A", package.ComponentType.Name, package.ReleaseId, "N/A", exitcode.ToString(), "N/A");

                        //SQE: Setting service info after successful installation of update
                        if (ApplicationInfo.TelemetryConsent == true && package.ComponentType == ComponentType.Bios)
                        {
                            ServiceCfg.Eventing.BiosUpdatedInfo = new BiosUpdatedInfo(ApplicationName, ApplicationVersion, package.VendorVersion, package.ReleaseId).ToJsonString();
                        }

                        Updates.TryDeleteFile(package.File);
                        continue;
                    }

                    #region IgnoreList
                    // A failed package is passed to IgnoreList.RememberInstalledUpdate with false
                    // and the current local time. Its file stays on disk.
                    IgnoreList.RememberInstalledUpdate(package.ReleaseId, false, DateTime.Now);
                    #endregion

                    telemetry.SendUpdateFailedEvent("N/A", package.ComponentType.Name, package.ReleaseId, "N/A", exitcode.ToString(), "N/A");
                }
            }
            return results;
        }

        /// <summary>
        /// Runs the package once with /s /f and the quoted default log path. ExitCode is read right
        /// after Start, and that value drives logging, the out parameter and the mapped result.
        /// </summary>
        private UpdateComponentApplyResult Execute3XDup(TorritixUpdatePackageInfo package, out int exitcode)
        {
            //arguments = /s /f /l=$dellpackage.LogPath
            var log = $"\"{Updates.DefaultLogPath(package)}\"";
            var arguments = $"/s /f /l={log}";
            _Logger.Info($"Execute3XDup, arguments: {arguments}");
            var executionOperation = ExecutionFactory.CreateExecution(package.File, arguments);
            executionOperation.Start();

            exitcode = executionOperation.ExitCode;

            LogExecutionStatus(ApplicationName, package, executionOperation.ExitCode);

            return GetUpdateComponentApplyResult(package, executionOperation.ExitCode);
        }

        /// <summary>
        /// Builds one of three argument sets. Attempt 1 gives "/s /f /l=&lt;log&gt;", with /i added
        /// after /f for Application packages. Attempt 2 gives "/s /l=&lt;log&gt;", and attempt 3 or
        /// any other number gives only "/s ". The log path is quoted, so a path with spaces stays
        /// one argument.
        /// </summary>
        private UpdateComponentApplyResult ExecuteLegacyDup(TorritixUpdatePackageInfo package, out int exitcode, int attempt)
        {
            var arguments = "/s "; //silent is required to determine the installation results
            var log = $"\"{Updates.DefaultLogPath(package)}\"";

            //Three attempts made for backward compatibility
            if (attempt == 1)
            {
                arguments += "/f ";
                if (package.Category == Category.Application)
                {
                    arguments += "/i ";
                }
            }

            if (attempt == 1 || attempt == 2)
            {
                arguments += $"/l={log}";
            }

            _Logger.Info($"ExecuteLegacyDup (attempt = {attempt}), arguments: {arguments}");

            var executionOperation = ExecutionFactory.CreateExecution(package.File, arguments);
            executionOperation.Start();

            exitcode = executionOperation.ExitCode;

            LogExecutionStatus(ApplicationName, package, executionOperation.ExitCode);

            return GetUpdateComponentApplyResult(package, executionOperation.ExitCode);
        }

        /// <summary>
        /// Every attempt passes /s /f; attempts 1 and 2 add the quoted log path and attempt 3 omits
        /// it. A password switch can be appended only for BIOS-category packages, never for
        /// Firmware.
        /// </summary>
        private UpdateComponentApplyResult ExecuteBiosFirmwareDup(TorritixUpdatePackageInfo package, out int exitcode, int attempt)
        {
            var arguments = "/s /f ";

            var log = $"\"{Updates.DefaultLogPath(package)}\"";
            if (attempt == 1 || attempt == 2)
            {
                arguments += $"/l={log}";
            }

            string password = null;

            if (package.Category == Category.Bios)
            {
                // The cast requires the operation to have been created from an
                // UpdatesApplyRequest. Any other request type throws InvalidCastException here,
                // but only when a BIOS package is run.
                var cmdLineExtendedParameters = ((UpdatesApplyRequest)OperationRequest).ExtendedParameters;

                string blob = ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_BLOB", cmdLineExtendedParameters) as string;
                string key = ExtendedParameters.GetValidExtendedParameter("BIOS_PASSWORD_ENCRYPTION_KEY", cmdLineExtendedParameters) as string;

                // The converted blob is used only when both the blob and its key come back as
                // strings. Otherwise Settings.General.BIOSPassword is used. A null or empty
                // password means no /p switch is added.
                if (blob != null && key != null)
                {
                    _Logger.Debug("Attempting to use the value passed as an extended parameter");
                    password = BlobHelper.ConvertBlob(blob, key);
                }
                else
                {
                    _Logger.Debug("Attempting to use the registry value");
                    password = Settings.General.BIOSPassword;
                }
            }

            if (!string.IsNullOrEmpty(password))
            {
                // The log line is written before the password is appended and shows asterisks in
                // its place.
                _Logger.Info($"ExecuteBiosFirmwareDup (attempt = {attempt}), arguments: {arguments} /p=********");
                arguments += $" /p=\"{password}\"";
            }
            else
            {
                _Logger.Info($"ExecuteBiosFirmwareDup (attempt = {attempt}), arguments: {arguments}");
            }

            var executionOperation = ExecutionFactory.CreateExecution(package.File, arguments);
            executionOperation.Start();

            exitcode = executionOperation.ExitCode;

            // In demo mode the real exit code is replaced with 2 after the run. The out value, the
            // logged status and the mapped result all use the forced value.
            if (ServiceCfg.DemoMode.IsEnabled)
            {
                //HACK_TO_FORCE_REBOOT: (Demo Mode) BIOS DUPs can return 0 exit code becasue RebootRequired is false in PackageManifest.xml
                _Logger.Debug($"Demo Mode: Forcing exit code to 'RequiresReboot' for package of type '{package.Category}'");
                exitcode = 2;
            }

            LogExecutionStatus(ApplicationName, package, exitcode);
            return GetUpdateComponentApplyResult(package, exitcode);
        }

        /// <summary>
        /// Assigns install orders to dependency packages other than BIOS component types. Each
        /// leaf, a package others depend on that has no dependency of its own, gets order 0.
        /// GetDependencyUpdatesForCurrentRun then walks up from it, giving each parent a higher
        /// order. Results from different leaves are merged keeping each package's highest order. A
        /// null list throws; an empty one yields an empty map.
        /// </summary>
        private Dictionary<TorritixUpdatePackageInfo, int> GetDependencyUpdatesToInstall(List<TorritixUpdatePackageInfo> updatePackages)
        {
            if (updatePackages == null)
            {
                throw new ArgumentNullException("updatePackages", "Invalid update package list");
            }

            Dictionary<TorritixUpdatePackageInfo, int> updatesToExecuteWithInstallOrder = new Dictionary<TorritixUpdatePackageInfo, int>();

            if (updatePackages.Count == 0)
            {
                return updatesToExecuteWithInstallOrder;
            }

            var allDependencies = updatePackages.Where(update => update.HasDependency || update.IsDependency).Where(update => update.ComponentType != ComponentType.Bios).ToList(); // get all dependency packages except bios

            var dependentPackages = allDependencies.Where(update => update.IsDependency)
                                                           .Where(update => !update.HasDependency)
                                                           .ToList(); //get dependency packages without other dependency packages mentioned (third level check, all the items between first and third levels will be handled by recursion)

            if (dependentPackages.Count > 0)
            {
                foreach (var addon in dependentPackages)
                {
                    // The counter restarts for each leaf, so every chain is numbered on its own
                    // before the merge below.
                    int counter = 1;  // Set the counter to one (first level add all updates but the parent dependency itself)
                    Dictionary<TorritixUpdatePackageInfo, int> updatesToInstall = new Dictionary<TorritixUpdatePackageInfo, int>();
                    updatesToExecuteWithInstallOrder.Add(addon, 0); // Add the child most dependency update with order 0
                    _Logger.Debug($"The update {addon.ReleaseId} is added for installation, and its install order is 0");

                    // A leaf that needs a reboot to continue still gets order 0 and is installed
                    // now. Its parents are not walked from it, so unless another leaf reaches them
                    // they become pending after reboot in Apply.
                    if (addon.IsRebootRequiredToContinue)
                        continue; // skip the current dependency, will get installed after reboot

                    GetDependencyUpdatesForCurrentRun(addon, updatePackages, ref updatesToInstall, ref counter); // iterate through dependency tree and add items to install

                    // Merge example: if the map already holds C at order 1 and this leaf's walk
                    // gives C order 2, GroupBy keeps the maximum, 2, so C installs after both
                    // chains.
                    if (updatesToInstall != null && updatesToInstall.Count > 0)
                        updatesToExecuteWithInstallOrder = updatesToExecuteWithInstallOrder.Concat(updatesToInstall)
                                                                   .GroupBy(updatePkg => updatePkg.Key)
                                                                   .ToDictionary(updatePkg => updatePkg.Key,
                                                                                 updateInstallOrder => updateInstallOrder.Max(item => item.Value));
                }
            }

            return updatesToExecuteWithInstallOrder;
        }

        /// <summary>
        /// Depth-first walk from node up to the packages in its Dependencies.RequiredBy, adding
        /// each one not yet in updates at the current counter. The counter is passed by ref and
        /// rises before each step up, but is never lowered on the way back. Example: A is required
        /// by B and D, B by C. B gets 1, then C gets 2, and D also gets 2.
        /// </summary>
        private void GetDependencyUpdatesForCurrentRun(TorritixUpdatePackageInfo node, List<TorritixUpdatePackageInfo> updatePackages, ref Dictionary<TorritixUpdatePackageInfo, int> updates, ref int counter)
        {
            if (node?.Dependencies?.RequiredBy?.Count > 0)
            {
                // Parents are found by matching RequiredBy entries against each package's
                // Identifier. Entries that name packages not in the list are ignored.
                var parentDepedencyList = updatePackages.Where(updatePkg => node.Dependencies.RequiredBy.Any(parentDepComponent => parentDepComponent == updatePkg.Identifier)).ToList(); // get all packages that are dependent on the current package

                if (parentDepedencyList.Count > 0)
                {
                    foreach (var parentDepPackage in parentDepedencyList)
                    {
                        if (parentDepPackage.IsRebootRequiredToContinue)
                            continue; // skip the current dependency, will get installed after reboot

                        // The parent is looked up again by ReleaseId, so the first package in the
                        // list with that ReleaseId is the one recorded and walked.
                        var parentDepUpdate = updatePackages.FirstOrDefault(update => update.ReleaseId == parentDepPackage.ReleaseId);  // get the current package from the package list

                        if (parentDepUpdate != null)
                        {
                            if (!updates.ContainsKey(parentDepUpdate))
                            {
                                updates.Add(parentDepUpdate, counter);
                                _Logger.Debug($"The update {parentDepUpdate.ReleaseId} is added for installation, and its install order is {counter}");
                            }

                            // Recursion continues only from parents that are themselves required
                            // by others. No visited set is kept, so RequiredBy links must not form
                            // a cycle.
                            if (parentDepPackage.Dependencies?.RequiredBy?.Count > 0) // move up a level in node, 
                            {
                                counter++;  // increment counter to increment install order up to the same node dependencies of current package
                                GetDependencyUpdatesForCurrentRun(parentDepUpdate, updatePackages, ref updates, ref counter);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Installs plugin packages through the plugins that own them, using the request data in
        /// the Pdk applicability cache; with no cached data it returns an empty list. Plugins from
        /// the global manager are visited first, then those of the cached local manager. A failure
        /// inside one plugin's loop is logged and leaves that plugin's remaining packages without
        /// results, while later plugins still run.
        /// </summary>
        private List<UpdateComponentApplyResult> InstallPluginUpdates(List<TorritixUpdatePackageInfo> packages, PluginManager globalPluginManager, CancellationToken cancellationToken)
        {
            var results = new List<UpdateComponentApplyResult>();
            var applicabilityCacheData = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk).GetData();

            if (applicabilityCacheData != null)
            {
                var manager = applicabilityCacheData.LocalPluginManager != null
                    ? globalPluginManager.PluginHoodList.Concat(applicabilityCacheData.LocalPluginManager.PluginHoodList)
                    : globalPluginManager.PluginHoodList;

                foreach (var hood in manager)
                {
                    try
                    {
                        foreach (var package in packages.Where(item => item.PluginId.Equals(hood.Plugin.UniqueID)))
                        {
                            #region construct response items for the plugin

                            var responseItemInfos = new List<ResponseItemInfo>();
                            // The indexer throws when the cache holds no entry for the plugin id.
                            // The per-plugin catch below handles that exception.
                            var groupInfo = applicabilityCacheData.ComponentRequestInfoDictionary[(Guid)package.PluginId].GetGroup(package.Identifier);

                            foreach (var item in groupInfo.RequestItemList)
                            {
                                // An item is reported to the plugin as Downloaded only when it is
                                // valid for the plugin context and its file exists; otherwise it
                                // is NotApplicable. A failing state-change callback is logged and
                                // does not stop the install.
                                var responseState = ResponseState.NotApplicable;
                                if (item.IsValid(hood.PluginContext) && System.IO.File.Exists(item.FilePathName))
                                {
                                    responseState = ResponseState.Downloaded;
                                }

                                var responseItemInfo = item.ToResponseItemInfoWithValidation(hood.PluginContext, responseState);
                                responseItemInfos.Add(responseItemInfo);

                                try
                                {
                                    hood.PluginContext.OnStateChanged(new StateChangedEventArgs(HostStage.Downloaded, responseItemInfo));
                                }
                                catch (Exception ex)
                                {
                                    _Logger.Info($"Exception occurred while updating plugin state change event.");
                                    _Logger.Error(ex.Message, ex);
                                }
                            }
                            #endregion construct response items for the plugin

                            #region Perform plugin update
                            // Progress and cancellation come after the state-change notifications,
                            // so a canceled package has still reported its items to the plugin
                            // before getting Canceled.
                            UpdateStage(_CurrentPackage++, _TotalPackage, groupInfo.Name);

                            if (cancellationToken.IsCancellationRequested)
                            {
                                var msg = $"Operation canceled by user. Plugin update '{groupInfo.Name}' will not be installed";
                                _Logger.ActivityNormal(ApplicationName, msg);
                                _Logger.Info(msg);
                                results.Add(new UpdateComponentApplyResult(ApplyResultCode.Canceled, package));
                                continue;
                            }

                            _Logger.Info($"Installing {groupInfo.RequestItemList.Count} files for Plugin update '{groupInfo.Name}'");
                            _Logger.ActivityNormal(ApplicationName, $"Installing {groupInfo.RequestItemList.Count} files for Plugin update '{groupInfo.Name}'");

                            // In demo or test mode the plugin is not called and the package is
                            // reported as PackageInstalled.
                            if (ServiceCfg.DemoMode.IsEnabled || Settings.General.TestMode)
                            {
                                _Logger.Debug($"Demo Mode: Skipping installation of the {groupInfo.RequestItemList.Count} files for Plugin update '{groupInfo.Name}' because we are in demo mode");
                                results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageInstalled, package));
                                continue;
                            }

                            try
                            {
                                // Reading Result blocks until the plugin task ends, and a fault or
                                // cancellation surfaces as AggregateException. A
                                // TaskCanceledException inside it becomes Canceled; anything else
                                // is rethrown to the per-plugin catch.
                                var result = hood.Plugin.UpdateAsync(new ResponseInfo(responseItemInfos.AsReadOnly()), new MarshalProgress<UpdateProgressInfo>(), cancellationToken);

                                // waiting for the task finishes
                                if (result.Result.RebootSystem)
                                {
                                    var message = $"Installed (requires reboot) {groupInfo.RequestItemList.Count} files for Plugin - '{package.Description}' Pluginid - '{package.PluginId}' Group - '{groupInfo.Description}' Groupid - '{groupInfo.UniqueID}'";
                                    _Logger.Info(message);
                                    _Logger.ActivityNormal(ApplicationName, message);

                                    results.Add(new UpdateComponentApplyResult(ApplyResultCode.Reboot_Required, package));
                                }
                                else
                                {
                                    var message = $"Installed {groupInfo.RequestItemList.Count} files for Plugin - '{package.Description}' Pluginid - '{package.PluginId}' Group - '{groupInfo.Description}' Groupid - '{groupInfo.UniqueID}'";
                                    _Logger.Info(message);
                                    _Logger.ActivityNormal(ApplicationName, message);

                                    results.Add(new UpdateComponentApplyResult(ApplyResultCode.PackageInstalled, package));
                                }
                            }
                            catch (AggregateException ex)
                            {
                                if (ex.InnerException is TaskCanceledException)
                                {
                                    var msg = $"Operation canceled by user. Plugin update '{groupInfo.Name}' will not be installed";
                                    _Logger.ActivityNormal(ApplicationName, msg);
                                    _Logger.Info(msg);
                                    results.Add(new UpdateComponentApplyResult(ApplyResultCode.Canceled, package));
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            #endregion Perform plugin
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text is logged at Info level. The failing package and
                        // the rest of this plugin's packages get no apply result.
                        _Logger.Info($"### Exception of type {ex.GetType().FullName} was thrown ###\r\n{ex}");
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Checks a plugin file against the hash in its request item. The hash bytes become
        /// uppercase hex; for example, bytes 0x0A 0xFF give "0AFF". That text is passed with the
        /// algorithm mapped by Updates.MapHash. A missing hash, a mismatch or any exception returns
        /// false and tries to delete the file.
        /// </summary>
        protected bool VerifyPluginDownload(ComponentRequestItemInfo itemInfo)
        {
            bool isValid = true;
            _Logger.Info($"Verifying check sum: {itemInfo.FilePathName}");

            try
            {
                StringBuilder sb = new StringBuilder();
                var hashfile = itemInfo.Hash?.Data;
                if (hashfile != null)
                {
                    foreach (byte hashByte in hashfile)
                    {
                        sb.Append(hashByte.ToString("X2"));
                    }
                }

                if (hashfile == null || !VerificationProvider.VerifyHash(itemInfo.FilePathName, sb.ToString(), Updates.MapHash(itemInfo.Hash.AlgorithmName)))
                {
                    _Logger.Warn($"Plugin file '{itemInfo.FilePathName}' has invalid check sum [{itemInfo.Hash?.AlgorithmName}] [{sb}]");
                    _Logger.ActivityNormal(ApplicationName, $"Plugin file '{itemInfo.FilePathName}' has invalid check sum.");
                    isValid = false;
                    Updates.TryDeleteFile(itemInfo.FilePathName);
                }
                else
                {
                    _Logger.Info($"Verfied check sum: {itemInfo.FilePathName}");
                }
            }
            catch (Exception ex)
            {
                _Logger.Error($"Error verifying plugin file '{itemInfo.FilePathName}', [{ex.StackTrace}]");
                Updates.TryDeleteFile(itemInfo.FilePathName);
                isValid = false;
            }

            return isValid;
        }
        
        /// <summary>
        /// Produces exactly one result per input package: regular packages first, then plugin
        /// packages. Regular files are fetched into the service download path unless already there,
        /// then checked for size, hash and signature. A file that fails is deleted and reported; a
        /// file that passes yields a copy of the package with File set to the full path. Any
        /// exception, cancellation included, is logged and rethrown, so no partial list is
        /// returned.
        /// </summary>
        protected List<UpdateComponentDownloadResult> Download(List<TorritixUpdatePackageInfo> packages, CancellationToken cancellationToken)
        {
            List<UpdateComponentDownloadResult> results;

            try
            {
                #region Check local repository

                var localRepository = Settings.General.ServiceUniqueDownloadPath;

                // A custom download path is passed to SecureDirectoryTree and the outcome logged.
                // The default path is only created when missing. The plugin download path is
                // created in both cases.
                if (Settings.General.IsCustomDownloadPath())
                {
                    SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(localRepository), true);
                    SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, localRepository);
                }
                else if (!Directory.Exists(localRepository))
                {
                    Directory.CreateDirectory(localRepository);
                }

                if (!Directory.Exists(Settings.General.PluginDownloadPath))
                {
                    Directory.CreateDirectory(Settings.General.PluginDownloadPath);
                }

                #endregion Check local repository

                results = new List<UpdateComponentDownloadResult>();
                
                if (!packages.Any())
                {
                    var message = "No packages to download";
                    _Logger.Info(message);
                    _Logger.ActivityNormal(ApplicationName, message);

                    return results;
                }

                var totalCount = packages.Count;
                var currCount = 1;

                // totalSize sums FileSize over all packages, plugins included, so byte progress
                // spans the whole batch. Example: with files of 100 and 300 bytes, the first
                // finished and 150 bytes of the second transferred report 250 of 400, that is
                // 0.625.
                long currentSize = 0, totalSize = packages.Aggregate(0L, (value, item) => value + item.FileSize);

                bool hasUserGivenConsent = ApplicationInfo.TelemetryConsent ?? Settings.General.UserConsent;
                string telemetryDataDirectory = Settings.General.TelemetryHoldingDirectory;

                _Logger.Info($"Torritix Improvement Program Participation: {hasUserGivenConsent}");

                var proxy = ProxySelector.GetAutoSelectedWebProxy(new Uri("https://tm-sdk.platinumai.net"), ProxyInfo);

                using (var telemetry = new PlatinumEventing(ApplicationName, ApplicationVersion, telemetryDataDirectory, proxy, hasUserGivenConsent, 60))
                {
                    #region Global updates
                    foreach (var package in packages.Where(package => !package.PluginId.HasValue))
                    {
                        // AbortIfCanceled throws OperationCanceledException out of the loop. The
                        // outer catch logs and rethrows it, so results built so far are not
                        // returned.
                        AbortIfCanceled(cancellationToken);

                        #region File preparations
                        var fileErrors = UpdateOperationFileErrors.NoError;

                        // Passing a positive FileSize as totalSize makes this overload set stage
                        // completion to 0 for the first package and leave later packages to the
                        // byte callbacks.
                        UpdateStage(currCount++, totalCount, package.Name, package.FileSize);

                        // File is combined with the download directory and normalized by
                        // GetFullPath. This full path is what the successful result carries on to
                        // Install.
                        var fullFilename = Path.GetFullPath(Path.Combine(Settings.General.ServiceUniqueDownloadPath, package.File));

                        bool isDownload;

                        // An existing file is not fetched again but still goes through every check
                        // below, so a damaged copy fails verification and is deleted.
                        if (!File.Exists(fullFilename))
                        {
                            isDownload = true;

                            telemetry.SendDownloadStartedEvent(package.DownloadUri.AbsoluteUri, package.File, package.ReleaseId);

                            // The callback reports the current file's bytes and the batch total. A
                            // failed transfer records DownloadTimeout whatever the cause, and the
                            // checks are skipped.
                            if (RemoteFile.Download(ApplicationIdentifier, package.DownloadUri, fullFilename, ProxyInfo, cancellationToken, interruptFunction: transferOperation =>
                            {
                                if (transferOperation.BytesTransferred > 0)
                                {
                                    UpdateStage(transferOperation.BytesTransferred,
                                        transferOperation.TotalBytesToTransfer,
                                        currentSize + transferOperation.BytesTransferred,
                                        totalSize,
                                        package.Name);
                                }
                            }))
                            {
                                currentSize += package.FileSize;
                                UpdateStage(package.FileSize,
                                    package.FileSize,
                                    currentSize,
                                    totalSize,
                                    package.Name);
                                _Logger.Info($"Downloaded '{package.Name}' to [{fullFilename}]");
                                _Logger.ActivityNormal(ApplicationName, $"Downloaded '{package.Name}' [{package.FileSize} Bytes]");

                            }
                            else
                            {
                                _Logger.Warn($"Download incomplete '{package.Name}' [{package.DownloadUri.AbsoluteUri}]");
                                _Logger.ActivityNormal(ApplicationName, $"Download incomplete '{package.Name}'.");
                                results.Add(new UpdateComponentDownloadResult(DownloadResultCode.DownloadTimeout, package));
                                fileErrors = UpdateOperationFileErrors.DownloadError;

                                telemetry.SendDownloadFailedEvent(
                                    fileErrors.ToString(),
                                    package.HashValue,
                                    package.File,
                                    package.FileSize.ToString(),
                                    package.ReleaseId,
                                    package.DownloadUri.AbsoluteUri);

                                continue;
                            }
                        }
                        else
                        {
                            isDownload = false;

                            currentSize += package.FileSize;
                            UpdateStage(package.FileSize,
                                package.FileSize,
                                currentSize,
                                totalSize,
                                package.Name);
                            _Logger.Info($"Package '{package.Name}' [{package.DownloadUri.AbsoluteUri}] already exist, skipping download");
                            _Logger.ActivityNormal(ApplicationName, $"Package '{package.Name}' already exist, skipping download.");
                        }
                        #endregion

                        #region File Checks

                        // [Package Verification]
                        _Logger.Info($"Verifying package size: {fullFilename}");
                        var file = new FileInfo(fullFilename);
                        // The size check runs only when the package declares a positive FileSize;
                        // a zero size skips it.
                        if ((package.FileSize > 0) && (package.FileSize != file.Length))
                        {
                            var message = $"Package '{package.Name}' filesize check failed ({package.FileSize})/ Actual ({file.Length}).";
                            _Logger.Warn(message);
                            _Logger.ActivityNormal(ApplicationName, message);
                            fileErrors |= UpdateOperationFileErrors.FileSizeError;
                        }

                        // The code starts as Error, becomes HashError on a hash failure, and
                        // becomes SignatureError if the file is unsigned. When several checks
                        // fail, the signature code therefore wins. A size mismatch alone is
                        // reported as Error.
                        var hashCheckPassed = DownloadResultCode.Error;

                        _Logger.Info($"Verifying package check sum: {fullFilename}");

                        try
                        {
                            // A null HashValue counts as a hash failure without reading the file.
                            if ((package.HashValue == null) || !VerificationProvider.VerifyHash(fullFilename, package.HashValue, package.HashAlgorithm))
                            {
                                _Logger.Warn($"Package '{package.Name}' has invalid check sum [{package.HashAlgorithm.ToString()}][{package.HashValue}]");
                                _Logger.ActivityNormal(ApplicationName, $"Package '{package.Name}' has invalid check sum.");
                                fileErrors |= UpdateOperationFileErrors.HashError;
                                hashCheckPassed = DownloadResultCode.HashError;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception during hashing counts as a hash failure.
                            _Logger.Error($"Error verifying Package '{package.Name}', [{ex.StackTrace}]");
                            fileErrors |= UpdateOperationFileErrors.HashError;
                            hashCheckPassed = DownloadResultCode.HashError;
                        }

                        // [Signature Verification]
                        _Logger.Info($"Verifying package signature: {fullFilename}");

                        if (!VerificationProvider.IsSigned(fullFilename))
                        {
                            var message = $"Package '{package.Name}' [{package.DownloadUri}] is not signed.";
                            _Logger.Warn(message);
                            _Logger.ActivityNormal(ApplicationName, message);
                            hashCheckPassed = DownloadResultCode.SignatureError;
                            fileErrors |= UpdateOperationFileErrors.SignatureError;
                        }

                        #endregion

                        if (fileErrors != UpdateOperationFileErrors.NoError)
                        {
                            var message = $"Failed, deleting Package '{package.Name}' [{package.File}]";
                            _Logger.Warn(message);
                            _Logger.ActivityNormal(ApplicationName, message);
                            // File.Delete is called directly, so a delete failure propagates to
                            // the outer catch and ends the whole download.
                            File.Delete(fullFilename);
                            results.Add(new UpdateComponentDownloadResult(hashCheckPassed, package));

                            // Failure telemetry is sent only for files fetched in this run, not
                            // for files that were already present.
                            if (isDownload)
                            {
                                telemetry.SendDownloadFailedEvent(
                                    fileErrors.ToString(),
                                    package.HashValue,
                                    package.File,
                                    package.FileSize.ToString(),
                                    package.ReleaseId,
                                    package.DownloadUri.AbsoluteUri);
                            }
                        }
                        else
                        {
                            _Logger.ActivityNormal(ApplicationName, $"Package '{package.Name}' verified.");
                            _Logger.Info($"Package '{package.Name}' [{package.File}] verified.");

                            if (isDownload)
                            {
                                telemetry.SendDownloadCompletedEvent(package.File, package.HashValue, package.ReleaseId, package.DownloadUri.AbsoluteUri);
                            }

                            // The copy keeps every field of the original except File, which
                            // becomes fullFilename.
                            var newPackage = new TorritixUpdatePackageInfo(package.Identifier,
                                    package.ReleaseId,
                                    package.Name,
                                    package.VendorVersion,
                                    package.TorritixVersion,
                                    package.ReleaseDate,
                                    package.Criticality,
                                    package.ComponentType,
                                    package.Category,
                                    package.IsInventoryComponent,
                                    package.IsIsvLocked,
                                    package.DownloadUri,
                                    fullFilename,
                                    package.FileSize,
                                    package.HashValue,
                                    package.HashAlgorithm,
                                    package.Description,
                                    package.Dependencies,
                                    package.HasDependency,
                                    package.IsDependency,
                                    package.IsDockUpdate,
                                    package.IsRebootRequiredToContinue,
                                    package.ImportantInfoUrl,
                                    package.ComponentIdMatchingInventory,
                                    package.InventoryVersion,
                                    package.SharedModules,
                                    package.Certifications,
                                    package.PluginId);
                            results.Add(new UpdateComponentDownloadResult(DownloadResultCode.NoError, newPackage));
                        }
                    }
                    #endregion Global updates

                    #region Plugin updates

                    // Plugin packages depend on the Pdk applicability cache filled by
                    // GetPdkUpdatesWithCaching. When it is empty, each plugin package is reported
                    // as Error without any transfer.
                    var applicabilityCacheData = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
                    if (applicabilityCacheData.IsEmpty())
                    {
                        var echoPackages = packages.Where(package => package.PluginId.HasValue).ToList();
                        foreach (var echoPackage in echoPackages)
                        {
                            var message = $"Downloading failed Plugin '{echoPackage.Description}'";
                            _Logger.Warn(message);
                            _Logger.ActivityNormal(ApplicationName, message);
                            results.Add(new UpdateComponentDownloadResult(DownloadResultCode.Error, echoPackage));
                        }
                    }
                    else
                    {
                        var cache = applicabilityCacheData.GetData();
                        var echoPackages = packages.Where(package => package.PluginId.HasValue).ToList();
                        foreach (var echoPackage in echoPackages)
                        {
                            AbortIfCanceled(cancellationToken);

                            UpdateStage(currCount++, totalCount, echoPackage.Name, echoPackage.FileSize);

                            ComponentRequestInfo componentRequestInfo;

                            // A plugin id with no cached request info is reported as Error; its
                            // progress step has already been taken.
                            if (cache.ComponentRequestInfoDictionary.TryGetValue((Guid)echoPackage.PluginId, out componentRequestInfo))
                            {
                                bool allDownloadsSuccessful = true;
                                bool hashVerificationSuccessful = true;
                                var groupInfo = componentRequestInfo.GetGroup(echoPackage.Identifier);

                                var message = $"Downloading {groupInfo.RequestItemList.Count} files for Plugin - '{groupInfo.Description}' Pluginid - '{echoPackage.PluginId}' Groupid - '{groupInfo.UniqueID}'";
                                _Logger.Info(message);
                                _Logger.ActivityNormal(ApplicationName, message);

                                foreach (var fileInfo in groupInfo.RequestItemList)
                                {
                                    #region Convert canonicalized download file path for further validation
                                    _Logger.Info($"Checking if download path is canonicalize");
                                    // Each file path is checked against the plugin download path
                                    // with Updates.CheckPathIsCanonicalize. The first path that
                                    // fails stops the package's remaining files, and the package
                                    // is reported as Error.
                                    bool isCanonicalize = Updates.CheckPathIsCanonicalize((string) Settings.General.PluginDownloadPath, fileInfo.FilePathName);
                                    if (!isCanonicalize)
                                    {
                                        message = $"Canonicalization check failed [{fileInfo.FilePathName}], skipping download";
                                        _Logger.Warn(message);
                                        _Logger.ActivityNormal(ApplicationName, message);
                                        allDownloadsSuccessful = false;
                                        break;
                                    }
                                    #endregion Convert canonicalized download file path

                                    // An existing file is verified first, and VerifyPluginDownload
                                    // deletes a bad one. The next check then finds it missing,
                                    // downloads it again in the same pass, and the second
                                    // verification decides the result.
                                    if (File.Exists(fileInfo.FilePathName))
                                    {
                                        message = $"Plugin file '{fileInfo.FilePathName}' already exist, skipping download";
                                        _Logger.Info(message);
                                        _Logger.ActivityNormal(ApplicationName, message);
                                        hashVerificationSuccessful = VerifyPluginDownload(fileInfo);
                                        allDownloadsSuccessful = true;
                                    }

                                    if (!File.Exists(fileInfo.FilePathName))
                                    {
                                        message = $"Downloading plugin file '{fileInfo.FilePathName}'";
                                        _Logger.Info(message);
                                        _Logger.ActivityNormal(ApplicationName, message);

                                        // A failed transfer ends this package's file loop with
                                        // Error. Files already fetched stay on disk.
                                        if (!RemoteFile.Download(ApplicationIdentifier, fileInfo.RequestUri, fileInfo.FilePathName, ProxyInfo, cancellationToken,
                                            interruptFunction: transferOperation =>
                                            {
                                                if (transferOperation.BytesTransferred > 0)
                                                {
                                                    UpdateStage(transferOperation.BytesTransferred,
                                                        transferOperation.TotalBytesToTransfer,
                                                        currentSize + transferOperation.BytesTransferred,
                                                        totalSize,
                                                        echoPackage.Name);
                                                }
                                            }))
                                        {
                                            message = $"Download failed '{fileInfo.RequestUri}'";
                                            _Logger.Warn(message);
                                            _Logger.ActivityNormal(ApplicationName, message);
                                            allDownloadsSuccessful = false;
                                            break;
                                        }

                                        currentSize += echoPackage.FileSize;
                                        UpdateStage(echoPackage.FileSize,
                                            echoPackage.FileSize,
                                            currentSize,
                                            totalSize,
                                            echoPackage.Name);

                                        // A bad hash ends the file loop with
                                        // hashVerificationSuccessful false. The package is then
                                        // reported as HashError even though allDownloadsSuccessful
                                        // is still true.
                                        hashVerificationSuccessful = VerifyPluginDownload(fileInfo);
                                        if (!hashVerificationSuccessful)
                                        {
                                            // File has been deleted due to having invalid hash. Also, we will get notified in the VerifyDownload method based in the case.
                                            break;
                                        }
                                    }
                                }

                                // NoError needs both flags to be true. A hash failure gives
                                // HashError, and any other failure, such as a path or transfer
                                // error, gives Error.
                                if (allDownloadsSuccessful && hashVerificationSuccessful)
                                {
                                    message = $"Downloaded {groupInfo.RequestItemList.Count} files for Plugin '{groupInfo.Description}'";
                                    _Logger.Info(message);
                                    _Logger.ActivityNormal(ApplicationName, message);
                                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.NoError, echoPackage));
                                }
                                else if (!hashVerificationSuccessful)
                                {
                                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.HashError, echoPackage));
                                }
                                else
                                {
                                    results.Add(new UpdateComponentDownloadResult(DownloadResultCode.Error, echoPackage));
                                }
                            }
                            else
                            {
                                var message = $"Downloading failed for Plugin '{echoPackage.Description}'";
                                _Logger.Warn(message);
                                _Logger.ActivityNormal(ApplicationName, message);
                                results.Add(new UpdateComponentDownloadResult(DownloadResultCode.Error, echoPackage));
                            }
                        }
                    }
                    #endregion Plugin updates
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex.Message, ex);
                throw;
            }
            return results;
        }

        /// <summary>
        /// Scans forward to the first StagesToPerform entry matching stage and sets overall
        /// completion to the weight of earlier stages over the total. Example: with weights 20, 30
        /// and 50, entering the third stage gives 50/100, so Completion is 0.5. Stage, item and
        /// byte counters reset. ItemName changes only when one is given. A failure in the weight
        /// math is logged and leaves Completion untouched.
        /// </summary>
        protected void EnterStage(ProgressStage stage, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;


            var tempStageCompletion = Single.NaN;

            try
            {
                while (_CurrentStageIndex < StagesToPerform.Length && StagesToPerform[_CurrentStageIndex].Stage != stage)
                {
                    _CurrentStageIndex++;
                }

                // A total weight of zero makes the division 0/0, which is NaN, and the IsNaN check
                // below then skips the Completion update.
                var totalWeight = StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                _CompletedStageWeights = StagesToPerform.Take(_CurrentStageIndex).Aggregate(0, (value, item) => value + item.Weight);
                tempStageCompletion = _CompletedStageWeights / (Single)totalWeight;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

            using (ProgressState.Access())
            {
                ProgressState.Stage = stage;

                if (itemName != null)
                    ProgressState.ItemName = itemName;

                ProgressState.CurrentItem = 0;
                ProgressState.TotalItem = 0;
                ProgressState.StageCompletion = 0;
                ProgressState.BytesDownloaded = 0;
                ProgressState.TotalBytesToDownload = 0;

                if (!Single.IsNaN(tempStageCompletion) && tempStageCompletion <= 1)
                    ProgressState.Completion = tempStageCompletion;

                _Logger.Debug($"Enter stage [{stage}]");
            }
        }

        /// <summary>
        /// ProgressState shows the current file's bytes, while stage completion comes from the
        /// batch totals. Example: file 50 of 200 bytes within batch 250 of 400 gives item bytes
        /// 50/200 and stage completion 0.625. A zero batch total divides to NaN or infinity, and
        /// both are skipped.
        /// </summary>
        protected void UpdateStage(long itemBytesDownloaded, long itemTotalBytesToDownload, long bytesDownloaded, long totalBytesToDownload, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;

            var completion = GetCompletion(() => (Single)bytesDownloaded / totalBytesToDownload);

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = itemBytesDownloaded;
                ProgressState.TotalBytesToDownload = itemTotalBytesToDownload;

                UpdateStage(completion, itemName);

                _Logger.Debug($"Update stage [{ProgressState.Stage}] [{ProgressState.StageCompletion}]/[{ProgressState.Completion}] Item Bytes [{ProgressState.BytesDownloaded}/{ProgressState.TotalBytesToDownload}]");
            }
        }

        /// <summary>
        /// The item bytes and the stage share the same totals here. For example, 30 of 120 bytes
        /// sets both byte fields and stage completion 0.25.
        /// </summary>
        protected void UpdateStage(long bytesDownloaded, long totalBytesToDownload, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;

            var completion = GetCompletion(() => (Single)bytesDownloaded / totalBytesToDownload);

            using (ProgressState.Access())
            {
                ProgressState.BytesDownloaded = bytesDownloaded;
                ProgressState.TotalBytesToDownload = totalBytesToDownload;

                UpdateStage(completion, itemName);

                _Logger.Debug($"Update stage [{ProgressState.Stage}] [{ProgressState.StageCompletion}]/[{ProgressState.Completion}] Item Bytes [{ProgressState.BytesDownloaded}/{ProgressState.TotalBytesToDownload}]");
            }
        }

        /// <summary>
        /// With totalSize 0, stage completion is currentItem/totalItem and is reported as the item
        /// starts; for example, item 3 of 4 gives 0.75. With a positive totalSize, the first item
        /// sets 0 and later items give NaN, leaving stage completion to the byte updates.
        /// BytesDownloaded resets to 0 and TotalBytesToDownload takes totalSize.
        /// </summary>
        protected void UpdateStage(int currentItem, int totalItem, string itemName = null, long totalSize = 0, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;

            var completion = GetCompletion(() => totalSize > 0 ? currentItem > 1 ? Single.NaN : 0 : (Single)currentItem / totalItem);

            using (ProgressState.Access())
            {
                ProgressState.CurrentItem = currentItem;
                ProgressState.TotalItem = totalItem;
                ProgressState.BytesDownloaded = 0;
                ProgressState.TotalBytesToDownload = totalSize;

                UpdateStage(completion, itemName);

                _Logger.Debug($"Update stage [{ProgressState.Stage}] [{ProgressState.StageCompletion}]/[{ProgressState.Completion}] Item [{ProgressState.CurrentItem}/{ProgressState.TotalItem}]");
            }
        }

        /// <summary>
        /// A value above 1 or NaN is not stored as stage completion. The overall value derived from
        /// it is still stored when it is at most 1. Example: in the second of stages weighted 20,
        /// 30 and 50, a value of 1.2 gives (20 + 36) / 100 = 0.56.
        /// </summary>
        protected void UpdateStage(Single stageCompletion, string itemName = null, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;

            var completion = GetCompletion(() => stageCompletion);

            using (ProgressState.Access())
            {
                UpdateStage(completion, itemName);
                _Logger.Debug($"Update stage [{ProgressState.Stage}] [{ProgressState.StageCompletion}]/[{ProgressState.Completion}]");
            }
        }

        /// <summary>
        /// Throws unless stage is the stage now in ProgressState, so each ExitStage must pair with
        /// the EnterStage before it. StageCompletion becomes 1. Completion is recomputed from the
        /// stages before the current index, the same value EnterStage set; the next EnterStage
        /// moves it past this stage.
        /// </summary>
        protected void ExitStage(ProgressStage stage, bool skipStageProcessing = false)
        {
            if (skipStageProcessing)
                return;

            var current = GetProgress().Stage;

            if (stage != current)
                throw new Exception("Attempt to exit a stage that was not started.");

            var tempStageCompletion = Single.NaN;

            try
            {
                _CompletedStageWeights = StagesToPerform.Take(_CurrentStageIndex).Aggregate(0, (value, item) => value + item.Weight);
                var totalWeight = StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                tempStageCompletion = _CompletedStageWeights / (Single)totalWeight;
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

            using (ProgressState.Access())
            {
                ProgressState.StageCompletion = 1;

                if (!Single.IsNaN(tempStageCompletion) && tempStageCompletion <= 1)
                    ProgressState.Completion = tempStageCompletion;

                _Logger.Debug($"Stage [{stage}] complete");
            }
        }

        /// <summary>
        /// Sets overall completion to 1 regardless of the stage weights or the current stage.
        /// </summary>
        protected void ReportOperationComplete()
        {
            using (ProgressState.Access())
            {
                ProgressState.Completion = 1;
            }
        }
        /// <summary>
        /// Stage and overall fractions from GetCompletion. NaN in either field means that
        /// ProgressState value is left unchanged.
        /// </summary>
        private sealed class Completion
        {
            public float Stage { get; }
            public float Total { get; }

            public Completion(float stage, float total)
            {
                Stage = stage;
                Total = total;
            }
        }

        /// <summary>
        /// Overall completion is (weights of earlier stages + current stage weight × stage
        /// fraction) / total weight. Example: with weights 20, 30 and 50 and the second stage at
        /// 0.5, the result is (20 + 15) / 100 = 0.35. Any exception is logged, such as an index
        /// past the end of StagesToPerform, and leaves the values not yet computed as NaN.
        /// </summary>
        private Completion GetCompletion(Func<Single> getStageCompletion)
        {
            var tempStageCompletion = Single.NaN;
            var tempTotalCompletion = Single.NaN;

            try
            {
                tempStageCompletion = getStageCompletion();

                if (!Single.IsNaN(tempStageCompletion))
                {
                    var totalWeight = StagesToPerform.Aggregate(0, (value, item) => value + item.Weight);
                    tempTotalCompletion = (_CompletedStageWeights + StagesToPerform[_CurrentStageIndex].Weight * tempStageCompletion) / totalWeight;
                }
            }
            catch (Exception ex)
            {
                _Logger.Error(ex);
            }

            return new Completion(tempStageCompletion, tempTotalCompletion);
        }

        /// <summary>
        /// Takes no ProgressState.Access scope of its own, so it must be called inside one, as
        /// every caller here does.
        /// </summary>
        private void UpdateStage(Completion completion, string itemName)
        {
            if (itemName != null)
                ProgressState.ItemName = itemName;

            if (!Single.IsNaN(completion.Stage) && completion.Stage <= 1)
                ProgressState.StageCompletion = completion.Stage;

            if (!Single.IsNaN(completion.Total) && completion.Total <= 1)
                ProgressState.Completion = completion.Total;
        }

        /// <summary>
        /// Downloads the specified file.
        /// </summary>
        /// <param name="appName">The application name.</param>
        /// <param name="remote">The remote file specified.</param>
        /// <param name="local">The local destination.</param>
        /// <param name="proxyInfo">The optional IProxyInfo for proxy downloads.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="useLongTimeOut">if set to True then use long timeout to download file.</param>
        /// <param name="interruptFunction">The function to be called after timeout.</param>
        /// <returns>
        /// File Download Successfully
        /// </returns>
        protected static bool DownloadFile(string appName, Uri remote, string local, ProxyInfo proxyInfo, CancellationToken cancellationToken, bool useLongTimeOut = false, Action<IFileTransferOperation> interruptFunction = null)
        {
            // Passes every argument straight to RemoteFile.Download, including useLongTimeOut,
            // which the Download method in this class does not set.
            return RemoteFile.Download(appName, remote, local, proxyInfo, cancellationToken, useLongTimeOut, interruptFunction);
        }

        /// <summary>
        /// Extracts all of the files from a cab.
        /// </summary>
        /// <param name="file">The cab file.</param>
        /// <param name="destination">The destination for the extracted files.</param>
        /// <param name="progress">The callback for progress.</param>
        protected static bool ExtractCab(string file, string destination, Action<Single> progress = null)
        {
            return RemoteFile.ExtractAllFilesFromCab(file, destination, progress);
        }

        /// <summary>
        /// Checks the cancellation token for a cancellation request and aborts operation.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="CleanUp"></param>
        protected void AbortIfCanceled(CancellationToken cancellationToken, Action CleanUp = null)
        {
            // CleanUp runs before the throw and only when cancellation was requested. The throw is
            // the token's OperationCanceledException.
            if (cancellationToken.IsCancellationRequested)
            {
                _Logger.ActivityNormal(ApplicationName, "Operation Canceled by user.");

                if (CleanUp != null)
                    CleanUp();

                cancellationToken.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Aborts with exception.
        /// </summary>
        /// <param name="ex">The ex.</param>
        /// <param name="CleanUp">The clean up.</param>
        protected void AbortWithException(Exception ex, Action CleanUp = null)
        {
            _Logger.ActivityNormal(ApplicationName, $"Operation ended with exception: {ex.Message}");
            _Logger.Error("Operation ended with exception", ex);

            if (CleanUp != null)
                CleanUp();

            // throw ex restarts the exception's stack trace at this line, so the error log entry
            // above is where the original trace is kept.
            throw ex;
        }

        /// <summary>
        /// Schedules a reboot if needed and send notification to call the user attention.
        /// If a reboot is needed an it's already scheduled just don't send the notification again.
        /// </summary>
        /// <param name="consent">If set to <c>true</c> [consent] to the reboot.</param>
        /// <param name="isRebootNeeded">Reboot is needed.</param>
        /// <param name="suppressNotification">Suppress sending a notification</param>
        protected async void ScheduleARebootOrNotifyIfNeeded(bool consent, bool isRebootNeeded, bool suppressNotification = false)
        {
            _Logger.Debug($"consent = {consent}, isRebootNeeded  = {isRebootNeeded}, suppressNotification = {suppressNotification}");

            NotificationType notificationType = NotificationType.Unknown;

            // With no active console session, a reboot is registered 30 seconds ahead and no
            // notification is sent. With a session, consent and a RebootWait other than Never, a
            // reboot is registered RebootWait minutes ahead, and RebootTimeGiven is set only if
            // registration returned a task. Otherwise RebootRequired is set. When no reboot is
            // needed, RefreshRequired is set.
            if (isRebootNeeded)
            {
                // Schedule a reboot with appropriate delay
                Constants.RebootWaitOption minutesToReboot = (Constants.RebootWaitOption)Settings.Schedule.RebootWait;

                if (!LogonUser.AnyActiveConsoleSession)
                {
                    using (var scheduler = Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
                    {
                        scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, ScheduledOperationType.Reboot,
                            DateTime.Now + TimeSpan.FromSeconds(IMMEDIATE_REBOOT_INTERVAL));
                    }
                }
                else if (consent && minutesToReboot != Constants.RebootWaitOption.Never)
                {
                    // The RebootWait enum's numeric value is used directly as minutes; a value of
                    // 15 schedules the reboot 15 minutes from now.
                    int rebootInterval = (int)minutesToReboot;

                    using (var scheduler = Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
                    {
                        var scheduledTaskInfo = scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, ScheduledOperationType.Reboot,
                            DateTime.Now + TimeSpan.FromMinutes(rebootInterval));

                        if (scheduledTaskInfo != null) // reboot scheduled successfully
                        {
                            notificationType = NotificationType.RebootTimeGiven;
                        }
                    }
                }
                else
                {
                    notificationType = NotificationType.RebootRequired;
                }
            }
            else
            {
                notificationType = NotificationType.RefreshRequired;
            }

            // Send a notification to call the user attention
            if (notificationType != NotificationType.Unknown && !suppressNotification)
            {
                // Being async void, the method returns to its caller at this await, and the caller
                // cannot wait for the notification or observe its exceptions. A notification that
                // was displayed is stored as PendingNotification in the service config.
                Task<NotificationResult> task = AppNotifications.QueueEvent(ApplicationInfo, notificationType);
                await task;
                if(task.Result == NotificationResult.Displayed)
                {
                    ServiceCfg.UpdateScheduler.PendingNotification = new PendingNotification(ApplicationInfo, notificationType);
                }
            }
        }

        /// <summary>
        /// Schedule pending and self-updates 
        /// </summary>
        /// <param name="delay">Delay over which to schedule the job</param>
        protected void SchedulePendingUpdates(TimeSpan delay)
        {
            // Registers a one-time InstallUpdates event, delay from now, under the client
            // application's name in the scheduler store.
            using (var scheduler = Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
            {
                scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, ScheduledOperationType.InstallUpdates,
                                                    DateTime.Now + delay);

                _Logger.Info($"'Torritix Client Management Service' scheduled to install pending and self updates after [{delay}] seconds from {DateTime.Now.ToLongTimeString()}");
            }
        }
        /// <summary>
        /// Determines whether this system is in index catalog.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Success if system is in index catalog</returns>
        protected bool IsSystemIdInIndexCatalog(CancellationToken cancellationToken)
        {
            // Refreshes the inventory collector, reads the system id from inventory, then loads
            // the index catalog and its catalog information. It returns whether that information
            // lists the id. Each failure exits the current stage before throwing, so the stage
            // pairing checked by ExitStage stays intact.
            AbortIfCanceled(cancellationToken);

            #region Inventory collection

            EnterStage(ProgressStage.CollectingInventory);

            UpdateInventoryCollector(cancellationToken);

            ExitStage(ProgressStage.CollectingInventory);

            #endregion Inventory collection.

            #region Inventory retrieval

            EnterStage(ProgressStage.GettingInventory);

            var systemId = InventoryDomain.GetSystemIdFromInventory(ApplicationIdentifier, ProxyInfo, cancellationToken);

            if (String.IsNullOrEmpty(systemId))
            {
                ExitStage(ProgressStage.GettingInventory);
                throw new Exception("Failed to get system ID from inventory");
            }

            AbortIfCanceled(cancellationToken);

            ExitStage(ProgressStage.GettingInventory);

            #endregion Inventory retrieval.

            #region Index Catalog

            EnterStage(ProgressStage.GettingCatalogs);

            var indexCatalog = CatalogDomain.GetIndexCatalog(ApplicationIdentifier, ProxyInfo, cancellationToken);

            if (String.IsNullOrEmpty(indexCatalog))
            {
                ExitStage(ProgressStage.GettingCatalogs);
                throw new Exception("Failed to get index catalog file");
            }

            AbortIfCanceled(cancellationToken);

            var pdkCatalog = CatalogDomain.GetCatalogInformationFromIndexCatalog(indexCatalog, ApplicationIdentifier, ProxyInfo, cancellationToken);

            if (pdkCatalog == null)
            {
                ExitStage(ProgressStage.GettingCatalogs);
                throw new Exception("Failed to get catalog information form index catalog file");
            }

            AbortIfCanceled(cancellationToken);

            ExitStage(ProgressStage.GettingCatalogs);

            #endregion Index Catalog

            return pdkCatalog.SystemIds.Contains(systemId);
        }

        /// <summary>
        /// Archive Inventory XML file in AllowedApps, if it exists.
        /// </summary>
        protected void ArchiveInventoryXmlFile()
        {
            InventoryDomain.ArchiveInventoryXmlFile();
        }

        /// <summary>
        /// Logs a count split by IsInventoryComponent, then one 1-based numbered line per update. A
        /// null or empty list logs a single zero-count line.
        /// </summary>
        protected void LogPdkUpdatesList(IReadOnlyList<TorritixUpdatePackageInfo> updates)
        {
            if (updates == null || !updates.Any())
            {
                _Logger.Info("There are [0] updates");
                return;
            }

            var inventoriedCount = GetInventoriedStatusCount(updates, true);
            var notInventoriedCount = GetInventoriedStatusCount(updates, false);

            _Logger.Info($"There are [{updates.Count}] updates (Inventoried={inventoriedCount}, Not Inventoried={notInventoriedCount})");

            for (int i = 0; i < updates.Count; i++)
            {
                _Logger.Info($"[{i + 1}] {updates[i].ReleaseId}, {updates[i].Name}, {updates[i].VendorVersion}, Inventoried = {updates[i].IsInventoryComponent}");
            }
        }

        protected void LogIsvUpdatesList(IReadOnlyList<IsvDevice> updates)
        {
            if (updates == null || !updates.Any())
            {
                _Logger.Info("There are [0] updates");
                return;
            }

            _Logger.Info($"There are [{updates.Count}] updates:");

            for (int i = 0; i < updates.Count; i++)
            {
                _Logger.Info($"[{i + 1}] {updates[i].ComponentId}, {updates[i].Name}");
            }
        }

        /// <summary>
        /// Counts updates whose IsInventoryComponent equals isInInventory; an empty list returns 0
        /// at once.
        /// </summary>
        private int GetInventoriedStatusCount(IReadOnlyList<TorritixUpdatePackageInfo> updateList, bool isInInventory)
        {
            if (updateList != null && updateList.Count <= 0)
            {
                return 0;
            }

            return updateList.Count(update => update.IsInventoryComponent == isInInventory);
        }

        protected void UpdateInventoryCollector(CancellationToken cancellationToken, Uri catalogUri = null)
        {
            InventoryDomain.UpdateInventoryCollector(ApplicationIdentifier, ProxyInfo, cancellationToken, catalogUri?.AbsolutePath);
        }

        protected Inventory GetSystemInventory(CancellationToken cancellationToken, bool useExistingInventory = false, InventoryScanProgress progress = null)
        {
            return InventoryDomain.GetInventory(ApplicationIdentifier, ProxyInfo, cancellationToken, progress, useExistingInventory);
        }

        protected string GetInventoryFilePath(CancellationToken cancellationToken, InventoryScanProgress progress = null)
        {
            return InventoryDomain.GetLatestInventoryXmlFile(ApplicationIdentifier, ProxyInfo, cancellationToken, progress);
        }

        /// <summary>
        /// Passes an empty system id and the catalog URI as given, which may be null. The
        /// IgnoreCustomLists variant below differs only in setting isCustomListsIgnored.
        /// </summary>
        protected LegacyDcuConfig GetPdkConfig(ProxyInfo proxy, string inventoryFile, Uri catalogUri = null)
        {
            string systemId = string.Empty;

            LegacyDcuConfigParameters parameters = new LegacyDcuConfigParameters(inventoryFile, catalogUri, systemId);

            return ApplicabilityConfig.GetPdkUpdateConfig(ApplicationIdentifier, proxy, parameters);
        }

        protected LegacyDcuConfig GetPdkIgnoreCustomListsConfig(ProxyInfo proxy, string inventoryFile, Uri catalogUri = null)
        {
            string systemId = string.Empty;

            LegacyDcuConfigParameters parameters = new LegacyDcuConfigParameters(inventoryFile, catalogUri, systemId, isCustomListsIgnored: true);

            return ApplicabilityConfig.GetPdkUpdateConfig(ApplicationIdentifier, proxy, parameters);
        }

        /// <summary>
        /// The ISV configuration never takes a catalog URI and also passes an empty system id.
        /// </summary>
        protected LegacyDcuConfig GetIsvConfig(ProxyInfo proxy, string inventoryFile)
        {
            Uri catalogUri = null;
            string systemId = string.Empty;

            LegacyDcuConfigParameters parameters = new LegacyDcuConfigParameters(inventoryFile, catalogUri, systemId);

            return ApplicabilityConfig.GetIsvUpdateConfig(ApplicationIdentifier, proxy, parameters);
        }


        /// <summary>
        /// Returns packages from the Pdk applicability cache unless the cache is empty, expired or
        /// dirty for the current config. Otherwise it collects and analyzes inventory, adds plugin
        /// packages for Pdk and CustomPdk catalogs, and caches the result with the local plugin
        /// manager and plugin request info. The cached path enters and exits only
        /// AnalyzingInventory. With skipStageProcessing, every stage call returns at once.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPdkUpdatesWithCaching(UpdateOperationType updateOperationType, string applicationName, PluginManager globalPluginManager, Uri catalogUri, bool skipStageProcessing, CancellationToken cancellationToken)
        {
            var applicabilityCacheConfig = GetPdkApplicabilityCacheConfig(ProxyInfo, null);

            var applicabilityCache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);

            _Logger.ActivityNormal(applicationName, "Checking for updates", null);
            _Logger.Debug($"Checking for updates from {applicationName}");

            List<TorritixUpdatePackageInfo> packages;

            if (!applicabilityCache.IsEmptyExpiredOrDirty(applicabilityCacheConfig))
            {
                _Logger.Debug("Cache is NOT empty expired or dirty");

                packages = applicabilityCache.GetData().TorritixUpdatePackageInfoList;

                _Logger.Info("Applicable updates were retrieved from the cache.");
                _Logger.ActivityNormal(applicationName, "Applicable updates were retrieved from the cache.", null);

                EnterStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);
                ExitStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);
            }
            else
            {
                _Logger.Debug("Cache is empty expired or dirty");

                #region Inventory collection

                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

                UpdateInventoryCollector(cancellationToken, catalogUri);

                ExitStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

                #endregion Inventory collection.

                #region Inventory retrieval

                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

                var inventoryFilePath = GetInventoryFilePath(cancellationToken);

                ExitStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

                #endregion Inventory retrieval.

                #region Applicability analysis

                AbortIfCanceled(cancellationToken);

                EnterStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

                LegacyDcuConfig pdkConfig;

                // Only the two Pdk operation types are accepted. Any other value throws
                // ArgumentOutOfRangeException after AnalyzingInventory has been entered.
                switch (updateOperationType)
                {
                    case UpdateOperationType.GetPdkUpdates:
                        pdkConfig = GetPdkConfig(ProxyInfo, inventoryFilePath, catalogUri);
                        break;

                    case UpdateOperationType.GetPdkUpdatesIgnoreCustomLists:
                        pdkConfig = GetPdkIgnoreCustomListsConfig(ProxyInfo, inventoryFilePath, catalogUri);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException(nameof(updateOperationType), updateOperationType, null);
                }

                // A config without a catalog file path yields an empty list instead of an analysis
                // run; plugin packages may still be appended below.
                packages = string.IsNullOrEmpty(pdkConfig.PdkCatalogFilePath) ? new List<TorritixUpdatePackageInfo>() : GetPdkUpdates(pdkConfig); // Prepare Global Updates

                PluginManager localPluginManager = null;

                Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo = null;

                // Plugin updates are gathered for the Pdk catalog, the maker's or one that the
                // client names (CustomPdk). Otherwise an empty local manager is cached.
                if (pdkConfig.CatalogType == ClientCatalogType.Pdk || pdkConfig.CatalogType == ClientCatalogType.CustomPdk)
                {
                    localPluginManager = GetLocalPluginManager(applicabilityCache);

                    var echoPackages = GetPluginUpdates(globalPluginManager, localPluginManager, cancellationToken, out pluginRequestInfo); // Prepare Plugins

                    packages.AddRange(echoPackages);
                }
                else
                {
                    localPluginManager = new PluginManager(PluginGroup.Local);
                }

                ExitStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

                #endregion Applicability analysis.

                #region ApplicabilityCacheData 

                List<IsvDevice> devices = null; // cache data is fresh call, nothing will be here

                // InstallPluginUpdates and Download later read the plugin manager and request info
                // from this entry to install and fetch plugin packages.
                var cacheData = new ApplicabilityCacheData(packages, localPluginManager, pluginRequestInfo, devices);

                applicabilityCache.SetData(applicabilityCacheConfig, cacheData);

                #endregion Cached updates.
            }

            return packages;
        }

        /// <summary>
        /// Reuses the LocalPluginManager stored in the cache when there is one. Otherwise it
        /// creates a Local-group manager and calls LoadAsync with no cancellation before returning
        /// it.
        /// </summary>
        private static PluginManager GetLocalPluginManager(ApplicabilityCache cache)
        {
            PluginManager localPluginManager;

            if (cache.IsEmpty() || cache.GetData().LocalPluginManager == null)
            {
                localPluginManager = new PluginManager(PluginGroup.Local);

                // LoadAsync loads the plugins before it returns.
                localPluginManager.LoadAsync(CancellationToken.None).ConfigureAwait(false);
            }
            else
            {
                localPluginManager = cache.GetData().LocalPluginManager;
            }

            return localPluginManager;
        }

        /// <summary>
        /// Follows the same cache pattern as the Pdk method, for the Isv cache. A usable cache
        /// returns IsvDevicesList directly. Otherwise inventory is collected and analyzed without a
        /// catalog URI, and only the device list is stored.
        /// </summary>
        protected List<IsvDevice> GetIsvUpdatesWithCaching(string applicationName, bool skipStageProcessing, CancellationToken cancellationToken)
        {
            var isvApplicabilityCacheConfig = GetIsvApplicabilityCacheConfig(ProxyInfo, null);

            var isvApplicabilityCache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);

            _Logger.ActivityNormal(applicationName, "Checking for ISV updates", null);

            List<IsvDevice> isvDevices;

            if (!isvApplicabilityCache.IsEmptyExpiredOrDirty(isvApplicabilityCacheConfig))
            {
                isvDevices = isvApplicabilityCache.GetData().IsvDevicesList;

                _Logger.Info("Applicable ISV updates were retrieved from the cache.");
                _Logger.ActivityNormal(applicationName, "Applicable ISV updates were retrieved from the cache.", null);

                EnterStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);
                ExitStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

                return isvDevices;
            }

            #region Inventory collection

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

            UpdateInventoryCollector(cancellationToken);

            ExitStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Inventory collection.

            #region Inventory retrieval

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

            var inventoryFilePath = GetInventoryFilePath(cancellationToken);

            ExitStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Inventory retrieval.

            #region Applicability analysis

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

            LegacyDcuConfig isvConfig = GetIsvConfig(ProxyInfo, inventoryFilePath);

            isvDevices = string.IsNullOrEmpty(isvConfig.IsvCatalogFilePath) ? new List<IsvDevice>() : GetIsvUpdates(isvConfig, cancellationToken);

            ExitStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Applicability analysis.

            #region ApplicabilityCacheData 

            List<TorritixUpdatePackageInfo> packages = null; // cache data is fresh call, nothing will be here
            PluginManager localPluginManager = null; // cache data is fresh call, nothing will be here
            Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo = null; // cache data is fresh call, nothing will be here

            var cacheData = new ApplicabilityCacheData(packages, localPluginManager, pluginRequestInfo, isvDevices);

            isvApplicabilityCache.SetData(isvApplicabilityCacheConfig, cacheData);

            return isvDevices;

            #endregion Cached updates.
        }

        /// <summary>
        /// The default testDate selects the overload without a date; any other value is passed on
        /// to the analysis. The results are mapped to package infos against the config's base
        /// location.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPdkUpdates(LegacyDcuConfig config, DateTime testDate = default(DateTime))
        {
            var prescribedUpdates = testDate == default(DateTime) ? Applicability.GetPdkUpdates(config) : Applicability.GetPdkUpdates(config, testDate);

            return Applicability.MapToTorritixUpdateComponentInfos(prescribedUpdates, config.BaseLocationUri);
        }

        /// <summary>
        /// Maps the ISV analysis results to report devices, passing the proxy and cancellation
        /// token on to the mapping.
        /// </summary>
        protected List<IsvDevice> GetIsvUpdates(LegacyDcuConfig isvConfig, CancellationToken cancellationToken)
        {
            var isvUpdates = Applicability.GetIsvUpdates(isvConfig);

            return Applicability.MapToIsvReportDevice(isvUpdates, isvConfig.BaseLocationUri, ApplicationName, ProxyInfo, cancellationToken);
        }

        /// <summary>
        /// Unlike the other inventory paths, a failure to update the inventory collector is only
        /// logged as a warning. The method then goes on to read the latest inventory file.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> GetPrescribedUpdates(string appName, bool skipStageProcessing, CancellationToken cancellationToken)
        {
            #region Inventory collection

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

            try
            {
                UpdateInventoryCollector(cancellationToken);
            }
            catch(Exception e)
            {
                _Logger.Warn($"Could not update Inventory collector [{e.Message}], continuing...");
            }

            ExitStage(ProgressStage.CollectingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Inventory collection.

            #region Inventory retrieval

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

            var parameters = new LegacyDcuConfigParameters(GetInventoryFilePath(cancellationToken), null, "");

            var mandatoryConfig = ApplicabilityConfig.GetMandatoryUpdatesConfig(ApplicationIdentifier, ProxyInfo, parameters);

            ExitStage(ProgressStage.GettingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Inventory retrieval.

            #region Applicability analysis

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

            // A mandatory config without a base location yields an empty list instead of an
            // analysis run.
            var packages = mandatoryConfig.BaseLocationUri == null ? new List<TorritixUpdatePackageInfo>() : GetPrescribedUpdates(mandatoryConfig); // Prepare Global Updates

            ExitStage(ProgressStage.AnalyzingInventory, skipStageProcessing: skipStageProcessing);

            #endregion Applicability analysis.

            return packages;
        }

        protected List<TorritixUpdatePackageInfo> GetPrescribedUpdates(LegacyDcuConfig config)
        {
            return Applicability.GetHiddenUpdates(config);
        }

        protected List<TorritixUpdatePackageInfo> GetPluginUpdates(PluginManager globalPluginManager, PluginManager localPluginManager, CancellationToken cancellationToken,
                                                               out Dictionary<Guid, ComponentRequestInfo> pluginRequestInfo)
        {
            return Applicability.GetPluginUpdates(globalPluginManager, localPluginManager, ApplicationIdentifier, ProxyInfo, cancellationToken, out pluginRequestInfo);
        }

        /// <summary>
        /// Splits requested packages into valid and invalid using the Pdk analysis, cached or
        /// fresh, without progress updates. A package is valid when it also appears in the current
        /// applicable list. For consumer clients, any remaining package in mandatoryUpdateSet is
        /// valid too. Example: for request {A, B, C}, applicable {A} and mandatory {B}, a consumer
        /// client gets valid {A, B} and invalid {C}; other clients get valid {A} and invalid {B,
        /// C}.
        /// </summary>
        protected List<TorritixUpdatePackageInfo> ValidatePdkUpdates(string applicationName, HashSet<TorritixUpdatePackageInfo> mandatoryUpdateSet, List<TorritixUpdatePackageInfo> packages, PluginManager globalPluginManager, Uri catalogUri,
                                                                 CancellationToken cancellationToken, out List<TorritixUpdatePackageInfo> invalidPackages)
        {
            var prescribedCacheData = GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, applicationName, globalPluginManager, catalogUri, true, cancellationToken);

            _Logger.Info("Validating PDK updates...");

            // Intersect and Except below group packages by hash code before comparing with Equals.
            // The logged 8-digit hex codes therefore show which packages can match.
            string requestedSetPrintable = string.Join(", ", packages.Select(packageInfo => $"{{ HashCode: {packageInfo.GetHashCode():x8}, ReleaseId: {packageInfo.ReleaseId}, Name: \"{packageInfo.Name}\", VendorVersion: {packageInfo.VendorVersion} }}"));
            _Logger.Info($"Requested update set <{packages.Count}>: [{requestedSetPrintable}]");

            string prescribedSetPrintable = string.Join(", ", mandatoryUpdateSet.Select(packageInfo => $"{{ HashCode: {packageInfo.GetHashCode():x8}, ReleaseId: {packageInfo.ReleaseId}, Name: \"{packageInfo.Name}\", VendorVersion: {packageInfo.VendorVersion} }}"));
            _Logger.Info($"Prescribed valid set <{mandatoryUpdateSet.Count}>: [{prescribedSetPrintable}]");

            string normalSetPrintable = string.Join(", ", prescribedCacheData.Select(packageInfo => $"{{ HashCode: {packageInfo.GetHashCode():x8}, ReleaseId: {packageInfo.ReleaseId}, Name: \"{packageInfo.Name}\", VendorVersion: {packageInfo.VendorVersion} }}"));
            _Logger.Info($"Regular valid set <{prescribedCacheData.Count}>: [{normalSetPrintable}]");

            // Intersect keeps the order of the applicable list and drops duplicates.
            var validPackages = prescribedCacheData.Intersect(packages).ToList();  // Check for Normal updates, intersection of data from catalog and the request data

            var remaining = packages.Except(validPackages).ToList();               // check for prescribed updates

            if (remaining.Count > 0)                                               // Process Prescribed Updates
            {
                if (Constants.Client.IsConsumerClient(ApplicationName))
                {
                    _Logger.Info($"Conditional check for [{ApplicationName}], checking if prescribed updates are part of Invalid updates.");
                    invalidPackages = new List<TorritixUpdatePackageInfo>();

                    foreach (var package in remaining)
                    {
                        if (mandatoryUpdateSet.Contains(package))
                        {
                            _Logger.Info($"Update {package.ReleaseId}, {package.Name}, {package.VendorVersion} is prescribed, adding it to Valid Updates");
                            validPackages.Add(package);
                        }
                        else
                        {
                            _Logger.Info($"Update {package.ReleaseId}, {package.Name}, {package.VendorVersion} is not prescribed, adding it to Invalid Updates");
                            invalidPackages.Add(package);
                        }
                    }
                }
                else
                {
                    invalidPackages = remaining;
                }
            }
            else
            {
                invalidPackages = new List<TorritixUpdatePackageInfo>();
            }

            return validPackages;
        }

        /// <summary>
        /// Valid devices are the requested ones also found in the current ISV list, by device
        /// equality. Every other requested device is returned as invalid; there is no
        /// mandatory-update exception here.
        /// </summary>
        protected List<IsvDevice> ValidateIsvUpdates(string applicationName, List<IsvDevice> devices, CancellationToken cancellationToken, out List<IsvDevice> invalidDevices)
        {
            var isvCacheData = GetIsvUpdatesWithCaching(applicationName, true, cancellationToken);

            var validDevices = devices.Intersect(isvCacheData).ToList();

            invalidDevices = devices.Except(validDevices).ToList();

            return validDevices;
        }

        /// <summary>
        /// The Pdk cache config carries the caching-related update config and the catalogs path;
        /// the ISV variant below leaves CatalogsPath null. Both callers in this class pass a null
        /// inventory file.
        /// </summary>
        protected ApplicabilityCacheConfig GetPdkApplicabilityCacheConfig(ProxyInfo proxy, string inventoryFile)
        {
            LegacyDcuConfigParameters parameters = new LegacyDcuConfigParameters(inventoryFile, null, "");

            var legacyDcuConfig = ApplicabilityConfig.GetCachingRelatedPdkUpdateConfig(ApplicationIdentifier, proxy, parameters);

            return new ApplicabilityCacheConfig
                   {
                       LegacyDcuConfig = legacyDcuConfig,
                       CatalogsPath = Settings.General.CatalogsPath
                   };
        }

        protected ApplicabilityCacheConfig GetIsvApplicabilityCacheConfig(ProxyInfo proxy, string inventoryFile)
        {
            LegacyDcuConfigParameters parameters = new LegacyDcuConfigParameters(inventoryFile, null, "");

            var legacyDcuConfig = ApplicabilityConfig.GetCachingRelatedIsvUpdateConfig(ApplicationIdentifier, proxy, parameters);

            return new ApplicabilityCacheConfig
                   {
                       LegacyDcuConfig = legacyDcuConfig,
                       CatalogsPath = null
                   };
        }

        /// <summary>
        /// Create System Restore
        /// </summary>
        /// <returns>True if the restore point creation succeeded</returns>
        protected static bool CreateSystemRestore()
        {
            // In demo mode no restore point is created and true is returned.
            return ServiceCfg.DemoMode.IsEnabled || LocalSystem.CreateSystemRestore("Torritix Client Management Service");
        }

        /// <summary>
        /// Status written to activity log properties, where Success is 0 and Failed is 1.
        /// </summary>
        private enum InstallStatusEnum
        {
            Success = 0,
            Failed = 1,
        }

        /// <summary>
        /// Yes is 0 and No is 1, so the numeric value reads opposite to a boolean flag.
        /// </summary>
        private enum RebootRequiredEnum
        {
            Yes = 0,
            No = 1,
        }
    }
}
