using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.RALTARIO.CLI.Log;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.RALTARIO.CLI.Operations
{
    public class UpdateCliModel
    {
        /// <summary>
        /// This marks that no byte count has been logged yet for the current download. Because it
        /// is negative, it can never match a real byte count.
        /// </summary>
        private const Int64 DOWNLOAD_NOT_STARTED = -1;

        public List<TorritixUpdatePackageInfo> UpdatesToInstall { get; set; } = null;
        public Expression<Predicate<SoftwareComponentFilter>> Filter { get; set; } = null;
        public bool RebootConsent { get; set; } = false;
        public Uri CatalogPath { get; set; } = null;
        public Uri SystemDriverCabPath { get; set; } = null;
        public List<TorritixUpdatePackageInfo> ApplicableUpdates { get; set; } = null;
        private List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; } = null;
        public bool AutoSuspendBitLocker { get; set; } = false;
        public string BiosPasswordBlob { get; set; }
        public string EncryptionKey { get; set; }

        internal static bool CancelWaitsForService { get; set; } = false;

        // Queue up messages so multiple threads in the application do not have drastically different ideas on what different instance variables are.
        // Happens with ADR if the driver cabinet installation takes a while and installation run subsequently after.
        private static readonly object progressLock = new object();

        private bool _isGetUpdatesInProgress = false;
        private bool _isApplyUpdatesInProgress = false;
        private bool _isADRInProgress = false;

        private GetUpdatesComplete _getUpdatesCompleteCallback = null;
        private ApplyUpdatesComplete _applyUpdatesCompleteCallback = null;
        private ADRComplete _adrCompleteCallback = null;
        private FatalError _getUpdatesErrorCallback = null;
        private FatalError _applyUpdatesErrorCallback = null;
        private FatalError _adrErrorCallback = null;

        private ADRCancellation _adrCancellation;
        private GetUpdatesCancellation _getUpdatesCancellation;
        private ApplyUpdatesCancellation _applyUpdatesCancellation;

        DateTime _logDelayTime = DateTime.Now;
        Int64 _previousDownloadedBytes = DOWNLOAD_NOT_STARTED;

        const string YES = "yes";
        const string NO = "no";

        private ApplicationInfo ApplicationInfo
        {
            get
            {
                return ClientApplicationInfo.GetRALTARIOAppInfo();
            }
        }
        public UpdateCliModel()
        {
            Init();
        }

        /// <summary>
        /// Initialize all fields of UpdateCliModel.
        /// </summary>
        /// <param name="initSetttings">Flag indicating whether or not to initialize App settings.</param>
        public void Init(bool initSetttings = true)
        {
            _isGetUpdatesInProgress = false;
            _isApplyUpdatesInProgress = false;
            _isADRInProgress = false;

            _getUpdatesCompleteCallback = null;
            _applyUpdatesCompleteCallback = null;
            _adrCompleteCallback = null;
            _getUpdatesErrorCallback = null;
            _applyUpdatesErrorCallback = null;
            _adrErrorCallback = null;
        }

        /// <summary>
        /// Asynchronous method that gets the applicable updates for this system.
        /// </summary>
        /// <param name="getUpdatesCompleteCallback">Callback function to handle the result of Updates</param>
        public void GetApplicableUpdates(GetUpdatesComplete getUpdatesCompleteCallback, FatalError errorCallback = null, GetUpdatesCancellation cancellation = null)
        {
            if (_isGetUpdatesInProgress)
            {
                CliLog.LogDebug("Scan Updates operation already started.");
                return;
            }

            _getUpdatesCompleteCallback = getUpdatesCompleteCallback;
            _getUpdatesErrorCallback = errorCallback;
            _getUpdatesCancellation = cancellation;

            // The in-progress flag is set inside the task, not here. Two quick calls can therefore
            // both pass the check above before the first task starts.
            Task.Factory.StartNew(() => GetApplicableUpdatesTask());
        }

        private async Task GetApplicableUpdatesTask()
        {
            _isGetUpdatesInProgress = true;

            /*
             * Use the local CancellationTokenSource since it is not clear at this
             * time whether sharing the instance variable can and should be shared.
             */
            using (var tokenSource = new CancellationTokenSource())
            {
                ApplicableUpdatesData applicableUpdates = null;
                var determineUpdateProgress = new Progress<OperationProgress>();

                try
                {
                    /*
                     * Use local variables to store the current stage and progress
                     * since multiple threads can't really be using instance variables
                     * for this; have to implement changes per-stage.
                     */
                    var previousStage = default(ProgressStage);
                    var previousProgress = string.Empty;

                    determineUpdateProgress.ProgressChanged +=
                        (sender, status) =>
                        {
                            // A single static lock serialises progress output across every
                            // instance and every operation. This stops two running operations from
                            // interleaving console lines or fighting over
                            // _previousDownloadedBytes.
                            lock (progressLock)
                            {
                                ChangeGetUpdatesConsoleProgress(status, ref previousStage, ref previousProgress);
                            }
                        };

                    var client = new InstanceHandler(ApplicationInfo);

                    // The Result of the service call blocks inside the client delegate.
                    // Cancellation therefore shows up either as
                    // UpdateOperationCancellationException or wrapped in an AggregateException,
                    // and both forms are handled below. The 3 is passed as the last argument to
                    // ExecuteClientTask.
                    await client.ExecuteClientTask(
                    T => applicableUpdates = T.GetApplicableUpdatesDataAsync(
                        tokenSource.Token,
                        determineUpdateProgress,
                        Filter,
                        null,
                        CatalogPath).Result, 3).ConfigureAwait(true);

                    // A null scan result invokes no callback at all. Compare apply and restore,
                    // which throw so that the error callback runs.
                    if (applicableUpdates != null)
                    {
                        UpdatesFromService = applicableUpdates.PdkUpdates;
                        _getUpdatesCompleteCallback?.Invoke(UpdatesFromService);
                    }

                }
                catch (UpdateOperationCancellationException opCancelEx)
                {
                    // Callers are told about a cancel through the cancellation callback and not
                    // the error callback.
                    _getUpdatesCancellation?.Invoke(opCancelEx);
                }
                catch (AggregateException e)
                {
                    // Only the first inner exception is checked for cancellation.
                    if (e.InnerException is UpdateOperationCancellationException)
                    {
                        _getUpdatesCancellation?.Invoke(e);
                    }
                    else
                    {
                        CliLog.LogDebug("An error has occurred during the scan operation.", e);
                        _getUpdatesErrorCallback?.Invoke(e);
                    }
                }
                catch (Exception ex)
                {
                    CliLog.LogDebug("An error has occurred during the scan operation.");
                    _getUpdatesErrorCallback?.Invoke(ex);
                }
                finally
                {
                    // Callbacks are cleared after every outcome, so each start call supplies its
                    // own set. Init clears the same state.
                    _isGetUpdatesInProgress = false;
                    _getUpdatesCompleteCallback = null;
                    _getUpdatesErrorCallback = null;
                    _getUpdatesCancellation = null;
                }
            }
        }

        /// <summary>
        /// This method updates the command line progress on a get updates operation.
        /// </summary>
        /// <param name="status">Get updates operation status.</param>
        /// <param name="previousStage">Store progress stage.</param>
        /// <param name="previousProgress">Store cancellation messages</param>
        private static void ChangeGetUpdatesConsoleProgress(OperationProgress status, ref ProgressStage previousStage, ref string previousProgress)
        {
            var message = string.Empty;

            // Cancel and fault states take priority over stage output. A status that is both
            // faulted and cancel-requested is reported as a cancellation.
            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                switch (status.Stage)
                {
                    case ProgressStage.NotInitialized:
                        // Each stage message is printed once for each change of stage. It is
                        // suppressed after the user has confirmed a Ctrl+C.
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Initializing...");
                        }
                        break;
                    case ProgressStage.CheckingForApplicationUpdates:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Checking for application component updates...");
                        }
                        break;
                    case ProgressStage.ScanningSystem:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Scanning system devices...");
                        }
                        break;
                    case ProgressStage.ScanningForApplicableUpdates:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Determining available updates...");
                        }
                        break;
                }
            }
            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                message = "Canceling scan for updates...";
                // Cancellation messages are deduplicated on their text, because the service can
                // repeat the same status many times.
                if (previousProgress != message)
                {
                    previousProgress = message;
                    CliLog.LogInfo(message);
                }
            }
            else if (status.IsCanceled)
            {
                message = "Finishing up scan for updates cancellation...";
                if (previousProgress != message)
                {
                    previousProgress = message;
                    CliLog.LogInfo(message);
                }
            }
            else if (status.IsFaulted)
            {
                CliLog.LogInfo("An unrecoverable error occurred while checking for updates. The operation was aborted.");
            }
        }

        /// <summary>
        /// Asynchronous method that gets the applicable updates for this system and calls a 
        /// function that downloads and installs any applicable updates.
        /// </summary>
        /// <param name="applyUpdatesCompleteCallback">Callback function to handle the result of 
        /// an applied updated</param>
        public void ApplyUpdates(ApplyUpdatesComplete applyUpdatesCompleteCallback, FatalError errorCallback = null, ApplyUpdatesCancellation cancellation = null)
        {
            if (_isApplyUpdatesInProgress)
            {
                CliLog.LogDebug("Apply updates operation started.");
                return;
            }

            _applyUpdatesCompleteCallback = applyUpdatesCompleteCallback;
            _applyUpdatesErrorCallback = errorCallback;
            _applyUpdatesCancellation = cancellation;

            // The flag is set after the task is queued. A quick second call made before this line
            // can still start another run.
            Task.Factory.StartNew(() => DownloadAndInstallUpdatesTask());
            _isApplyUpdatesInProgress = true;
        }

        private async Task DownloadAndInstallUpdatesTask()
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                UpdatesApplyResult applyUpdatesResult = null;
                var progress = new Progress<OperationProgress>();

                try
                {
                    int previousUpdateItem = 0;
                    Int64 totalFileSize = 0;
                    var previousProgress = string.Empty;
                    var previousStage = default(ProgressStage);
                    var applyParameters = new Dictionary<String, Object>();

                    //Get all the updates needed to install
                    UpdatesToInstall = GetUpdatesToInstall(out totalFileSize);

                    applyParameters.Add("SUSPEND_BITLOCKER", AutoSuspendBitLocker);
                    applyParameters.Add("SUPPRESS_NOTIFICATION", true);
                    // The BIOS password values are sent only in pairs. If either value is blank,
                    // neither is added.
                    if (!String.IsNullOrWhiteSpace(BiosPasswordBlob) && !String.IsNullOrWhiteSpace(EncryptionKey))
                    {
                        applyParameters.Add("BIOS_PASSWORD_BLOB", BiosPasswordBlob);
                        applyParameters.Add("BIOS_PASSWORD_ENCRYPTION_KEY", EncryptionKey);
                    }

                    // This is reset on every run, because the field is shared by instance and a
                    // prior download run could have left it at a byte count.
                    _previousDownloadedBytes = DOWNLOAD_NOT_STARTED;

                    progress.ProgressChanged +=
                        (sender, status) =>
                        {
                            lock (progressLock)
                            {
                                ChangeApplyConsoleProgress(status, totalFileSize, ref previousStage, ref previousUpdateItem, ref previousProgress);
                            }
                        };

                    var client = new InstanceHandler(ApplicationInfo);

                    await client.ExecuteClientTask(
                        T => applyUpdatesResult = T.ApplyUpdatesAsync(
                            UpdatesToInstall,
                            tokenSource.Token,
                            RebootConsent,
                            progress,
                            null,
                            null,
                            applyParameters).Result, 3).ConfigureAwait(true);
                    
                    if (applyUpdatesResult != null)
                    {
                        _applyUpdatesCompleteCallback?.Invoke(applyUpdatesResult);
                    }
                    else
                    {
                        // A null result is turned into an exception, so that the generic catch
                        // below sends it to the error callback.
                        throw new Exception("Updates Apply result is returning null from service");
                    }
                }
                catch (UpdateOperationCancellationException opCancelEx)
                {
                    _applyUpdatesCancellation?.Invoke(opCancelEx);
                }
                catch (AggregateException e)
                {
                    if (e.InnerException is UpdateOperationCancellationException)
                    {
                        _applyUpdatesCancellation?.Invoke(e);
                    }
                    else
                    {
                        CliLog.LogDebug("An error has occurred during apply updates operation.", e);
                        _applyUpdatesErrorCallback?.Invoke(e);
                    }
                }
                catch (Exception e)
                {
                    CliLog.LogDebug("An error has occurred during apply updates operation.");
                    _applyUpdatesErrorCallback?.Invoke(e);
                }
                finally
                {
                    _isApplyUpdatesInProgress = false;
                    _applyUpdatesCompleteCallback = null;
                    _applyUpdatesErrorCallback = null;
                    _applyUpdatesCancellation = null;
                }
            }
        }

        private void ChangeApplyConsoleProgress(OperationProgress status, long totalFileSize, ref ProgressStage previousStage, ref int previousUpdateItem, ref string previousProgress)
        {
            float stageProgress; //stage progress 

            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                int currentItem = 0;
                stageProgress = status.StageCompletion;
                switch (status.Stage)//Display stage
                {
                    case ProgressStage.NotInitialized:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Preparing for installation");
                        }
                        break;
                    case ProgressStage.ScanningSystem:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Scanning system devices...");
                        }
                        break;
                    case ProgressStage.DownloadingPackage:
                        if (!Program.IsCancellationRequested)
                        {
                            // The service reports only a 0..1 stage fraction here, so the byte
                            // count comes from the summed package sizes. For example, with
                            // totalFileSize 200 MB and StageCompletion 0.25, this reports 50 MB of
                            // 200 MB. Returning skips the unexpected-stage debug log below.
                            MainDownloadUpdates_Progress(new GUI.Core.Extensions.DownloadProgress(status.CurrentItem, status.TotalItem, (Int64)(totalFileSize * stageProgress), totalFileSize));
                            return;
                        }
                        break;
                    case ProgressStage.CreatingRestorePoint:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Creating system restore point...");
                        }
                        break;
                    // Driver installation is the first stage after downloading, so the first
                    // status in it resets the download tracker and prints one final 100% download
                    // line (all items, all bytes) before the per-item install messages start.
                    case ProgressStage.InstallingDrivers:
                        if (!Program.IsCancellationRequested)
                        {
                            if (status.Stage != previousStage)
                            {
                                // Setting the tracker back to DOWNLOAD_NOT_STARTED makes the
                                // following progress call write a fresh line instead of continuing
                                // the in-place download line.
                                _previousDownloadedBytes = DOWNLOAD_NOT_STARTED;
                                MainDownloadUpdates_Progress(new GUI.Core.Extensions.DownloadProgress(status.TotalItem, status.TotalItem, totalFileSize, totalFileSize));
                                previousStage = status.Stage;
                            }

                            currentItem = status.CurrentItem;

                            if (currentItem != previousUpdateItem)
                            {
                                CliLog.LogInfo($"Installing updates ({ status.CurrentItem } of { status.TotalItem }). Update Name: { status.ItemName } " );
                            }
                            previousUpdateItem = currentItem;
                            return;
                        }
                        break;
                }

                // This second switch only writes a debug line for stages the first switch does not
                // handle. Stages that already returned early, which are the download stage and the
                // install stage, never get here.
                switch (status.Stage)
                {
                    case ProgressStage.NotInitialized:
                        break;
                    case ProgressStage.ScanningSystem:
                        break;
                    case ProgressStage.CreatingRestorePoint:
                        break;
                    default:
                        CliLog.LogDebug($"This stage: '{status.Stage}' returning from service is does not apply for download and install updates");
                        break;
                }
            }
            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                var progress = "Canceling apply driver updates...";
                if (previousProgress != progress)
                {
                    previousProgress = progress;
                    CliLog.LogInfo(progress);
                }
            }
            else if (status.IsCanceled)
            {
                var progress = "Finishing up apply driver updates cancellation...";
                if (previousProgress != progress)
                {
                    previousProgress = progress;
                    CliLog.LogInfo(progress);
                }
            }
            else if (status.IsFaulted)
            {
                CliLog.LogInfo("An unrecoverable error occurred while installing updates. The operation was aborted.");
            }
        }

        private List<TorritixUpdatePackageInfo> GetUpdatesToInstall(out Int64 totalFileSize)
        {
            var updatesToInstall = new List<TorritixUpdatePackageInfo>();
            var updatesFileSize = 0L;

            // Each selected update is replaced by the service's own instance with the same
            // Identifier. If the service list has no such Identifier, Find adds null, and the size
            // sum then throws. This needs both ApplicableUpdates and UpdatesFromService to be set,
            // which means a scan must have completed first.
            ApplicableUpdates.ForEach(
                (update) =>
                {
                    // When Identifiers repeat, the first matching service entry is used.
                    updatesToInstall.Add(UpdatesFromService.Find(
                        (serviceUpdate) => update.Identifier == serviceUpdate.Identifier));
                });

            updatesToInstall.ForEach(
                (update) =>
                {
                    updatesFileSize += update.FileSize;
                });

            // This is the total in bytes of every package to install. The console progress uses it
            // to turn a stage fraction into a byte count.
            totalFileSize = updatesFileSize;
            return updatesToInstall;
        }

        /// <summary>
        /// Asynchronous method that performs driver restore operation
        /// </summary>
        /// <param name="adrCompleteCallback">Callback function to handle the result of ADR</param>
        public void DriverRestore(ADRComplete adrCompleteCallback, FatalError errorCallback = null, ADRCancellation adrCancel = null)
        {
            if (_isADRInProgress)
            {
                CliLog.LogDebug("Advanced Driver Restore operation started.");
                return;
            }

            _adrCompleteCallback = adrCompleteCallback;
            _adrErrorCallback = errorCallback;
            _adrCancellation = adrCancel;

            Task.Factory.StartNew(() => AdvanceDriverRestoreTask());
            _isADRInProgress = true;
        }

        private async Task AdvanceDriverRestoreTask()
        {
            using (var tokenSource = new CancellationTokenSource())
            {
                DriverRestoreApplyResult adrResult = null;
                var progress = new Progress<OperationProgress>();

                try
                {
                    var previousProgress = string.Empty;
                    var previousStage = default(ProgressStage);
                    var previousUpdateItem = 0;
                    bool isDownloadStarted = false;

                    var driverInstallExtdParameters = new Dictionary<String, Object>();
                    driverInstallExtdParameters.Add("SUPPRESS_NOTIFICATION", true);

                    _previousDownloadedBytes = DOWNLOAD_NOT_STARTED;

                    progress.ProgressChanged +=
                        (sender, status) =>
                        {
                            lock (progressLock)
                            {
                                ChangeADRConsoleProgress(status, ref previousStage, ref isDownloadStarted, ref previousUpdateItem, ref previousProgress);
                            }
                        };

                    var client = new InstanceHandler(ApplicationInfo);

                    await client.ExecuteClientTask(
                        T => adrResult = T.ApplyDriverRestoreExtParamsAsync(
                        tokenSource.Token,
                        progress,
                        RebootConsent,
                        proxyInfo: null,
                        SystemDriverCabPath,
                        driverInstallExtdParameters).Result, 3).ConfigureAwait(true);

                    if (adrResult != null)
                    { 
                        _adrCompleteCallback?.Invoke(adrResult);
                    }
                    else
                    {
                        throw new Exception("Updates Advanced Driver Restore is returning null from service");
                    }
                }
                catch (UpdateOperationCancellationException driverInstallOpcanexc)
                {
                    _adrCancellation?.Invoke(driverInstallOpcanexc);
                }
                catch (AggregateException e)
                {
                    if (e.InnerException is UpdateOperationCancellationException)
                    {
                        _adrCancellation?.Invoke(e);
                    }
                    else
                    {
                        CliLog.LogDebug("An error has occurred during advanced driver restore operation.", e);
                        _adrErrorCallback?.Invoke(e);
                    }
                }
                catch (Exception e)
                {
                    _adrErrorCallback?.Invoke(e);
                }
                finally
                {
                    _isADRInProgress = false;
                    _adrCompleteCallback = null;
                    _adrErrorCallback = null;
                    _adrCancellation = null;
                }
            }
        }

        /// <summary>
        /// This returns the latest known stage. The ref parameters hold state that belongs to one
        /// restore run and is kept between progress events.
        /// </summary>
        private ProgressStage ChangeADRConsoleProgress(OperationProgress status,
            ref ProgressStage previousStage, //Track change of stage
            ref bool isDownloadStarted, //Track for first download progress
            ref int previousUpdateItem, //Track the current updating
            ref String previousProgress //Track operation progress
            )
        {
            var message = string.Empty;

            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                int currentItem = 0;
                switch (status.Stage)//Display Stage
                {
                    case ProgressStage.NotInitialized:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Initializing...");
                        }
                        break;
                    case ProgressStage.ScanningForApplicableUpdates:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Checking for component updates...");
                        }
                        break;
                    case ProgressStage.ScanningSystem:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Scanning system devices...");
                        }
                        break;
                    case ProgressStage.DownloadingPackage:
                        if (!Program.IsCancellationRequested)
                        {
                            // isDownloadStarted belongs to a single restore run. The header line
                            // and the tracker reset therefore happen once per run, not once per
                            // download status event.
                            if (!isDownloadStarted)
                            {
                                _previousDownloadedBytes = DOWNLOAD_NOT_STARTED;
                                CliLog.LogInfo("Downloading Torritix Command Deploy Driver pack...");
                                isDownloadStarted = true;
                            }
                            // Here the service sends real byte counts, unlike the update download
                            // path, which estimates them from package sizes.
                            RestoreDownloadDriverCab_Progress(new GUI.Core.Extensions.DownloadProgress(status.CurrentItem, status.TotalItem, status.BytesDownloaded, status.TotalBytesToDownload));
                            return previousStage;
                        }
                        break;
                    case ProgressStage.ExtractingPackage:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Validating Torritix Command Deploy Driver pack...");
                        }
                        break;
                    case ProgressStage.ApplyingTorritixUpdatePackage:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Extracting Torritix Command Deploy Driver pack...");
                        }
                        break;
                    case ProgressStage.InstallingDrivers:
                        if (!Program.IsCancellationRequested)
                        {
                            currentItem = status.CurrentItem;
                            if (currentItem != previousUpdateItem)
                            {
                                CliLog.LogInfo($"Installing updates ({ status.CurrentItem } of { status.TotalItem }). Driver Name: { status.ItemName } " );
                            }
                            previousUpdateItem = currentItem;
                            return previousStage;
                        }
                        break;
                    case ProgressStage.CreatingRestorePoint:
                        if (status.Stage != previousStage && !Program.IsCancellationRequested)
                        {
                            previousStage = status.Stage;
                            CliLog.LogInfo("Creating system restore point...");
                        }
                        break;
                }
                switch (status.Stage)
                {
                    case ProgressStage.ScanningForApplicableUpdates:
                        break;
                    case ProgressStage.NotInitialized:
                        break;
                    case ProgressStage.ScanningSystem:
                        break;
                    case ProgressStage.ExtractingPackage:
                        break;
                    case ProgressStage.ApplyingTorritixUpdatePackage:
                        break;
                    case ProgressStage.CreatingRestorePoint:
                        break;
                    default:
                        CliLog.LogDebug($"This stage: '{status.Stage}' returning from service is does not apply for ADR updates");
                        break;
                }
            }
            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                message = "Canceling advanced driver restore...";
                if (previousProgress != message)
                {
                    previousProgress = message;
                    CliLog.LogInfo(message);
                }
            }
            else if (status.IsCanceled)
            {
                message = "Finishing up advanced driver restore cancellation...";
                if (previousProgress != message)
                {
                    previousProgress = message;
                    CliLog.LogInfo(message);
                }
            }
            else if (status.IsFaulted)
            {
                CliLog.LogInfo("An unrecoverable error occurred while performing Advanced Driver Restore. The operation was aborted.");
            }
            return previousStage;
        }

        private void RestoreDownloadDriverCab_Progress(GUI.Core.Extensions.DownloadProgress progress)
        {
            //Update download information
            var percentage = ((double)progress.DownloadedBytes / (double)progress.TotalBytes)
                    * 100d;
            string logFilemessage = null;

            if (!double.IsNaN(percentage))
            {
                logFilemessage = $"{FormatBytes(progress.DownloadedBytes)} of {FormatBytes(progress.TotalBytes)} transferred ({percentage:F2}%)...";
            }

            //Track download progress for console and command line progress show
            if (logFilemessage != null && _previousDownloadedBytes != progress.DownloadedBytes)
            {
                // The third argument is true only for the first progress line of a download,
                // meaning when the tracker still holds DOWNLOAD_NOT_STARTED. A line whose byte
                // count matches the previous one is dropped, so repeated status events do not
                // print again.
                CliLog.LogInfo(logFilemessage, false, (_previousDownloadedBytes == DOWNLOAD_NOT_STARTED));
                _previousDownloadedBytes = progress.DownloadedBytes;
            }
            
        }

        private void MainDownloadUpdates_Progress(GUI.Core.Extensions.DownloadProgress progress)
        {
            // This has the same zero-total behaviour as the driver pack download. A NaN percentage
            // only drops the byte part of the message, and the item count line is still printed.
            var percentage = ((double)progress.DownloadedBytes / (double)progress.TotalBytes)
                    * 100d;

            var logFilemessage = $"Downloading updates ({progress.CurrentDownloads} of {progress.TotalDownloads})";

            //Track download progress for log file show
            if (progress.CurrentDownloads == progress.TotalDownloads && progress.DownloadedBytes == progress.TotalBytes)
            {
                logFilemessage = $"Downloaded updates ({progress.CurrentDownloads} of {progress.TotalDownloads}).";
            }

            if (!double.IsNaN(percentage))
            {
                logFilemessage += $", {FormatBytes(progress.DownloadedBytes)} of {FormatBytes(progress.TotalBytes)} transferred ({percentage:F2}%)... ";
            }

            //Track download progress for console and command line progress show
            if (_previousDownloadedBytes != progress.DownloadedBytes)
            {
                CliLog.LogInfo(logFilemessage, false, (_previousDownloadedBytes == DOWNLOAD_NOT_STARTED));
                _previousDownloadedBytes = progress.DownloadedBytes;
            }
        }

        /// <summary>
        /// Checks whether the Torritix Client Update Service is busy with another operation!
        /// </summary>
        /// <returns>True if service is busy, else returns false</returns>
        public Boolean CheckIfServiceBusy(Boolean displayMsg = true)
        {
            try
            {
                OperationProgress progress = null;

                var client = new InstanceHandler(ApplicationInfo);

                client.ExecuteClient(T => progress = T.GetCurrentOperationProgress(), 3);

                // A null progress, or a completed operation, means the service is idle.
                if (progress == null || (progress != null && progress.IsCompleted == true))
                {
                    return false;
                }

                CliLog.LogDebug($"A '{progress.InvocationName}' operation, owned by the " +
                    $"'{progress.Owner}' application, is currently in progress.");

                if (displayMsg)
                {
                    CliLog.LogInfo($"An operation, owned by the '{progress.Owner}' application, is currently in progress.", false, false);
                }

                return true;
            }
            catch (Exception e)
            {
                CliLog.LogDebug($"An exception has occurred while checking for Service state.", e);
                // The exception is logged and then rethrown, so callers must handle a service that
                // cannot be reached.
                throw;
            }
        }

        /// <summary>
        /// Validates whether RALTARIO application supports Torritix Catalog.
        /// This method invokes a asynchronous client proxy to determine whether the uniqClientId and systemID are sent to TorritixCatalog
        /// </summary>
        /// <returns>Yes if RALTARIO application supports Torritix Catalog or No if not</returns>
        public Boolean IsTorritixCatalogSupported()
        {
            Boolean bIsDCSSupported = true;
            var opProgress = new Progress<OperationProgress>();
            Single stageComplete = (Single)0;

            using (UpdateClient client = new UpdateClient(new ApplicationInfo(ApplicationInfo.Name, ApplicationInfo.Version, false)))
            {
                try
                {
                    opProgress.ProgressChanged += (sender, status) =>
                    {
                        // Trace and debug lines are written only when the stage fraction changes.
                        if (stageComplete != status.StageCompletion)
                        {
                            stageComplete = status.StageCompletion;
                            System.Diagnostics.Trace.WriteLine($"{status.Stage} | {status.ItemName} | {status.CurrentItem} of {status.TotalItem} | Stage: {status.StageCompletion * 100} % | Overall: {status.Completion * 100} %");
                            CliLog.LogDebug($"{status.Stage} | {status.ItemName} | {status.CurrentItem} of {status.TotalItem} | Stage: {status.StageCompletion * 100} % | Overall: {status.Completion * 100} %");
                        }
                    };

                    var task = client.IsTorritixCatalogSupportedAsync(CancellationToken.None, opProgress);

                    // Result blocks until the check finishes. A failure comes out as an
                    // AggregateException and goes to the catch below.
                    if (!task.Result.IsTorritixCatalogSupported)
                    {
                        bIsDCSSupported = false;
                    }
                }
                catch (Exception e)
                {
                    CliLog.LogDebug("An error has occurred while checking if the Torritix catalog is supported for current system.", e);
                    throw;
                }
            }

            return bIsDCSSupported;
        }

        /// <summary>
        /// Formats to bytes to display as KB/MB/GB.
        /// </summary>
        /// <param name="value">Bytes value to format</param>
        /// <returns>value formatted with correct unit</returns>
        public string FormatBytes(Int64 value)
        {
            string formattedValue = string.Empty;
            double val = value;
            // Zero and negative values both print "0 bytes". Units step by 1024, and a step is
            // taken once a value passes 999.9. For example, 1,048,576 bytes gives 1024.0 kB, which
            // is over the limit, so it prints "1.0 MB". GB is the largest unit.
            if (val > 0)
            {
                val = val / 1024;

                if (val <= 999.9)
                {
                    formattedValue = string.Format("{0:F1} kB", val);
                }
                else
                {
                    val = val / 1024;
                    if (val <= 999.9)
                    {
                        formattedValue = string.Format("{0:F1} MB", val);
                    }
                    else
                    {
                        val = val / 1024;
                        formattedValue = string.Format("{0:F1} GB", val);
                    }
                }
            }
            else
            {
                formattedValue = "0 bytes";
            }

            return formattedValue;
        }

        /// <summary>
        /// This method clears the stdin buffer
        /// </summary>
        private static void FlushKeyboard()
        {
            while (Console.KeyAvailable)
            {
                // Keys pressed before the prompt, including the ones that led to Ctrl+C, are
                // discarded, so they are not read as the answer.
                Console.ReadKey(true);
            }
        }

        /// <summary>
        /// This method outputs a prompt and blocks waiting for user input. This method is expected
        /// to be called from a console cancellation handler when a remote connection's stdin is
        /// redirected. It assumes the cancellation prompt is still visible.
        /// </summary>
        /// <returns>True, if the operation is to be canceled (based on the user's response);
        ///          false, otherwise</returns>
        private static bool GetUserConfirmsCancel(StreamWriter stdOutputWriter, StreamWriter stdErrorWriter)
        {
            // If both stdout and stderr are redirected, there's no use in prompting the user because
            // they are intending to programmatically check the return code from this application.
            //
            // Also, it really does not matter that only one stream is redirected, so just assume we
            // should cancel if either stream is redirected.
            //
            // (The input stream is also checked in case some creative person redirects that without
            // either of the output streams. In this case, we'll prompt using stdout and get around
            // the issue by returning that the operation should be canceled.)
            if ((Console.IsOutputRedirected && Console.IsErrorRedirected) || Console.IsInputRedirected)
            {
                // No user prompt since the output is not likely visible and would complicate
                // the flow since it's probably not intended to be read at all.
                return true;
            }

            var returnedCancel = false;

            // Simple protection against an uninitialized value being returned - appears to be impossible
            // in this code since the only return statements are used in one of the if conditions.
            var done = false;

            do
            {
                // Request user input; do not prepend with newline since they'll already be expecting output.
                Program.SendMessageToConsole("Do you want to cancel the current operation? (yes/no)", includeNewline: true);

                FlushKeyboard();
                var foundUserResponse = Console.In.ReadLine();

                // When stdout is redirected, the typed answer is echoed to the redirected output,
                // so the answer and the prompt stay together.
                if (Console.IsOutputRedirected)
                {
                    stdOutputWriter.WriteLine(foundUserResponse);
                    stdOutputWriter.Flush();
                }

                // Only "yes" and "no", ignoring case, end the loop. A null from ReadLine at end of
                // input repeats the prompt.
                if (string.Equals(foundUserResponse, NO, StringComparison.InvariantCultureIgnoreCase))
                {
                    Program.SendMessageToConsole("Continuing the current operation...");
                    returnedCancel = false;
                    done = true;
                }
                else if (string.Equals(foundUserResponse, YES, StringComparison.InvariantCultureIgnoreCase))
                {
                    returnedCancel = true;
                    done = true;
                }
                else
                {
                    // Avoid defaulting to yes or no and forcing the user to have to wait a while for the operation to stop.
                    Program.SendMessageToConsole($"Unexpected response '{foundUserResponse}'");
                }
            } while (!done);

            return returnedCancel;
        }

        /// <summary>
        /// Handles Ctrl+C notification to the application. This must not cause the application to end until
        /// cleanup is completed. For now, there is no cleanup being done, so the application's flow is not
        /// halted or proper control of the application is not returned to the console.
        /// </summary>
        /// <param name="sender">The object that raised the cancellation request.</param>
        /// <param name="args">Arguments used to track whether the cancellation could be handled and how this
        ///                    callback's containing method should handle the request.</param>
        internal static void CancellationHandler(object sender, ConsoleCancelEventArgs args)
        {
            // This lock is being done since the handler runs on another thread and the shared state may
            // be changed in an undesirable manner if this is not used. More specifically, the randomized
            // timing of pressing Ctrl+C can cause the else section below to be a no-op and the log file
            // protection does not have enough time to cover the entire handler's execution time.

            lock (Program.AppIsWorkingLockObject)
            {
                // The process is kept alive by default. Only the branch with no service wait sets
                // this back to false, which lets Ctrl+C end the application.
                args.Cancel = true;

                // These will be non-null when we are waiting for the user input below.
                StreamWriter ctrlCStdOutputWriter = null;
                StreamWriter ctrlCStdErrorWriter = null;

                try
                {
                    // Open stdout and stderr separately to reduce complexity even though this
                    // increases resource use. Writes to these streams may be needed in all code paths
                    // of the if-else statement due to the nature and dependency on user responses.
                    //
                    // Console.Out/Error/In may be overwritten when the Main method runs, so these cannot
                    // be used if this handler is invoked while the application's initial setup is progressing.
                    ctrlCStdOutputWriter = new StreamWriter(Console.OpenStandardOutput());
                    ctrlCStdErrorWriter = new StreamWriter(Console.OpenStandardError());

                    // Another Ctrl+C override.
                    if (Program.IsCancellationRequested)
                    {
                        Program.SendMessageToConsole("Already canceling the current operation. This may take a while...", includeNewline: true);
                    // Alternatively, we are also canceling without waiting for the underlying operation to support cancellation.
                    }
                    else if (GetUserConfirmsCancel(ctrlCStdOutputWriter, ctrlCStdErrorWriter))
                    {
                        // When the operation waits for the service, the client asks the service to
                        // cancel and then keeps running until the service reports back. Otherwise
                        // the process simply ends.
                        if (CancelWaitsForService)
                        {
                            Program.SendMessageToConsole("Initiated cancellation of the current operation...");
                            // Run on another thread to prevent blocking the current so the blocking operation will immediately return.
                            // Don't set cancel in the case of an apply operation. This will trigger a second cancellation to service.
                            // Calling cancel from the client instead of the service should ensure restore point gets cleaned up and
                            // other related operations are not mishandled, typically due to retry behavior.
                            Task.Run(() => CancelOperation());

                            // This is set after the cancel request is queued. The progress
                            // handlers then stop printing stage messages.
                            Program.IsCancellationRequested = true;
                        }
                        else
                        {
                            Program.SendMessageToConsole("The current operation has been canceled");

                            if (!Console.IsOutputRedirected)
                            {
                                Console.CursorVisible = true;
                            }

                            args.Cancel = false;
                        }
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (ctrlCStdOutputWriter != null)
                    {
                        ctrlCStdOutputWriter.Dispose();
                    }

                    if (ctrlCStdErrorWriter != null)
                    {
                        ctrlCStdErrorWriter.Dispose();
                    }
                }
            }
        }

        internal static void CancelOperation()
        {
            var client = new InstanceHandler(UpdateConfigureSettings.ApplicationInfo);

            // This is a separate service call made with a fresh client. It does not use the token
            // sources belonging to the running tasks.
            client.ExecuteClient(T => T.CancelCurrentOperation(), 3);
        }
    }
}
