/*
 * Installs the drivers of a driver library package on this machine. Validate must run first: it
 * loads the package manifest and picks the driver releases for this system model, and InstallAll
 * uses those. Each release is installed by running an embedded, hash-checked DPInst repeatedly in
 * the driver folder, reading each run's packed exit code and log. On newer OS versions a pnputil
 * pass follows. The DPINST.LOG file in the Windows folder is shared state: it is moved aside
 * before a release, each run's log is appended to the backup copy, and the combined file is moved
 * back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.FrameworkCore.WMI;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.XmlModels;
using Torritix.Obviria.Update.XmlModels.ADR;
using Torritix.Obviria.Execution;
using Torritix.Obviria.Verification;


namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Holds the validated driver list and per-release results; instances keep state between
    /// Validate and InstallAll, so one instance should serve one package.
    /// </summary>
    internal sealed class DriverLibraryInstaller
    {
        /// <summary>
        /// Runs one DPInst pass and folds its packed exit code into the caller's running totals.
        /// The failed and copied counts and the failure flag reflect only this pass, because they
        /// are reset here. The installed count adds up over passes, and the reboot flag, once set,
        /// stays set. The iteration counter advances here, so the caller's loop bound depends on
        /// this method being called.
        /// </summary>
        private void RunDriverInstallIteration(ReleaseDriverInfo releaseDriverInfo, bool reInstallDrivers, out int failedDvrPkgs, out int copiedDrvrPkgs,
                            ref int installedDrvrPkgs, ref int iterativeDriverInstallFails, ref int previousExitCode, ref bool isDrvrRebootRequired,
                            ref StringBuilder previousLogInfo, ref int incrementedItrCount, ref bool isExitLoop, bool preInstallAllDrivers)
        {
            iterativeDriverInstallFails = 0;
            failedDvrPkgs = 0;
            copiedDrvrPkgs = 0;
            _Logger.Debug(string.Format("Installing driver {0} at {1}", releaseDriverInfo.DeviceDescription, releaseDriverInfo.DriverFilePath));
            int installExitCode;
            InstallSingleDriver(releaseDriverInfo, ref previousLogInfo, incrementedItrCount, out installExitCode, preInstallAllDrivers);
            _Logger.Debug(string.Format("Install complete for iteration {0} with exit code {1}", incrementedItrCount, installExitCode.ToString()));
            // The DPInst exit code is split into bytes, lowest first. For example, exit code
            // 0x40000102 gives byte 0 = 0x02, byte 1 = 0x01 and byte 3 = 0x40. If the install
            // never completes, the code stays -1; it is then decoded as 0 and the pass counts as failed.
            byte[] returnCodeBytes = IntToByteArray(installExitCode == -1 ? 0 : installExitCode);
            // One byte of the exit code holds the failure-or-restart state; the other bytes hold
            // package counts.
            FailedOrRestart failedOrRestart = (FailedOrRestart)returnCodeBytes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart];
            // A run that never completed counts as a failed pass even though its decoded state
            // byte is 0.
            if (failedOrRestart == FailedOrRestart.DriverPkgFailedToInstall || installExitCode == -1)
            {
                iterativeDriverInstallFails = 1;
            }
            // Either restart value sets the flag for the whole release, and no later pass clears
            // it.
            if (failedOrRestart == FailedOrRestart.SystemRestartRequired1 || failedOrRestart == FailedOrRestart.SystemRestartRequired2)
            {
                isDrvrRebootRequired = true;
            }

            if (returnCodeBytes[DPInstReturnCodes.DriverPkgFailed] > 0)
            {
                // Replaced, not added, so after the loop this holds the last pass's failed count.
                failedDvrPkgs = returnCodeBytes[DPInstReturnCodes.DriverPkgFailed];
            }
            if (returnCodeBytes[DPInstReturnCodes.DriverPkgsCopied] > 0)
            {
                copiedDrvrPkgs = returnCodeBytes[DPInstReturnCodes.DriverPkgsCopied];
            }
            if (returnCodeBytes[DPInstReturnCodes.DriverPkgInstalled] > 0)
            {
                // Accumulated: for example, 2 packages on the first pass and 1 on the second give
                // 3. A result above 0 later marks the release as installed.
                installedDrvrPkgs = installedDrvrPkgs + returnCodeBytes[DPInstReturnCodes.DriverPkgInstalled];
            }
            // The repeat guard runs only in normal mode; the reinstall path uses a fixed two-pass
            // loop instead.
            if (!reInstallDrivers)
            {
                // Code to handle any infinite loops that may crop up
                if (previousExitCode == installExitCode)
                {
                    // The loop stops when two passes in a row return the same code and nothing new
                    // was installed. Because previousExitCode starts at -1, a first run that never
                    // completes also stops the loop at once.
                    if (returnCodeBytes[DPInstReturnCodes.DriverPkgInstalled] == 0)
                    {
                        // exitCode is 0 and nothing was installed
                        isExitLoop = true;
                    }
                }
                previousExitCode = installExitCode;
            }

            // Incremented after the pass, so the caller's bound check sees the count of finished
            // passes plus one.
            incrementedItrCount = incrementedItrCount + 1;
            // extra sleep between installs
            System.Threading.Thread.Sleep(1000);
        }

        #region Properties

        /// <summary>
        /// Immutable snapshot handed to the progress callback after each release finishes, carrying
        /// its result and combined install log.
        /// </summary>
        public sealed class InstallProgress
        {
            /// <summary>
            /// Index is the release's position in the sorted Drivers list. For the reinstall pass
            /// it is Drivers.Count, one past the last index.
            /// </summary>
            public InstallProgress(ReleaseDriverInfo driver, int index, int total, DriverInstallResult installResult, string log)
            {
                Driver = driver;
                Index = index;
                Total = total;
                InstallResult = installResult;
                DPInstLog = log;
            }

            public ReleaseDriverInfo Driver { get; private set; }
            public int Index { get; private set; }
            public int Total { get; private set; }
            public DriverInstallResult InstallResult { get; private set; }
            public string DPInstLog { get; private set; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Shared logger for every instance and for the static helpers.
        /// </summary>
        private static readonly ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(DriverLibraryInstaller));

        /// <summary>
        /// Static, so once found, the pnputil location is reused by every instance in the process.
        /// </summary>
        private static string _pnpUtilPath = null;

        #endregion

        #region Constants

        private const string DRIVER_PACKAGE_MANIFEST_FILE_NAME = "Manifest.xml";
        private const string PNP_UTIL_EXE = "pnputil.exe";

        #endregion

        private readonly string _PackagePath;
        private readonly Inventory _Inventory;
        /// <summary>
        /// Null until Validate reads the manifest; TimeStamp dereferences it.
        /// </summary>
        private DriverLibraryManifest _DriverLibraryManifest;


        private string _winDir = string.Empty;
        /// <summary>
        /// DPInst writes its log to this file; each iteration reads it and then deletes it.
        /// </summary>
        private string _dpinstLogPath = string.Empty;
        /// <summary>
        /// Holds the log present before the install, plus every iteration's log appended to it; it
        /// is moved back to DPINST.LOG at the end of a release.
        /// </summary>
        private string _dpinstLogBackupPath = string.Empty;
        /// <summary>
        /// Filled by GetDriverReleases during Validate; the reinstall pass installs everything
        /// under this folder.
        /// </summary>
        private string _currentSysRootDriverPath = string.Empty;
        /// <summary>
        /// Stays 0 when the version is unknown, which disables the pnputil pass.
        /// </summary>
        private int _osMajorVersion;

        #region Properties

        private string PnpUtilPath
        {
            get
            {
                // The path is cached only when the file exists, so a missing pnputil is probed
                // again on every read and null is returned.
                if (string.IsNullOrEmpty(_pnpUtilPath))
                {
                    // Off Windows there is no system folder: pnputil's stand-in sits in the service's.
                    string tentativePath = Path.Combine(Environment.OSVersion.Platform == PlatformID.Win32NT ? Environment.SystemDirectory : (string)ServiceCfg.InstallPath, PNP_UTIL_EXE);
                    if (File.Exists(tentativePath))
                    {
                        _pnpUtilPath = tentativePath;
                    }
                }
                return _pnpUtilPath;
            }
        }

        public List<ReleaseDriverInfo> Drivers { get; private set; }

        public List<DriverInstallResult> InstallResults { get; }

        /// <summary>
        /// Throws if read before Validate has loaded the manifest.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return _DriverLibraryManifest.Timestamp;
            }
        }

        /// <summary>
        /// True if any recorded release asked for a reboot. The reinstall pass adds nothing to
        /// InstallResults, so it never affects this.
        /// </summary>
        public bool IsRebootRequired
        {
            get
            {
                if (InstallResults != null)
                {
                    foreach (var r in InstallResults)
                    {
                        if (r.IsRebootRequired)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Only paths are set here; the manifest and driver list come later from Validate.
        /// </summary>
        public DriverLibraryInstaller(string packagePath, Inventory inventory)
        {
            _PackagePath = packagePath;
            _Inventory = inventory;

            InstallResults = new List<DriverInstallResult>();
            // The DPInst log names are built from the Windows folder, because that is where the
            // DPInst log file is read from.
            _winDir = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            _dpinstLogPath = Path.Combine(_winDir, "DPINST.LOG");
            _dpinstLogBackupPath = Path.Combine(_winDir, "DPINST.Backup.LOG");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returns false with a message when the manifest cannot be read or no release matches this
        /// system. Returns false with an empty message when any exception is thrown.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            errorMessage = String.Empty;
            try
            {
                // open the driver library manifest xml
                if (!ReadDriverLibraryManifest(_PackagePath, out _DriverLibraryManifest))
                {
                    errorMessage = "Cannot read driver library manifest file.";
                    return false;
                }

                // system model
                var cs = ComputerSystem.GetInstances().Cast<ComputerSystem>().Single();
                // filter the driver releases to install
                Drivers = _DriverLibraryManifest.GetDriverReleases(_PackagePath, _Inventory, cs.Model, out _currentSysRootDriverPath);

                // An empty list means the package has no release for this model and inventory.
                if ((Drivers == null) || (Drivers.Count <= 0))
                {
                    errorMessage = "The driver package is not for this system.";
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                _Logger.Debug(e);
                return false;
            }
        }

        /// <summary>
        /// In normal mode each selected release is installed in SortOrder order and its result
        /// recorded. In reinstall mode a single synthetic release covers the whole system driver
        /// folder and nothing is recorded. Requires a successful Validate; otherwise Drivers is
        /// null and the sort throws.
        /// </summary>
        public void InstallAll(Action<InstallProgress> progress, bool reinstall = false)
        {

            // install all drivers in the list
            if (!reinstall)
            {
                // Only the normal path reads the OS version, so the pnputil pass never runs during
                // a reinstall.
                RetrieveOSMajorVersion();

                // OrderBy is stable, so releases with equal SortOrder keep their manifest order.
                Drivers = Drivers.OrderBy(p => p.SortOrder).ToList<ReleaseDriverInfo>();
                foreach (var d in Drivers)
                {
                    InstallDrivers(progress, d);
                }
            }
            else
            {
                // The synthetic release carries only a description and a folder. Its InstallAll
                // and ReleaseID are left at their defaults.
                ReleaseDriverInfo releaseDriverInfo = new ReleaseDriverInfo();
                releaseDriverInfo.DeviceDescription = "All Drivers for system";
                releaseDriverInfo.DriverFilePath = _currentSysRootDriverPath;

                // Install All drivers for the system with preInstallAllDrivers
                InstallDrivers(progress, releaseDriverInfo, reinstall);
            }


            _Logger.Debug("ADR Result:");
            _Logger.Debug(string.Format("library create date [{0}]", TimeStamp));
            foreach (DriverInstallResult r in InstallResults)
            {
                _Logger.Debug(string.Format(" IsCompleted [{0}] IsInstalled [{1}] IsRebootRequired [{2}] [{3}] ", r.IsCompleted, r.IsInstalled, r.IsRebootRequired, r.DeviceName));
            }

            _Logger.Debug("End of ADR Result.");
        }

        /// <summary>
        /// Parses the OS version string and keeps only its major part. Any failure in reading or
        /// parsing is logged and leaves 0, which turns pnputil off.
        /// </summary>
        private void RetrieveOSMajorVersion()
        {
            try
            {
                string osVersion = OperatingSystemInfo.GetOSVersion();
                _Logger.Info(string.Format("OS Version is: {0}", osVersion));
                Version v = VersionEx.Parse(osVersion);
                _osMajorVersion = v.Major;
                _Logger.Info(string.Format("OS Major Version is: {0}", _osMajorVersion));
            }
            catch (Exception e)
            {
                _Logger.Error(string.Format("Failed to retrieve operating system version. Reason: {0}", e.Message), e);
                _osMajorVersion = 0;
            }
        }

        /// <summary>
        /// Installs one release through repeated DPInst passes, an optional install-all pass and an
        /// optional pnputil pass. It then builds a result, reports progress and restores the DPInst
        /// log. Every exception is logged and swallowed. In that case no result is recorded and the
        /// backup log is not moved back.
        /// </summary>
        private void InstallDrivers(Action<InstallProgress> progress, ReleaseDriverInfo driverInfo, bool reInstall = false)
        {
            try
            {
                bool isRebootRequired = false;
                int iterationCount = 1;
                int unsuccessfulInstalls = 0;
                int driverFilesPkgFailed = 0;
                int driverFilesPkgCopied = 0;
                int driverPkgInstalled = 0;
                int iterativeDriverInstallFails = 0;

                DriverInstallResult result = new DriverInstallResult();
                StringBuilder accumulatedLogData = new StringBuilder();
                int previousExitCode = -1;
                bool exitLoop = false;

                // The pass limit grows with the number of INF files. For example, 3 INF files
                // allow at most 3 + 2 = 5 passes.
                int infsInPath = Directory.GetFiles(driverInfo.DriverFilePath, "*.inf", SearchOption.AllDirectories).Length;
                int minIterations = 2; // similar to using do-while loop

                string log = string.Empty;
                string pnpOutput = null;

                //log path
                if (File.Exists(_dpinstLogPath))
                {
                    // The old backup must go before the current log can be moved onto its name;
                    // the random pause gives the delete time to take effect.
                    if (File.Exists(_dpinstLogBackupPath))
                    {
                        File.Delete(_dpinstLogBackupPath);
                        Sleep(1024, 2048, "Delete old DPINST.Backup.LOG file");
                    }
                    // After the move, DPINST.LOG is absent, so the first pass starts a new log.
                    File.Move(_dpinstLogPath, _dpinstLogBackupPath);
                }

                if (!reInstall)
                {
                    // Stops at the pass limit or when the repeat guard sets exitLoop. The counter
                    // starts at 1, so the limit allows exactly INF count plus two passes.
                    while ((exitLoop == false) && (iterationCount <= (infsInPath + minIterations)))
                    {
                        RunDriverInstallIteration(driverInfo, reInstall, out driverFilesPkgFailed, out driverFilesPkgCopied,
                            ref driverPkgInstalled, ref iterativeDriverInstallFails, ref previousExitCode,
                            ref isRebootRequired, ref accumulatedLogData, ref iterationCount, ref exitLoop, false);
                    }

                    if (driverInfo.InstallAll)
                    {
                        //Install all drivers for the unknown devices
                        _Logger.Debug(string.Format("Pre-installing drivers for {0}", driverInfo.ReleaseID));
                        // An extra pass with the install-all configuration. It runs even if the
                        // loop stopped early, and its failed, copied and failure values replace
                        // the loop's.
                        RunDriverInstallIteration(driverInfo, reInstall, out driverFilesPkgFailed, out driverFilesPkgCopied,
                            ref driverPkgInstalled, ref iterativeDriverInstallFails, ref previousExitCode,
                            ref isRebootRequired, ref accumulatedLogData, ref iterationCount, ref exitLoop, true);
                    }

                    // Needs RetrieveOSMajorVersion to have run; pnputil output is added to the log
                    // but does not change the result.
                    if (_osMajorVersion >= 10)
                    {
                        _Logger.Info(string.Format("Installing drivers for {0} using {1}", driverInfo.ReleaseID, PNP_UTIL_EXE));
                        InstallDriverWithPnputil(driverInfo, out pnpOutput);
                    }
                }
                else
                {
                    // Starting from 1, the counter reaches 2 after the first pass and 3 after the
                    // second, so the reinstall always makes exactly two passes.
                    do
                    {
                        RunDriverInstallIteration(driverInfo, reInstall, out driverFilesPkgFailed, out driverFilesPkgCopied,
                            ref driverPkgInstalled, ref iterativeDriverInstallFails, ref previousExitCode,
                            ref isRebootRequired, ref accumulatedLogData, ref iterationCount, ref exitLoop, false);
                    }
                    while (iterationCount <= minIterations);
                }

                // Create results
                bool isInstalled = driverPkgInstalled > 0;
                // A reboot request takes priority over a failure of the last pass when the result
                // is chosen.
                if (isRebootRequired)
                {
                    GenerateExitCodeAsInt(FailedOrRestart.SystemRestartRequired1, driverFilesPkgFailed, driverFilesPkgCopied, driverPkgInstalled);
                    result = new DriverInstallResult(driverInfo.DeviceDescription, isCompleted: true, isInstalled: isInstalled, isRebootRequired: true);
                }
                else if (iterativeDriverInstallFails > 0)
                {
                    // Reached only when the last pass failed and no pass asked for a reboot.
                    GenerateExitCodeAsInt(FailedOrRestart.DriverPkgFailedToInstall, driverFilesPkgFailed, driverFilesPkgCopied, driverPkgInstalled);
                    result = new DriverInstallResult(driverInfo.DeviceDescription, isCompleted: true, isInstalled: isInstalled, isRebootRequired: false);
                }
                else
                {
                    // Now check the install all flag and create a 'fake' result
                    if (driverInfo.InstallAll)
                    {
                        // Install-all releases are always reported as needing a reboot, even when
                        // no pass asked for one.
                        GenerateExitCodeAsInt(FailedOrRestart.DriverPkgSucceeded, driverFilesPkgFailed, driverFilesPkgCopied, driverPkgInstalled);
                        result = new DriverInstallResult(driverInfo.DeviceDescription, isCompleted: true, isInstalled: isInstalled, isRebootRequired: true);
                    }
                    else
                    {
                        GenerateExitCodeAsInt(FailedOrRestart.DriverPkgSucceeded, driverFilesPkgFailed, driverFilesPkgCopied, driverPkgInstalled);
                        result = new DriverInstallResult(driverInfo.DeviceDescription, isCompleted: true, isInstalled: isInstalled, isRebootRequired: false);
                    }
                }

                _Logger.Debug("Driver Installation Result...");
                _Logger.Debug(string.Format("Failed packages {0}", driverFilesPkgFailed));
                _Logger.Debug(string.Format("Copied packages {0}", driverFilesPkgCopied));
                _Logger.Debug(string.Format("Installed packages {0}", driverPkgInstalled));

                _Logger.Debug("Driver Installation Log:");
                _Logger.Debug(string.Format("{0}", accumulatedLogData.ToString()));

                if (!string.IsNullOrEmpty(pnpOutput))
                {
                    // The pnputil output is appended after all the DPInst logs.
                    log = accumulatedLogData.Append(pnpOutput).ToString();
                }
                else
                {
                    log = accumulatedLogData.ToString();
                }

                // Still needed while showing progress
                if (!reInstall)
                {
                    if (progress != null)
                    {
                        // IndexOf relies on driverInfo being the same object held in Drivers,
                        // which holds for the normal path.
                        progress(new InstallProgress(driverInfo, index: Drivers.IndexOf(driverInfo), total: Drivers.Count, installResult: result, log: log));
                    }
                }
                else
                {
                    if (progress != null)
                    {
                        progress(new InstallProgress(driverInfo, index: Drivers.Count, total: Drivers.Count, installResult: result, log: log));
                    }
                }


                if (!reInstall)
                {
                    // Only real releases are recorded, so IsRebootRequired and the summary log
                    // ignore the reinstall pass.
                    InstallResults.Add(result);
                }

                if (File.Exists(_dpinstLogBackupPath))
                {
                    // The backup now holds the earlier log plus every iteration's log. Moving it
                    // back leaves one combined DPINST.LOG.
                    File.Move(_dpinstLogBackupPath, _dpinstLogPath);
                }
            }
            catch (Exception e)
            {
                _Logger.Info(String.Format("### Exception of type {0} was thrown ###\r\n{1}", e.GetType().FullName, e));
            }
        }

        /// <summary>
        /// Runs pnputil over every INF under the release folder and returns its standard output.
        /// The output stays null if pnputil is missing, does not complete, or throws. The exit code
        /// is only logged.
        /// </summary>
        private void InstallDriverWithPnputil(ReleaseDriverInfo driverInfo, out string pnpUtilLog)
        {
            pnpUtilLog = null;
            try
            {
                _Logger.Info(string.Format("PnP : Installing driver {0} at {1}", driverInfo.DeviceDescription, driverInfo.DriverFilePath));

                string pnpExePath = string.Empty;

                try
                {
                    pnpExePath = PnpUtilPath;
                }
                catch (Exception)
                {
                    _Logger.Error(string.Format("Unable to find {0}.", PNP_UTIL_EXE));
                }

                // Check if PnpUtil.exe is found
                if (string.IsNullOrEmpty(pnpExePath))
                {
                    _Logger.Info(string.Format("Failed to retrieve {0} for install, skipping driver install for {1}...", PNP_UTIL_EXE, driverInfo.DeviceDescription));

                    return;
                }

                // The *.inf pattern is resolved from the working directory set below, which is the
                // release folder, and /subdirs extends it to subfolders.
                string pnpIniArguments = "/add-driver *.inf /subdirs /install";
                _Logger.Info(string.Format("Running pnputil at [{0}], with arguments [{1}] and working directory as [{2}]", pnpExePath, pnpIniArguments, driverInfo.DriverFilePath));

                IExecutionOperation pnpExecution =
                    ExecutionFactory.CreateExecution(pnpExePath,
                                                    pnpIniArguments,
                                                    redirectStandardOutput: true,
                                                    redirectStandardError: true,
                                                    workingDirectory: driverInfo.DriverFilePath,
                                                    runAsInteractive: false);

                // Blocks until the process ends, so the install stays sequential.
                ExecutionStatus pnpStatus = pnpExecution.StartAsync().Result;
                if (pnpStatus == ExecutionStatus.Completed)
                {
                    _Logger.Info(string.Format("{0} execution exit code: {1}", PNP_UTIL_EXE, pnpExecution.ExitCode));
                    _Logger.Info(string.Format("{0} execution output: ", PNP_UTIL_EXE));

                    pnpUtilLog = pnpExecution.StandardExecutionOutput;
                    _Logger.Info(pnpUtilLog);
                    _Logger.Info(string.Format("{0} execution error output: ", PNP_UTIL_EXE));
                    _Logger.Info(pnpExecution.ErrorExecutionOutput);
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Prepares and runs DPInst quietly for one pass. The exit code is -1 unless the run
        /// completes. Any exception, including a failed preparation, is logged and leaves -1. The
        /// pass's log is framed with iteration and exit-code markers into logData.
        /// </summary>
        private void InstallSingleDriver(ReleaseDriverInfo driverInfo, ref StringBuilder logData, int attempt, out int installExitCode, bool preInstallAllDrvrs = false)
        {
            string log = string.Empty;
            string installLogFileContent = string.Empty;

            installExitCode = -1;

            try
            {
                string dpinstPath = PrepareDpInst(driverInfo.DriverFilePath, preInstallAllDrvrs);
                _Logger.Debug(string.Format("Running Dpinst [{0}]...", dpinstPath));

                // No working directory is passed; DPInst is run by the full path to the copy in
                // the driver folder.
                IExecutionOperation dpinstExecution =
                    ExecutionFactory.CreateExecution(dpinstPath,
                                                    "/q",
                                                    redirectStandardOutput: false,
                                                    redirectStandardError: true,
                                                    workingDirectory: null,
                                                    runAsInteractive: false);

                ExecutionStatus dpinstStatus = dpinstExecution.StartAsync().Result;
                if (dpinstStatus == ExecutionStatus.Completed)
                {
                    installExitCode = dpinstExecution.ExitCode;

                    try
                    {
                        //log
                        if (File.Exists(_dpinstLogPath))
                        {
                            // Read the log fully before copying and deleting it, so the text is
                            // captured for the result log.
                            using (StreamReader logReader = new StreamReader(_dpinstLogPath))
                            {
                                installLogFileContent = logReader.ReadToEnd();
                                log = installLogFileContent;
                                logData.AppendLine(string.Format("############### Iteration: {0} ###############", attempt.ToString()));
                                logData.AppendLine();
                                logData.AppendLine(installLogFileContent);
                                logData.AppendLine();
                                logData.AppendLine(string.Format("############### ExitCode: {0} ###############", dpinstExecution.ExitCode.ToString()));
                                logData.ToString();
                            }

                            //Append log file contents to the backup log for each iteration
                            using (Stream input = File.OpenRead(_dpinstLogPath))
                            using (Stream output = new FileStream(_dpinstLogBackupPath, FileMode.Append, FileAccess.Write, FileShare.None))
                            {
                                input.CopyTo(output);
                            }

                            File.Delete(_dpinstLogPath);

                            // The loop polls until the log is gone so that the next pass's DPInst
                            // writes a new file, and that pass reads only its own output.
                            while (File.Exists(_dpinstLogPath))
                            {
                                // ensure the file DPINST.LOG is deleted
                                Sleep(1024, 2048, "Purge DPINST.LOG file");
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        _Logger.Error(e.ToString(), e);
                    }

                    _Logger.Debug(string.Format(" Driver Install Results for iteration {0}: Exit Code: {1}", attempt.ToString(), dpinstExecution.ExitCode));
                }
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Copies the DPInst variant for this machine and its configuration file into the given
        /// folder, checking the executable's hash first. Returns the executable path, or null on
        /// any failure.
        /// </summary>
        private string PrepareDpInst(string dst, bool preInstallDrivers)
        {
            try
            {
                string resourcePath = string.Empty;
                string sha2Value = string.Empty;

                // Demo mode is tested first, so it overrides the 32-bit or 64-bit choice.
                if (ServiceCfg.DemoMode.IsEnabled)
                {
                    resourcePath = string.Format("{0}.DPInst.Demo.dpinst.exe", GetType().Namespace);
                    sha2Value = "9CD6E1C760492036B2D0EC9B57D3CCF5";
                }
                else if (Environment.Is64BitOperatingSystem)
                {
                    resourcePath = string.Format("{0}.DPInst.x64.dpinst.exe", GetType().Namespace);
                    sha2Value = "874A65F615F61CE9E779DE6C943B0935";
                }
                else
                {
                    resourcePath = string.Format("{0}.DPInst.x86.dpinst.exe", GetType().Namespace);
                    sha2Value = "93141212C4BCBAB31C4AC20488F29C78";
                }

                string installerDstPath = Path.Combine(dst, "dpinst.exe");
                if (!WriteEmbeddedResourceToFileSystem(resourcePath, installerDstPath))
                {
                    _Logger.Error("Unable to copy DPInst.exe into working directory");
                    return null;
                }

                // The copy is checked against its expected hash before it is ever run; a mismatch
                // stops preparation.
                if (!VerificationProvider.VerifyHash(installerDstPath, sha2Value, HashType.SHA))
                {
                    _Logger.Error("Unable to verify the DPinst.exe.");
                    return null;
                }
                string xmlFileName = "DPInst.xml";
                //on pre-install of unknown drivers, we shouldn't copy reinstall XML as it have options to overwrite
                string resourceXmlPath = string.Empty;
                // The install-all configuration is chosen only for the pre-install pass. Both
                // variants are written under the same file name, so the last pass decides which
                // one sits in the folder.
                if (preInstallDrivers)
                {
                    resourceXmlPath = string.Format("{0}.DPInst.InstallAllConfig.DPInst.xml", GetType().Namespace);
                }
                else
                {
                    resourceXmlPath = string.Format("{0}.DPInst.DPInst.xml", GetType().Namespace);
                }
                
                string configurationXmlDstPath = Path.Combine(dst, xmlFileName);
                if (!WriteEmbeddedResourceToFileSystem(resourceXmlPath, configurationXmlDstPath))
                {
                    _Logger.Error("Unable to copy the DPinst.xml into working directory");
                    return null;
                }

                return installerDstPath;
            }
            catch (Exception e)
            {
                _Logger.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Searches the package tree for the manifest file. It succeeds only when exactly one is
        /// found: none or several return false.
        /// </summary>
        private static bool ReadDriverLibraryManifest(string packagePath, out DriverLibraryManifest driverLibraryManifest)
        {
            driverLibraryManifest = null;
            try
            {
                string[] s = Directory.GetFiles(packagePath, DRIVER_PACKAGE_MANIFEST_FILE_NAME, SearchOption.AllDirectories);
                if (s.Length == 1)
                {
                    driverLibraryManifest = XmlSerialized.LoadFromFile<DriverLibraryManifest>(s[0]);
                    return true;
                }
                return false;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        /// Copies an embedded resource to a file in 10 KB chunks through memory, overwriting any
        /// existing file. An unknown resource name gives a null stream, which the reader's
        /// constructor rejects; the exception is caught and false is returned.
        /// </summary>
        private static bool WriteEmbeddedResourceToFileSystem(string resourceName, string destPath)
        {
            try
            {
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();

                const int BUFFER_SZ = 10 * 1024;
                byte[] buffer = new byte[BUFFER_SZ];

                using (BinaryReader reader = new BinaryReader(thisExe.GetManifestResourceStream(resourceName)))
                {
                    using (MemoryStream sink = new MemoryStream())
                    {
                        int read = 0;
                        while ((read = reader.Read(buffer, 0, BUFFER_SZ)) > 0)
                        {
                            sink.Write(buffer, 0, read);
                        }
                        File.WriteAllBytes(destPath, sink.ToArray());
                    }
                }
                return true;
            }
            catch (Exception exception)
            {
                _Logger.Error(exception.Message, exception);
                return false;
            }
        }

        /// <summary>
        /// Splits the exit code into bytes, lowest first. For example, 0x00000305 gives byte 0 = 5
        /// and byte 1 = 3. The mask keeps each value between 0 and 255, so negative codes convert
        /// without overflow.
        /// </summary>
        private byte[] IntToByteArray(int exitCode)
        {
            byte[] returnCodes = new byte[DPInstReturnCodes.DataSize];

            for (int j = 0; j < DPInstReturnCodes.DataSize; j++)
            {
                returnCodes[j] = Convert.ToByte((exitCode >> (8 * j)) & 0xff);
            }
            return returnCodes;
        }

        /// <summary>
        /// Packs the counts and a state into the same byte layout that IntToByteArray decodes. The
        /// casts keep only the low byte, so 300 packages would be stored as 44.
        /// </summary>
        private int GenerateExitCodeAsInt(FailedOrRestart state, int failedPkgs, int copiedPkgs, int installedPkgs)
        {
            byte[] returnCodes = new byte[DPInstReturnCodes.DataSize];
            //DriverPkgs installed
            returnCodes[DPInstReturnCodes.DriverPkgInstalled] = (byte)installedPkgs;
            //DriverPkgs copied
            returnCodes[DPInstReturnCodes.DriverPkgsCopied] = (byte)copiedPkgs;
            //DriverPkgs failed
            returnCodes[DPInstReturnCodes.DriverPkgFailed] = (byte)failedPkgs;

            // Only three states are handled; any other leaves the state byte at 0.
            switch (state)
            {
                case FailedOrRestart.SystemRestartRequired1:
                    returnCodes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.SystemRestartRequired1;
                    break;
                case FailedOrRestart.DriverPkgSucceeded:
                    returnCodes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.DriverPkgSucceeded;
                    break;
                case FailedOrRestart.DriverPkgFailedToInstall:
                    returnCodes[DPInstReturnCodes.DriverPkgFailedInstallOrRestart] = (byte)FailedOrRestart.DriverPkgFailedToInstall;
                    break;
            }
            // Reads the first four bytes using the machine's byte order. On little-endian machines
            // this inverts IntToByteArray.
            return BitConverter.ToInt32(returnCodes, 0);
        }

        /// <summary>
        /// Pauses for a random time from min up to max, not including max, to space out file
        /// operations.
        /// </summary>
        private void Sleep(int min, int max, string msgDebug)
        {
            Random r = new Random();
            //add random sleep                
            System.Threading.Thread.Sleep(r.Next(min, max));
        }

        #endregion
    }
}
