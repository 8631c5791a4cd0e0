/*
 * Runs the command-line "apply updates" operation: it refuses to scan while a reboot recorded by
 * an earlier run is still pending, waits for the update service to be free, asks the update model
 * for applicable updates, filters them, then asks the model to install them and reports the
 * results. Control moves through callbacks. Run starts CheckForUpdates and then polls IsRunning.
 * GetApplicableUpdates calls back CheckForUpdates_Complete, which calls ApplyUpdates, and that
 * call's callback ApplyUpdates_Completed sets the final return code. The outcomes handled here end
 * by setting Program.ReturnCode and clearing IsRunning, which is what lets Run return.
 * Pending-reboot state survives between runs as the stored last boot time.
 */
namespace Torritix.RALTARIO.CLI.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;

    using Torritix.Obviria.Update;
    using Torritix.RALTARIO.CLI.Log;
    using Torritix.Obviria.UserSettings.Configuration;
    using Torritix.App.Core;
    using ServiceAccessor = Torritix.App.Core.ServiceAccessor;
    using Torritix.App.Core.Interop;
    using Torritix.App.Core.Utilities;

    /// <summary>
    /// Console process for the apply-updates command; an instance handles one run, because its
    /// counters and update list are kept in fields between callbacks.
    /// </summary>
    public class ApplyUpdatesConsole : IConsoleProcess
    {
        /// <summary>
        /// Generic message shown for failures that are not recognised as download or network
        /// problems.
        /// </summary>
        private const string MSG_APP_ERROR = "Apply updates action ended due to an unknown error..";

        /// <summary>
        /// Model that talks to the update service; options are copied onto it just before each scan
        /// or install call.
        /// </summary>
        private UpdateCliModel _updateCliModel;
        /// <summary>
        /// Filtered update list handed from CheckForUpdates_Complete to ApplyUpdates, which reads
        /// it back instead of taking a parameter.
        /// </summary>
        private List<TorritixUpdatePackageInfo> _availableUpdates;
        /// <summary>
        /// Replaced in CheckForUpdates by the last reboot time; its ToString text is stored as
        /// RequiredRebootPending when an install needs a restart, and the next run compares against
        /// it.
        /// </summary>
        DateTime _lastSystemBootUpTime = DateTime.Now.ToUniversalTime();

        public bool IsRunning { get; private set; }

        protected int _numberOfInstallProgress;
        /// <summary>
        /// Install counters, reset at the start of ApplyUpdates_Completed and used both for the
        /// summary line and to choose the return code.
        /// </summary>
        protected int _numberOfInstallSuccessful;
        protected int _numberOfInstallFailed;
        protected int _numberOfInstallUpdates;

        /// <summary>
        /// Filter expression passed to the model for the scan; null unless the caller supplies one.
        /// </summary>
        private Expression<Predicate<SoftwareComponentFilter>> _filter;

        /// <summary>
        /// When false, a restart is reported through the return code but Program.CanDoReboot is
        /// never set.
        /// </summary>
        private bool _rebootConsent;
        /// <summary>
        /// Decides whether a BIOS update is skipped when BitLocker is enabled, and whether a failed
        /// BIOS install still counts as needing a reboot.
        /// </summary>
        private bool _autoSuspendBitlocker = true;

        private Uri _catalogPath;

        /// <summary>
        /// Passed unchanged to the model in ApplyUpdates and not read anywhere else in this class.
        /// </summary>
        private string _biosPasswordBlob = string.Empty;

        /// <summary>
        /// Passed unchanged to the model next to the BIOS password blob in ApplyUpdates.
        /// </summary>
        private string _encryptionKey = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplyUpdatesConsole"/> class.
        /// </summary>
        /// <param name="filter">Specifies the teams to be applied updates.</param>
        /// <param name="catalogPath">Specifies the path for catalog.</param>
        /// <param name="rebootConsent">Specifies the reboot consent.</param>
        /// <param name="autoSuspendBitlocker">Indicates whether Bitlocker should be suspended</param>
        /// <param name="biosPasswordBlob">base64 encode password for setup or system BIOS password</param>
        /// <param name="encryptionKey">base64 encode key for decrypting the biosPassword</param>
        public ApplyUpdatesConsole(Expression<Predicate<SoftwareComponentFilter>> filter = null, Uri catalogPath = null, bool rebootConsent = false, bool autoSuspendBitlocker = true, string biosPasswordBlob = "", string encryptionKey = "")
        {
            // The constructor only stores options; nothing contacts the service until Run.
            this.IsRunning = false;
            this._updateCliModel = new UpdateCliModel();

            this._filter = filter;
            this._catalogPath = catalogPath;
            this._rebootConsent = rebootConsent;
            this._autoSuspendBitlocker = autoSuspendBitlocker;
            this._biosPasswordBlob = biosPasswordBlob;
            this._encryptionKey = encryptionKey;
        }

        /// <summary>
        /// True when the first configured catalog path exists and is not the "$TORRITIX$"
        /// placeholder. An empty list gives null from FirstOrDefault, so it returns false.
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom
        {
            get
            {
                string catalogPath = Enumerable.FirstOrDefault((string[])Settings.General.CatalogsPath);
                
                // string.Equals(string) is ordinal and case-sensitive, so only an exact match with
                // the placeholder counts as not custom.
                if (catalogPath != null && !catalogPath.Equals("$TORRITIX$"))
                        return true;
                return false;
            }
        }

        public void Run()
        {
            // Set before CheckForUpdates so that a callback which runs synchronously and clears
            // the flag is not overwritten afterwards, which would leave the wait loop spinning
            // forever.
            IsRunning = true;
            Program.ShowWorkingIndicator();

            try
            {                
                CheckForUpdates();                

                // The callbacks end the operation by clearing IsRunning; the main thread only
                // sleeps in 1250 ms steps, so the process may exit up to that long after the work
                // is done.
                while (IsRunning)
                {
                    System.Threading.Thread.Sleep(1250);
                }
            }
            catch (Exception ex)
            {
                // The catch sits outside the loop, so an exception leaves the wait without
                // depending on IsRunning.
                CliLog.LogDebug("An exception has occurred.", ex);
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }

        private void CheckForUpdates()
        {
            try
            {
                // Holds the boot-time text saved by ApplyUpdates_Completed when an earlier install
                // needed a restart.
                string rebootbeforescanUpdate = (string)Torritix.App.Core.Configuration.DCUCfg.RequiredRebootPending;

                //Check if there is a need of reboot before scanning for updates with last boot time of the sytem
                _lastSystemBootUpTime = ServiceAccessor.WindowsManagement.LastRebootTime();

                // Both sides are DateTime.ToString text. If a restart was recorded at boot time T1
                // and the machine has not rebooted, LastRebootTime still gives T1 and the scan is
                // refused; after a reboot it gives a later T2, the texts differ, and the scan goes
                // ahead.
                if (rebootbeforescanUpdate == _lastSystemBootUpTime.ToString())
                {
                    // If the system is not rebooted yet
                    CliLog.LogInfo("Previous updates require a reboot to complete. Once the system restarts you can continue checking for more updates.", false, true);
                    Program.ReturnCode = ReturnCodes.RebootPendingError;
                    IsRunning = false;
                    return;
                }

                // True is passed only on the first call. After the first busy answer the flag
                // becomes false, so the waiting message is printed once while the loop keeps
                // asking.
                bool isBusy = true;

                while (this._updateCliModel.CheckIfServiceBusy(isBusy))
                {
                    if (isBusy)
                    {
                        isBusy = false;
                        CliLog.LogInfo(string.Format("{0} is busy. Waiting for service to be available... ", "TorritixClientManagementService"), false, true);
                    }
                }

                // The service is asked once more after the wait; a busy answer here ends the run
                // with the generic error instead of scanning.
                if (!this._updateCliModel.CheckIfServiceBusy(false))
                {
                    CliLog.LogInfo("Checking for updates...", false, true);

                    bool isSupportedModel = true;
                    // The model-support check runs only when no catalog path was given and the
                    // configured catalog is the default placeholder; a custom catalog skips it.
                    if (object.Equals(null, this._catalogPath) && (!IsCatalogRegistrySettingCustom))
                    {
                        isSupportedModel = this._updateCliModel.IsTorritixCatalogSupported();
                    }

                    if (isSupportedModel)
                    {
                        // Options are copied onto the model here because GetApplicableUpdates
                        // reads them from the model, not from arguments.
                        this._updateCliModel.CatalogPath = this._catalogPath;
                        this._updateCliModel.Filter = this._filter;
                        this._updateCliModel.RebootConsent = this._rebootConsent;
                        this._updateCliModel.AutoSuspendBitLocker = this._autoSuspendBitlocker;

                        UpdateCliModel.CancelWaitsForService = true; // Since the CLI main thread exits once the 'operation' is complete, we need to make sure that orphans threads are not running when the next command line is ran.

                        // The scan reports back through three callbacks; cancellation uses the
                        // same handler as the install step.
                        this._updateCliModel.GetApplicableUpdates(new GetUpdatesComplete(this.CheckForUpdates_Complete), new FatalError(this.CheckForUpdates_Failed), new GetUpdatesCancellation(this.DoApplyUpdate_Cancellation));
                    }
                    else
                    {
                        CliLog.LogInfo("This application does not currently support your system model.", false, true);
                        Program.ReturnCode = ReturnCodes.UnsupportedModelError;
                        this.IsRunning = false;
                    }
                }
                else
                {
                    CliLog.LogInfo(MSG_APP_ERROR, false, true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                    this.IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup or the scan request is reported like a failed scan,
                // which sets the return code and stops the wait loop.
                this.CheckForUpdates_Failed(ex);
            }
        }

        /// <summary>
        /// Logs the adapter state and rethrows any failure, so the caller's catch decides the
        /// return code.
        /// </summary>
        private static bool IsPowerAdapterConnected()
        {
            bool retVal = false;
            try
            {
                retVal = PInvoke.IsSystemPluggedIn();

                CliLog.LogDebug(retVal ? "Power Adapter Status [Online]" : "Power Adapter Status [Offline or Unknown]");
            }
            catch (Exception ex)
            {
                CliLog.LogDebug("Unable to retrieve power adapter status", ex);
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Rethrows after logging; in CheckForUpdates_Complete that leads to ApplyUpdates_Failed,
        /// and inside ApplyUpdates_Completed it leads to FatalError.
        /// </summary>
        private static bool IsBitLockerEnabled()
        {
            bool retVal = false;
            try
            {
                retVal = BitLocker.IsBitLockerEnabled();
                CliLog.LogDebug(retVal ? "BitLocker is enabled" : "BitLocker is disabled");
            }
            catch (Exception ex)
            {
                CliLog.LogDebug("Unable to retrieve BitLocker status", ex);
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Same log-and-rethrow pattern as the other status helpers.
        /// </summary>
        private static bool IsBitLockerOperationInProgress()
        {
            bool retVal = false;
            try
            {
                retVal = BitLocker.IsBitLockerOperationInProgress();
                CliLog.LogDebug(retVal ? "BitLocker operation is in progress" : "BitLocker is not in progress");
            }
            catch (Exception ex)
            {
                CliLog.LogDebug("Unable to retrieve BitLocker operation status", ex);
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Called when any fatal error (check for updates) has occurred.
        /// </summary>
        /// <param name="ex">The fatal error type.</param>
        private void CheckForUpdates_Failed(Exception ex)
        {
            // Only an exception with an inner exception is tested for a remote-download cause; one
            // without an inner exception always gives FatalError.
            CliLog.LogDebug(ex.Message, ex);
            if (ex.InnerException != null)
            {
                string downloadurl;
                if (RemoteDownloadException.IsRemoteDownloadException(ex, out downloadurl))
                {
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);
                    Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                }
                else
                {
                    CliLog.LogInfo(MSG_APP_ERROR, true, true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                }
            }
            else
            {
                CliLog.LogInfo(MSG_APP_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }

            // Clearing the flag lets Run leave its wait loop.
            this.IsRunning = false;
        }

        /// <summary>
        /// Called when "CheckForUpdates" operation has been completed.
        /// </summary>
        /// <param name="availableUpdates">Updates that will be applied.</param>
        private void CheckForUpdates_Complete(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            try
            {
                // A cancellation requested while the scan was running takes priority over any
                // results, and the run ends with the cancelled return code.
                if (Program.IsCancellationRequested)
                {
                    this.DoApplyUpdate_Cancellation(null);
                    return; // Cancelled by user.
                }

                // Null means the scan could not decide and gives its own return code; an empty
                // list is handled below as "no updates".
                if (availableUpdates == null)
                {
                    CliLog.LogInfo("Unable to determine updates.", false, true);
                    Program.ReturnCode = ReturnCodes.ScanUnableToDetermineUpdatesError;

                    IsRunning = false;
                    return;
                }

                CliLog.LogDebug("Check for Updates complete.");                

                // Checked after each filtering step, so a list emptied by any filter ends with "No
                // updates available" and ScanNoAvailableUpdatesError.
                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // verify selected updates. Keep only inventory components.
                availableUpdates = availableUpdates.AsParallel().Where((update) => update.IsInventoryComponent).ToList();

                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // updatesToSkip gathers every removed package so the removals can be listed
                // together; it can hold both power and BitLocker skips.
                List<TorritixUpdatePackageInfo> updatesToSkip = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> updatesToKeep = new List<TorritixUpdatePackageInfo>();

                // The && order means the adapter is queried only when a BIOS or firmware update
                // exists. On battery, a list of BIOS, driver and firmware keeps only the driver
                // and skips the other two.
                if (availableUpdates.Any((x) => x.ComponentType.Equals(ComponentType.Bios) || x.ComponentType.Equals(ComponentType.Firmware)) && IsPowerAdapterConnected() == false)
                {
                    CliLog.LogInfo("Warning: One or more available updates will be skipped, since it requires the power adapter to be connected.");

                    updatesToSkip = availableUpdates.FindAll((x) => x.ComponentType.Equals(ComponentType.Bios) || x.ComponentType.Equals(ComponentType.Firmware));

                    foreach (TorritixUpdatePackageInfo packageInfo in availableUpdates)
                    {
                        if (packageInfo.ComponentType != ComponentType.Bios && packageInfo.ComponentType != ComponentType.Firmware)
                        {
                            updatesToKeep.Add(packageInfo);
                        }
                    }

                    availableUpdates = updatesToKeep;
                }

                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // Computed before the BitLocker checks and not recomputed, so it stays true even
                // if the BIOS update is dropped below.
                bool isBiosUpdate = availableUpdates.Any((x) => x.ComponentType.Equals(ComponentType.Bios));

                if (isBiosUpdate)
                {
                    bool skipUpdate = false;

                    // An in-progress BitLocker operation is checked first; in that case
                    // BitLocker's enabled state is not queried here.
                    if (IsBitLockerOperationInProgress())
                    {
                        CliLog.LogInfo("Warning: The BIOS update will be skipped because a BitLocker operation (encryption or decryption) is in progress. Please wait for the BitLocker operation to complete or pause the BitLocker operation and re-run the command to install the BIOS update.");
                        skipUpdate = true;
                    }
                    else if (IsBitLockerEnabled() && !this._autoSuspendBitlocker)
                    {
                        CliLog.LogInfo("Warning: The BIOS update will be skipped, because BitLocker is enabled. Set -autoSuspendBitLocker=enable and run again to install these updates.");
                        skipUpdate = true;
                    }
                    
                    if (skipUpdate)
                    {
                        // A new list is needed because updatesToKeep may still hold the result of
                        // the power filter; the skipped BIOS packages are added to the existing
                        // skip list.
                        updatesToKeep = new List<TorritixUpdatePackageInfo>();
                        updatesToSkip.AddRange(availableUpdates.FindAll((x) => x.ComponentType.Equals(ComponentType.Bios)));
                        foreach (TorritixUpdatePackageInfo packageInfo in availableUpdates)
                        {
                            if ( packageInfo.ComponentType != ComponentType.Bios)
                            {
                                updatesToKeep.Add(packageInfo);
                            }
                        }
                        availableUpdates = updatesToKeep;
                    }
                }

                if (!CanContinueOperation(availableUpdates))
                {
                    return;
                }

                // Only a warning; the suspension itself is left to the model during install.
                if (isBiosUpdate && IsBitLockerEnabled() && this._autoSuspendBitlocker)
                {
                    CliLog.LogInfo("Warning: Because the BIOS update is selected and BitLocker is enabled on this system, BitLocker will be suspended temporarily at install time in order to apply the BIOS update. After the BIOS and other updates are applied, a system reboot is required to complete the BIOS update and re-enable BitLocker.");
                }

                // Skipped packages are numbered from 1 in the order they were collected.
                if (updatesToSkip.Count > 0)
                {
                    CliLog.LogInfo("The following packages will not be installed:");

                    for (int i = 0; i < updatesToSkip.Count; i++)
                    {
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, updatesToSkip[i].ReleaseId, updatesToSkip[i].Name, updatesToSkip[i].VendorVersion));
                    }
                }

                if (availableUpdates.Any(update => update.HasDependency || update.IsDependency))
                {
                    CliLog.LogInfo("Warning: One or more updates may have a dependency on other updates. " +
                        "Multiple reboots and re-scans may be required for the system to be completely updated. Please check the return code to determine if additional scans are required.");
                }

                // Sums FileSize over the kept updates; a total of zero prints the count without a
                // size.
                long downloadsize = 0;
                availableUpdates.ForEach(update => { downloadsize += update.FileSize; });

                if (downloadsize > 0)
                {
                    CliLog.LogInfo(string.Format("{0} updates were selected. Download Size: {1}", availableUpdates.Count(), _updateCliModel.FormatBytes(downloadsize)));
                }
                else
                {
                    CliLog.LogInfo(string.Format("{0} updates were selected.", availableUpdates.Count()));
                }

                for (int i = 0; i < availableUpdates.Count; i++)
                {
                    CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, availableUpdates[i].ReleaseId, availableUpdates[i].Name, availableUpdates[i].VendorVersion));
                }

                if (availableUpdates.Count > 0)
                {
                    if (availableUpdates.Any((update) => update.ComponentType == ComponentType.Bios || update.ComponentType == ComponentType.Firmware))
                    {
                        CliLog.LogInfo("Warning: The power adapter and any peripheral devices such as Torritix type-C docks must not be disconnected from the system while installing BIOS and/or firmware updates. Disconnecting such devices during installation may lead to system instability or unusable peripheral devices.");
                    }
                    // Stored in the field because ApplyUpdates takes no arguments and copies this
                    // list onto the model.
                    _availableUpdates = availableUpdates;
                    ApplyUpdates();
                }
                else
                {
                    Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;
                    this.IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the power and BitLocker helpers land here and are reported as an
                // install failure.
                if(ex.InnerException != null)
                {
                    CliLog.LogDebug(ex.InnerException.Message);
                }
                ApplyUpdates_Failed(ex);
            }
        }

        /// <summary>
        /// Returns false and ends the run with ScanNoAvailableUpdatesError for a null or empty
        /// list; otherwise it changes nothing.
        /// </summary>
        private bool CanContinueOperation(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            if (availableUpdates == null || availableUpdates.Count == 0)
            {
                CliLog.LogInfo("No updates available.", false, true);
                Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;
                this.IsRunning = false;

                return false;
            }

            return true;
        }

        private void ApplyUpdates()
        {
            try
            {
                // The BIOS password blob and key reach the model only at this step, just before
                // installing.
                this._updateCliModel.ApplicableUpdates = this._availableUpdates;
                this._updateCliModel.RebootConsent = this._rebootConsent;
                this._updateCliModel.BiosPasswordBlob = this._biosPasswordBlob;
                this._updateCliModel.EncryptionKey = this._encryptionKey;
                // Results come back through ApplyUpdates_Completed; failures and cancellation go
                // to the handlers shared with the scan flow.
                this._updateCliModel.ApplyUpdates(new ApplyUpdatesComplete(this.ApplyUpdates_Completed), new FatalError(this.ApplyUpdates_Failed), new ApplyUpdatesCancellation(this.DoApplyUpdate_Cancellation));
            }
            catch (Exception ex)
            {
                if (ex.InnerException != null)
                {
                    CliLog.LogDebug(ex.InnerException.Message);
                }
                ApplyUpdates_Failed(ex);
            }
        }

        private void ApplyUpdates_Completed(UpdatesApplyResult applyUpdatesResult)
        {
            try
            {
                // A cancellation seen after installing returns Normal, unlike
                // DoApplyUpdate_Cancellation, which returns ApplyUpdatesCancelledError.
                if (Program.IsCancellationRequested)
                {
                    Program.ReturnCode = ReturnCodes.Normal;
                    this.IsRunning = false;

                    return; // Cancelled by user.
                }

                if (applyUpdatesResult == null)
                {
                    CliLog.LogInfo("Unable to retrieve the installation results.", false, true);
                    Program.ReturnCode = ReturnCodes.ApplyUpdatesRetrieveInstallationResultsError;

                    this.IsRunning = false;
                    return;
                }

                bool isRestartRequired = false;
                CliLog.LogInfo("Finished installing the updates.", false, true);
                this._numberOfInstallSuccessful = 0;
                this._numberOfInstallFailed = 0;
                // The total comes from the model's UpdatesToInstall, not from the number of
                // results, so "X of Y" uses the model's count.
                this._numberOfInstallUpdates = this._updateCliModel.UpdatesToInstall.Count;
                List<TorritixUpdatePackageInfo> successfulUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> failedUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<UpdateComponentApplyResult> updateComponentResults = applyUpdatesResult.UpdateComponentApplyResultList;
                List<TorritixUpdatePackageInfo> selfUpdateComponent = new List<TorritixUpdatePackageInfo>();
                List<TorritixUpdatePackageInfo> pendingUpdateComponents = new List<TorritixUpdatePackageInfo>();

                // Success and RestartRequired both count as installed. Failed codes are counted as
                // failures, and Pending and SelfUpdateRequired are only listed. A code that
                // matches none of these is not counted anywhere.
                updateComponentResults.ForEach(updateResult =>
                {
                    // If the update package was successfully installed
                    if (updateResult.Code == ApplyResultCode.Success)
                    {
                        this._numberOfInstallSuccessful++;
                        successfulUpdateComponent.Add(updateResult.UpdateComponent);
                    }
                    else if (updateResult.Code == ApplyResultCode.RestartRequired)
                    {
                        // System's restart will be required for the update pack to be properly installed.
                        isRestartRequired = true;
                        this._numberOfInstallSuccessful++;
                        successfulUpdateComponent.Add(updateResult.UpdateComponent);
                        // The component's own flag sets ChainedUpdateAndRebootRequired so that
                        // later steps can know a reboot is needed before continuing.
                        if (updateResult.UpdateComponent.IsRebootRequiredToContinue)
                        {
                            Torritix.App.Core.Configuration.DCUCfg.ChainedUpdateAndRebootRequired = true;
                        }

                        // Capture the bootup time of the system.                        
                        Torritix.App.Core.Configuration.DCUCfg.RequiredRebootPending = _lastSystemBootUpTime.ToString();                        
                    }
                    else
                    {
                        // IsFailed is tested before Pending and SelfUpdateRequired, so a code it
                        // reports as failed never reaches those branches.
                        if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                        {
                            this._numberOfInstallFailed++;
                            failedUpdateComponent.Add(updateResult.UpdateComponent);

                            // A failed BIOS update can still record a pending reboot, which blocks
                            // the next scan in the same way as a successful one.
                            if (DoesFailedBiosUpdateRequireAReboot(updateResult))
                            {
                                isRestartRequired = true;
                                Torritix.App.Core.Configuration.DCUCfg.RequiredRebootPending = _lastSystemBootUpTime.ToString();                                
                            }
                        }
                        else if (updateResult.Code == ApplyResultCode.Pending)
                        {
                            pendingUpdateComponents.Add(updateResult.UpdateComponent);
                        }
                        else if (updateResult.Code == ApplyResultCode.SelfUpdateRequired)
                        {
                            selfUpdateComponent.Add(updateResult.UpdateComponent);
                        }
                    }
                });


                // Display good
                CliLog.LogInfo(string.Format("{0} of {1} update(s) successfully installed.", this._numberOfInstallSuccessful, this._numberOfInstallUpdates), false, true);

                if (failedUpdateComponent.Count > 0)
                {
                    CliLog.LogInfo(string.Format("{0} update(s) failed to install.", this._numberOfInstallFailed), false, true);

                    for (int i = 0; i < failedUpdateComponent.Count; i++)
                    {
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, failedUpdateComponent[i].ReleaseId, failedUpdateComponent[i].Name, failedUpdateComponent[i].VendorVersion));
                    }
                }

                // The updated message appears only when at least one package succeeded; with
                // restart needed it says a reboot is required.
                if (this._numberOfInstallSuccessful > 0)
                {
                    if (isRestartRequired)
                    {
                        CliLog.LogInfo("The system has been updated and requires a reboot to complete the process.", false, true);
                    }
                    else
                    {
                        CliLog.LogInfo("The system has been updated.", false, true);
                    }
                }

                if (selfUpdateComponent.Count > 0)
                {
                    CliLog.LogInfo("Pending self-update installation for these updates, will get installed after a system reboot.", false, true);
                    for (int i = 0; i < selfUpdateComponent.Count; i++)
                    {
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, selfUpdateComponent[i].ReleaseId, selfUpdateComponent[i].Name, selfUpdateComponent[i].VendorVersion));
                    }
                }

                if (pendingUpdateComponents.Count > 0)
                {
                    CliLog.LogInfo("Pending installation for these updates, will get installed after a system reboot.", false, true);
                    for (int i = 0; i < pendingUpdateComponents.Count; i++)
                    {
                        CliLog.LogInfo(string.Format("[{0}] {1}, {2}, {3}", i + 1, pendingUpdateComponents[i].ReleaseId, pendingUpdateComponents[i].Name, pendingUpdateComponents[i].VendorVersion));
                    }
                }

                // A needed restart gives RebootRequired whatever failed, and the automatic reboot
                // is allowed only with consent.
                if (isRestartRequired)
                {
                    if (this._rebootConsent)
                    {
                        CliLog.LogInfo("The system will automatically reboot to finish applying the updates.", false, true);
                        Program.CanDoReboot = true;
                    }

                    Program.ReturnCode = ReturnCodes.RebootRequired;
                }
                else
                {
                    // Only when nothing succeeded and something failed is the failure cause
                    // examined. Zero successes and two failures, one of them NetworkFailure, gives
                    // ApplyDownloadError; one success and one download failure gives Normal.
                    if (this._numberOfInstallSuccessful == 0 && this._numberOfInstallFailed > 0)
                    {
                        // If at least one failure is download or network related, report a download error
                        if (updateComponentResults.Any((x) => x.Code == ApplyResultCode.DownloadFailure || x.Code == ApplyResultCode.ValidationFailure || x.Code == ApplyResultCode.NetworkFailure))
                        {
                            Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                        }
                        else
                        {
                            Program.ReturnCode = ReturnCodes.Normal;
                        }
                    }
                    else
                    {
                        Program.ReturnCode = ReturnCodes.Normal;
                    }
                }

                this.IsRunning = false;
            }
            catch (Exception ex)
            {
                // Errors while reading the results are reported as fatal, and the run still stops.
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo(MSG_APP_ERROR, false, true);
                Program.ReturnCode = ReturnCodes.FatalError;

                this.IsRunning = false;
            }
        }

        /// <summary>
        /// Uses the same classification as CheckForUpdates_Failed: a remote-download cause gives
        /// ApplyDownloadError, and everything else gives FatalError.
        /// </summary>
        private void ApplyUpdates_Failed(Exception ex)
        {
            CliLog.LogDebug(ex.Message, ex);
            if (ex.InnerException != null)
            {
                string downloadurl;
                if (RemoteDownloadException.IsRemoteDownloadException(ex, out downloadurl))
                {
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);
                    Program.ReturnCode = ReturnCodes.ApplyDownloadError;
                }
                else
                {
                    CliLog.LogInfo(MSG_APP_ERROR, true, true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                }
            }
            else
            {
                CliLog.LogInfo(MSG_APP_ERROR, true, true);
                Program.ReturnCode = ReturnCodes.FatalError;
            }

            this.IsRunning = false;
        }

        /// <summary>
        /// Called when an operation has been cancelled.
        /// </summary>
        /// <param name="cancelEx">Cancel exception (most likely null).</param>
        private void DoApplyUpdate_Cancellation(Exception cancelEx)
        {
            // Shared by the scan and install steps, and called directly when a cancellation is
            // seen after the scan.
            CliLog.LogInfo("The apply updates operation was canceled.", false, true);
            Program.ReturnCode = ReturnCodes.ApplyUpdatesCancelledError;

            this.IsRunning = false;
        }

        /// <summary>
        /// This function will analyze the result of a failed BIOS update.  This function will detect if a failed BIOS update still requires a reboot.
        /// </summary>
        /// <param name="updateResult">The result from a BIOS update.</param>
        /// <returns>Returns true if the system requires a reboot.  Otherwise false</returns>
        private bool DoesFailedBiosUpdateRequireAReboot(UpdateComponentApplyResult updateResult)
        {            
            // Matches the warning that BitLocker is suspended at install time and a reboot
            // re-enables it. A failed BIOS install with BitLocker enabled and auto-suspend on
            // therefore still reports a needed reboot, and the BitLocker query may throw into the
            // caller's catch.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && IsBitLockerEnabled() 
                && this._autoSuspendBitlocker)
            {
                return true;
            }

            return false;
        }
    }
}
