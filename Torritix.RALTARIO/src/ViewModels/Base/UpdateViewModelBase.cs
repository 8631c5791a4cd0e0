/*
 * Runs the update screens of a WPF client as a state machine. A string State picks the screen, and
 * an ActivityState records which step of the check-for-updates, download-and-install or
 * driver-restore flow is running; counters and message properties feed the bindings. Each flow
 * starts from a command, passes the real work to virtual hooks and worker methods whose base
 * bodies are empty, and continues in completion, progress and failure callbacks, many of which
 * first check Activity so that a late callback from an abandoned step does nothing. The background
 * service is asked for its current operation so the view model can resume it, wait on it, cancel
 * it, or rebuild a result screen from its request and result data. Power, BitLocker, filter and
 * restore-setting events feed back into RefreshUpdateItems, which regroups the loaded updates into
 * dock, critical, recommended and optional sections; Initialize must run first, on the UI thread.
 */
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.WindowsManagement;
using Torritix.Clarity;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Utilities;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;
using Torritix.GUI.Core.Events;
using Torritix.GUI.Core.Extensions;
using Torritix.RALTARIO.ViewModels.Extensions;
using System;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32;
using Windows.System.Power;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Windows.Storage;
using ReturnCodes = Torritix.GUI.Core.Constants.ReturnCodes;
using VerifyDriverLibraryResult = Torritix.GUI.Core.Constants.VerifyDriverLibraryResult;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// Base view model for the update and restore screens; derived classes supply the scan,
    /// determine, download, verify, extract and install work by overriding the virtual methods, and
    /// feed results back through the protected callbacks.
    /// </summary>
    public class UpdateViewModelBase : ViewModel, IUpdateViewModel
    {
        public delegate void CancelRequestComplete();
        #region Private Data

        /// <summary>
        /// The logger is keyed to this base type, so entries written from derived classes through
        /// this field appear under the base class name.
        /// </summary>
        protected readonly Obviria.Logger.ILog _logger = LogManager.GetLogger(typeof(UpdateViewModelBase));

        /// <summary>
        /// Starts empty; StartOver replaces an empty or null State with "Welcome", and the getters
        /// of several message properties compare against these state names.
        /// </summary>
        private string _state = string.Empty;
        private string _progressText = string.Empty;
        private DateTime _lastSystemRestart = DateTime.Now.ToUniversalTime();
        private string _informationMessage = string.Empty;
        private string _warningMessage = string.Empty;
        private string _rebootMessage = string.Empty;

        // Section data        
        private List<UpdateComponentViewModel> _dockList = new List<UpdateComponentViewModel>();
        private bool _dockIsVisible = true;
        private bool _dockIsEnabled = true;
        private string _dockSelectedMessage = string.Empty;

        private string _autoRestartOptionLockedMessage = string.Empty;

        private string _noUpdatesMessage = string.Empty;
        private string _prereqMessage = string.Empty;
        private string _powerMessage = string.Empty;
        private string _peripheralConnectionMessage = string.Empty;
        /// <summary>
        /// Stays at DateTime.MaxValue until a driver library extraction returns at least one
        /// driver, when RestoreExtractDriverCab_Complete stores the library's creation date.
        /// </summary>
        private DateTime _driverLibraryCreationDate = DateTime.MaxValue;
        private string _chainedUpdateMessage = string.Empty;
        private string _autoRestartMessage = string.Empty;

        /// <summary>
        /// The bar starts in indeterminate mode; steps that report real percentages switch it off,
        /// and cancellation and blocking steps switch it back on.
        /// </summary>
        private bool _progressIsIndeterminate = true;
        /// <summary>
        /// Default scale of 0 to 100 for percentage progress; RestoreApplyDrivers instead sets the
        /// maximum to the driver count so each finished driver advances the bar by one.
        /// </summary>
        private double _progressMax = 100;
        /// <summary>
        /// Set to the release ID of the last update whose selection the user toggled, in
        /// UpdateComponent_PropertyChanged.
        /// </summary>
        private string _selectedReleaseID = string.Empty;

        /// <summary>
        /// The per-urgency section flags start true and are recomputed from the filter settings and
        /// the current update list on every RefreshUpdateItems call.
        /// </summary>
        private bool _criticalIsEnabled = true;
        private bool _criticalIsChecked = true;
        private bool _criticalIsVisible = true;
        private List<UpdateComponentViewModel> _criticalList = new List<UpdateComponentViewModel>();
        private bool _recommendedIsVisible = true;
        private bool _recommendedIsChecked = true;
        private bool _recommendedIsEnabled = true;

        private List<UpdateComponentViewModel> _recommendedList = new List<UpdateComponentViewModel>();
        private List<UpdateComponentViewModel> _optionalList = new List<UpdateComponentViewModel>();
        private bool _optionalIsChecked = true;
        private bool _optionalIsEnabled = true;
        private bool _optionalIsVisible = true;
        /// <summary>
        /// Holds the updates whose download succeeded; MainDownloadsReadyForInstall uses its count
        /// for the ready text and to tell a total from a partial download failure.
        /// </summary>
        private List<ComponentInfo> _downloadedUpdates = new List<ComponentInfo>();
        private string _downloadsReadyStatus = string.Empty;
        private string _downloadingStatus = string.Empty;
        /// <summary>
        /// Converts raw byte counts to display strings for the "bytes transferred" progress text in
        /// both download progress handlers.
        /// </summary>
        private ByteSizeConverter _bytes = new ByteSizeConverter();
        /// <summary>
        /// Deadline for the automatic restart; InstallUpdatesFinished sets it to now plus the
        /// configured wait, and SystemRestartCountDown compares the clock against it on every timer
        /// tick.
        /// </summary>
        private DateTime _restartAfterTime = DateTime.Now;
        private string _installStatus = string.Empty;
        private string _biosRebootWarning = string.Empty;

        /// <summary>
        /// RestoreScanSystem reads the public IsScanSystemRequired property, not this field, to
        /// decide whether a scan runs before restore.
        /// </summary>
        protected bool _isScanSystemRequired = true;

        #endregion

        #region Constructor

        /// <summary>
        /// Wires up the OS power events, the BitLocker watcher and the two static MainViewModelBase
        /// events before the view model is used; Initialize does the rest of the start-up later.
        /// </summary>
        public UpdateViewModelBase()
        {
            InitializePowerStateChangeEventHandler();
            SetupBitLockerWatcher();

            // The static events notify every subscribed view model instance when the download
            // filter or the restore availability changes.
            MainViewModelBase.OnDownloadFilterChanged += MainViewModel_OnDownloadFilterChanged;
            MainViewModelBase.OnAdvancedDriverRestoreIsAvailableChanged += MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged;

            // Takes an initial snapshot of the restore setting;
            // MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged refreshes it when the
            // setting changes.
            _advancedDriverRestoreIsEnabled = Torritix.Obviria.UserSettings.Configuration.Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
        }

        /// <summary>
        /// The finalizer runs on the finalizer thread; CleanupBitLockerWatcher catches everything,
        /// so no exception escapes from here, which would otherwise end the process.
        /// </summary>
        ~UpdateViewModelBase()
        {
            CleanupBitLockerWatcher();
        }

        /// <summary>
        /// Picks the event source that matches the API GetPowerAdapterConnectionStatus queries, so
        /// the status read in the handler comes from the same platform family that raised the
        /// event.
        /// </summary>
        private void InitializePowerStateChangeEventHandler()
        {
            // Look for power state change event generated by the application
            if (App.Current.Universal)
            {
                InitializeUWPPowerStateChangeEventHandler();
            }
            else
            {
                InitializeWin32PowerStateChangeEventHandler();
            }
        }
        private void InitializeUWPPowerStateChangeEventHandler()
        {
            _logger.Info("Power state handler : UWP");
            // The handler takes (object, object), so by delegate contravariance it can subscribe
            // both to this event and to SystemEvents.PowerModeChanged.
            PowerManager.PowerSupplyStatusChanged += PowerManager_PowerSupplyStatusChanged;
        }
        private void InitializeWin32PowerStateChangeEventHandler()
        {
            _logger.Info("Power State handler : Classic");
            // SystemEvents.PowerModeChanged fires on suspend, resume and power-status changes; the
            // handler re-reads the adapter state each time rather than inspecting the event
            // arguments.
            SystemEvents.PowerModeChanged += PowerManager_PowerSupplyStatusChanged;
        }


        /// <summary>
        /// Creates the watcher only once; if construction throws, the field stays null and every
        /// later use goes through a null-conditional call, so the screens work without BitLocker
        /// notifications.
        /// </summary>
        private void SetupBitLockerWatcher()
        {
            try
            {
                if (null != _bitLockerStatusWatcher)
                {
                    return;
                }
                // The watcher calls OnBitLockerStatusChanged when it sees a change; LoadUpdates
                // starts it and DoDownloadAndInstall stops it.
                _bitLockerStatusWatcher = new BitLockerStatusWatcher(OnBitLockerStatusChanged);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to set up a BitLocker status watcher.", ex);
                _bitLockerStatusWatcher = null;
            }
        }

        /// <summary>
        /// Both paths leave the field null, so a repeated call, such as the finalizer running after
        /// an earlier cleanup, does nothing.
        /// </summary>
        private void CleanupBitLockerWatcher()
        {
            try
            {
                _bitLockerStatusWatcher?.Dispose();
                _bitLockerStatusWatcher = null;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while trying to clean up the BitLocker status watcher.", ex);
                _bitLockerStatusWatcher = null;
            }
        }

        /// <summary>
        /// Both BitLocker properties log and rethrow on failure; this catch turns that into a
        /// warning so that DoCheckForUpdates continues even when the status cannot be read.
        /// </summary>
        private void LogBitLockerStatus()
        {
            try
            {
                var message = (IsBitLockerOperationInProgress ?
                    "BitLocker operation is in progress on at least one OS volume" :
                    "BitLocker operation is not in progress on any OS volume");
                _logger.Info(message);

                message = (IsBitLockerEnabled ?
                    "BitLocker is enabled on at least one OS volume" :
                    "BitLocker is not enabled on any OS volume");
                _logger.Info(message);
            }
            catch (Exception ex)
            {
                _logger.Warn("Unable to log the BitLocker status.", ex);
            }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Idempotent start-up: the first call captures the dispatcher of the calling thread, so it
        /// must be made on the UI thread, because later Shutdown calls from timer and worker
        /// threads are marshalled through it.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            _uiDispatcher = Dispatcher.CurrentDispatcher;

            // StartOver runs first so that State is non-empty before the sandbox, restart and
            // service checks may change it.
            StartOver();
            // With an unrecoverable sandbox directory this may shut the application down when
            // unattended, or show an alert when interactive.
            SetupSandboxDirectory();

            // A pending restart leaves the view on the restart-required screen and skips every
            // automatic check below.
            if (IsRequiredRestartPending())
            {
                return;
            }

            // Scheduled and chained runs start a check straight away and do not look for a service
            // operation to resume; the service check below runs only on an interactive launch.
            if (App.IsRunningUnattended)
            {
                _logger.Info("localScheduledUpdate");
                CheckForUpdatesStart();
                return;
            }

            if (App.IsRunningChainedUpdate)
            {
                CheckForUpdatesStart();
                return;
            }

            // On an interactive launch, an operation the service is still running for this
            // application is picked up so its progress or result screen is shown again.
            CheckForServiceOperationInProgress();
        }

        /// <summary>
        /// Acts only on the available-updates screen: pushes the current BitLocker auto-suspend
        /// setting into the shared static flag, then rebuilds the sections with the stored dock
        /// checkbox value.
        /// </summary>
        public void RefreshViewOnSettingsChanges()
        {
            if (State == "Maintenance_Check_AvailableUpdates")
            {
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        /// <summary>
        /// The stored RequiredRebootPending string is the last reboot time recorded when an update
        /// reported that a reboot is required; if the machine still reports that same reboot time,
        /// it has not restarted since. Example: stored value and current value are the same string,
        /// so the restart is pending; after a reboot the current time changes, the strings differ
        /// and startup continues. Any exception, including Enum.Parse rejecting the configured
        /// window state, makes the method return false, while a State and warning set before the
        /// throw stay in place.
        /// </summary>
        private bool IsRequiredRestartPending()
        {
            var isRestartPending = false;
            try
            {
                LastSystemRebootTime = Torritix.App.Core.ServiceAccessor.WindowsManagement.LastRebootTime();
                if ((string)DCUCfg.RequiredRebootPending == LastSystemRebootTime.ToString())
                {
                    isRestartPending = true;
                    _isRestartRequired = true;
                    State = "Last_Update_Requires_Restart";
                    WarningMessage = (string)App.Current.FindResource("localSystemRestartRequiredNote");

                    // A minimized, unattended launch with a pending restart exits at once with
                    // code 1 instead of showing the restart screen.
                    if ((WindowState)Enum.Parse(typeof(WindowState), DCUCfg.DefaultWindowState) == WindowState.Minimized && App.IsRunningUnattended)
                    {
                        App.Current.Shutdown(1);
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception occurred while checking if a required restart is pending.", ex);
                isRestartPending = false;
            }

            return isRestartPending;
        }

        /// <summary>
        /// Asks the service for its current operation; only operations owned by this application
        /// are resumed, others are logged and ignored, and any exception is logged so start-up
        /// still completes.
        /// </summary>
        private void CheckForServiceOperationInProgress()
        {
            try
            {
                OperationProgress operationProgress = null;
                // The progress value is captured through the closure variable and read right after
                // the call.
                new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                    (T) => { operationProgress = T.GetCurrentOperationProgress(); }
                );
                if (operationProgress == null)
                {
                    _logger.Info("No operation is currently in progress in the service.");
                    return;
                }

                LogOperationProgressState(operationProgress);

                if (operationProgress.Owner == App.ApplicationInfo.Name)
                {
                    ContinueUiExperienceOfOperationIfApplicable(operationProgress);
                }
                else
                {
                    _logger.Info(String.Format("Ignoring the '{0}' operation ", operationProgress.InvocationName) +
                                 "because it is owned by a another application.");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while checking the operation status of the service.", ex);
            }
        }

        /// <summary>
        /// Logs one line per operation; completion is checked before cancellation, so a completed
        /// operation that had a cancel request is logged as completed.
        /// </summary>
        private void LogOperationProgressState(OperationProgress operationProgress)
        {
            var owner = "another";
            if (operationProgress.Owner == App.ApplicationInfo.Name)
            {
                owner = "this";
            }

            if (operationProgress.IsCompleted)
            {
                _logger.Info(String.Format("A '{0}' operation, owned by {1} application ", operationProgress.InvocationName, owner) +
                             String.Format("('{0}'), is in the completed state.", operationProgress.Owner));
                return;
            }

            if (operationProgress.IsCancellationRequested)
            {
                _logger.Info(String.Format("A '{0}' operation, owned by {1} application ", operationProgress.InvocationName, owner) +
                             String.Format("('{0}'), is currently being canceled.", operationProgress.Owner));
                return;
            }

            _logger.Info(String.Format("A '{0}' operation, owned by {1} application ", operationProgress.InvocationName, owner) +
                         String.Format("('{0}'), is currently in progress.", operationProgress.Owner));
        }

        /// <summary>
        /// Resumes the UI for the two operation types this view model knows. A running
        /// applicable-updates query goes back into the check flow; an apply operation either
        /// rebuilds the completion screen or goes back into the download and install flow, and
        /// completed or cancelling queries and cancelling apply operations are only logged.
        /// </summary>
        private void ContinueUiExperienceOfOperationIfApplicable(OperationProgress operationProgress)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(operationProgress.InvocationName))
                {
                    _logger.Warn("Operation is undefined. Ignoring the operation.");
                    return;
                }

                if (operationProgress.InvocationName.Equals("GetApplicableUpdatesData"))
                {
                    if (operationProgress.IsCompleted)
                    {
                        _logger.Info(String.Format("Ignoring the '{0}' operation because it has completed.", operationProgress.InvocationName));
                    }
                    else if (operationProgress.IsCancellationRequested)
                    {
                        _logger.Info(String.Format("Ignoring the '{0}' operation because it is being canceled.", operationProgress.InvocationName));
                    }
                    else
                    {
                        _logger.Info(String.Format("Pick up at the current stage of the '{0}' operation.", operationProgress.InvocationName));
                        // Setting the flag first makes DoCheckForUpdates skip
                        // BlockOnOperationInProgress, which would otherwise find this very
                        // operation running and show the blocking screen instead of joining it.
                        _isGetApplicableUpdatesOperationInProgress = true;
                        DoCheckForUpdates();
                    }
                }
                else if (operationProgress.InvocationName.Equals("ApplyUpdates"))
                {
                    if (operationProgress.IsCompleted)
                    {
                        ProcessCompletedApplyUpdatesOperation(operationProgress);
                    }
                    else if (operationProgress.IsCancellationRequested)
                    {
                        _logger.Info(String.Format("Ignoring the '{0}' operation because it is being canceled.", operationProgress.InvocationName));
                    }
                    else
                    {
                        ProcessInProgressApplyUpdatesOperation(operationProgress);
                    }
                }
                else
                {
                    _logger.Info(String.Format("Ignoring the '{0}' operation.", operationProgress.InvocationName));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while attempting to continue the UI experience of an operation.", ex);
            }
        }

        /// <summary>
        /// The view model data must be rebuilt from the service request before DoDownloadAndInstall
        /// runs, because the install screens read AvailableUpdates and AutoRestart.
        /// </summary>
        private void ProcessInProgressApplyUpdatesOperation(OperationProgress operationProgress)
        {
            _logger.Info(String.Format("Pick up at the current stage of the '{0}' operation.", operationProgress.InvocationName));
            if (!PopulateViewModelDataForApplyUpdatesOperation())
            {
                _logger.Warn("Failed to populate view model data. Cannot pick up at the current stage of the operation.");
                return;
            }

            // The flag makes DoDownloadAndInstall skip the blocking check for this resumed
            // operation; InstallUpdatesFinished clears it.
            _isApplyUpdatesOperationInProgress = true;
            DoDownloadAndInstall();
        }

        /// <summary>
        /// Rebuilds the completion-with-restart screen for a finished apply operation: reads the
        /// result by operation ID, reads the request for the reboot consent, recounts the outcomes,
        /// and only changes the screen when a restart is needed.
        /// </summary>
        private void ProcessCompletedApplyUpdatesOperation(OperationProgress operationProgress)
        {
            UpdatesApplyResult operationResult = null;
            try
            {
                new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                    (T) => { operationResult = T.GetOperationResult(operationProgress.OperationId) as UpdatesApplyResult; }
                );
                if (operationResult == null)
                {
                    _logger.Warn("Attempt to get the current operation result data from the service returned null.");
                    return;
                }

                // A null or empty result list leaves the current screen unchanged.
                if (operationResult.UpdateComponentApplyResultList == null || !operationResult.UpdateComponentApplyResultList.Any())
                {
                    _logger.Warn("The list of update components in the operation request data returned by the service is null or empty.");
                    return;
                }

                _logger.Info("Retrieved operation result data from the service. " +
                             String.Format("Count of update components : {0}", operationResult.UpdateComponentApplyResultList.Count));

                // The request is needed here only for its RebootConsent, which becomes AutoRestart
                // on the rebuilt screen.
                UpdatesApplyRequest operationRequest = GetApplyUpdatesOperationRequest();
                if (operationRequest == null)
                {
                    _logger.Warn("Unable to get valid operation request data from the service.");
                    return;
                }

                // Recomputes the install counters and _isRestartRequired from the result list; the
                // branch below depends on that flag.
                ComputeApplyUpdatesGlobalVariables(operationResult);

                if (_isRestartRequired)
                {
                    // Stops the filter and restore-availability handlers from moving the view away
                    // from the completion screen set below.
                    _supressEventHandlerStateChanges = true;
                    UpdateResult = new UpdateResult(_numberOfInstallUpdates, _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                    WarningMessage = string.Empty;
                    _logger.Info("Launch into the 'Installation Complete with Reboot Required' state.");
                    State = "Maintenance_Update_CompleteWithRestart";
                    // Only the message is restored here; the restart countdown timer is created
                    // only in InstallUpdatesFinished.
                    AutoRestart = operationRequest.RebootConsent;
                    if (AutoRestart)
                    {
                        AutoRestartMessage = (string)App.Current.FindResource("localAutomaticReboot");
                    }
                }
                else
                {
                    _logger.Info(String.Format("No reboot is required. Ignore the completed '{0}' operation.", operationProgress.InvocationName));
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while getting current operation result data from the service.", ex);
            }
        }

        /// <summary>
        /// Tallies an apply result list into the shared counters. Example: codes Success,
        /// RebootRequired and a code that ApplyResultCodeUnit reports as failed give 3 updates, 2
        /// successful, 1 failed and a required restart; a code that is none of these is counted in
        /// neither total.
        /// </summary>
        private void ComputeApplyUpdatesGlobalVariables(UpdatesApplyResult operationResult)
        {
            _numberOfInstallUpdates = operationResult.UpdateComponentApplyResultList.Count;
            _numberOfInstallSuccessful = 0;
            _numberOfInstallFailed = 0;
            _isRestartRequired = false;

            // Inside the ForEach lambda, return only moves on to the next result, not out of the
            // method.
            operationResult.UpdateComponentApplyResultList.ForEach(updateResult =>
            {
                if (updateResult.Code == ApplyResultCode.Success)
                {
                    _numberOfInstallSuccessful++;
                    return;
                }

                if (updateResult.Code == ApplyResultCode.RebootRequired)
                {
                    _isRestartRequired = true;

                    //reset the pending restart
                    DCUCfg.RequiredRebootPending = Torritix.App.Core.ServiceAccessor.WindowsManagement.LastRebootTime().ToString();
                    _numberOfInstallSuccessful++;
                    if (updateResult.UpdateComponent.IsRebootRequiredToContinue)
                    {
                        // A component that needs a reboot before the chain can go on sets the
                        // chained-update flag in the configuration.
                        DCUCfg.ChainedUpdateAndRebootRequired = true;
                    }
                }
                else if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                {
                    _numberOfInstallFailed++;
                }
            });
        }

        /// <summary>
        /// Returns false, leaving the current screen, when the request, its component list or the
        /// rebuilt update list is missing or empty; exceptions are logged and also give false.
        /// </summary>
        private bool PopulateViewModelDataForApplyUpdatesOperation()
        {
            try
            {
                UpdatesApplyRequest operationRequest = GetApplyUpdatesOperationRequest();
                if (operationRequest == null)
                {
                    _logger.Warn("Unable to get valid operation request data from the service.");
                    return false;
                }

                if (operationRequest.UpdateComponents == null || !operationRequest.UpdateComponents.Any())
                {
                    _logger.Warn("The update components list in the operation request data from the service is null or empty.");
                    return false;
                }

                AutoRestart = operationRequest.RebootConsent;
                // Keeps the raw service components alongside the rebuilt view models.
                UpdatesFromService = operationRequest.UpdateComponents;
                AvailableUpdates = ReconstructAvailableUpdatesList(operationRequest.UpdateComponents);
                // ReconstructAvailableUpdatesList returns null when mapping or the BitLocker
                // queries throw.
                if (AvailableUpdates == null)
                {
                    return false;
                }

                // The peripheral message is stored only when at least one selected update requires
                // the power adapter and the adapter reports connected.
                if (AvailableUpdates.Count(update => update.RequiresPowerAdapter && update.IsSelected) > 0 && IsSystemPowerAdapterConnected)
                {
                    _peripheralConnectionMessage = (string)App.Current.FindResource("localPeripheralConnectionWarningMessage");
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while trying to populate the view model data for 'apply updates' operation.", ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the service's current request only when it is an apply request (the as-cast
        /// gives null otherwise), belongs to this application and has a component list; an empty
        /// list passes here and is rejected by the callers that need items.
        /// </summary>
        private UpdatesApplyRequest GetApplyUpdatesOperationRequest()
        {
            UpdatesApplyRequest operationRequest = null;
            try
            {
                new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                    (T) => { operationRequest = T.GetCurrentOperationRequest() as UpdatesApplyRequest; }
                );
                if (operationRequest == null)
                {
                    _logger.Warn("Attempt to get the current operation request data from the service returned null.");
                    return null;
                }

                // The cast to the base OperationRequest type reads the application name the
                // request was made for.
                if (((OperationRequest)operationRequest).ApplicationName != App.ApplicationInfo.Name)
                {
                    _logger.Warn(String.Format("Application name {0} in the operation request data ", ((OperationRequest)operationRequest).ApplicationName) +
                                 String.Format("returned by the service does not match the current application name {0}.", App.ApplicationInfo.Name));
                    return null;
                }

                if (operationRequest.UpdateComponents == null)
                {
                    _logger.Warn("The list of update components in the operation request data returned by the service is null.");
                    return null;
                }

                _logger.Info("Retrieved operation request data from the service. " +
                             String.Format("Count of update components : {0}, ", operationRequest.UpdateComponents.Count) +
                             String.Format("Reboot consent : {0}", operationRequest.RebootConsent));
                return operationRequest;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while getting current operation request data from the service.", ex);
                return null;
            }
        }

        /// <summary>
        /// Builds view models for the components of a resumed apply request. MapComponentInfoList
        /// returns an empty list in this base class, so items appear only when a derived class
        /// overrides it. The shared static flags on UpdateComponentViewModel are set before
        /// selection because every item reads them.
        /// </summary>
        private List<UpdateComponentViewModel> ReconstructAvailableUpdatesList(List<TorritixUpdatePackageInfo> updateComponents)
        {
            try
            {
                List<UpdateComponentViewModel> updates = MapComponentInfoList(updateComponents).ToUpdateComponent();

                // The dock section counts as selected for the reconstructed list.
                UpdateComponentViewModel.IsDockSelected = true;
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                // Every reconstructed update is marked selected so the install screens treat all
                // components of the request as chosen.
                updates.ForEach(update =>
                {
                    update.IsSelected = true;
                });

                // May set the message explaining why the automatic restart option is locked when a
                // selected BIOS update and BitLocker auto-suspend are both in play.
                CheckIfBiosUpdateRequiresAutoRestart(updates);
                return updates;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while trying to reconstruct the 'available updates' list.", ex);
                return null;
            }
        }

        #endregion

        #region Public

        #region Events

        /// <summary>
        /// Callback signatures for download and install notifications, carrying the overall status,
        /// the updates that downloaded and a map of failures to their status.
        /// </summary>
        public delegate void DownloadsComplete(DownloadStatus status,
            List<ComponentInfo> successfullyDownloadedUpdates,
            Dictionary<ComponentInfo, DownloadStatus> failed);

        public delegate void UpdatePackageComplete(TorritixUpdatePackage update);

        public delegate void InstallUpdatesComplete(List<TorritixUpdatePackage> updates);

        public delegate void DownloadsProgress(DownloadProgress progress);

        public delegate void UpdatePackageStateChange(TorritixUpdatePackage update);

        public delegate void InstallUpdatesProgress(UpdatesProgress progress);

        #endregion

        #endregion

        #region Protected Data

        /// <summary>
        /// Backing field of IsUpdateOperationInProgress; derived classes may write it directly,
        /// which skips the notifications and the sidebar change made by the property setter.
        /// </summary>
        protected bool _isUpdateOperationInProgress = false;
        /// <summary>
        /// Set when an update or driver reports that a reboot is required, or when a restart is
        /// already pending at start-up; while true, the filter and restore-availability handlers do
        /// nothing and InstallUpdatesFinished may start the restart countdown.
        /// </summary>
        protected bool _isRestartRequired = false;
        /// <summary>
        /// True while a resumed or started apply operation is in progress; it lets
        /// DoDownloadAndInstall skip the blocking check and sends a cancelled install back to
        /// Welcome.
        /// </summary>
        protected bool _isApplyUpdatesOperationInProgress = false;
        /// <summary>
        /// True while a resumed applicable-updates query is in progress; DoCheckForUpdates then
        /// skips the blocking check and CheckForUpdatesFinish clears it.
        /// </summary>
        protected bool _isGetApplicableUpdatesOperationInProgress = false;
        private bool _isInitialized = false;
        /// <summary>
        /// Captured in Initialize; timer and worker-thread code uses it to run App.Current.Shutdown
        /// on the UI thread.
        /// </summary>
        private Dispatcher _uiDispatcher;
        private bool _advancedDriverRestoreIsEnabled;
        /// <summary>
        /// Disables both cancel commands through their CanExecute checks; the Canceled branches of
        /// the finish methods reset it.
        /// </summary>
        protected bool _cancelInProgress = false;
        /// <summary>
        /// When true, the filter-changed and restore-availability handlers leave the current result
        /// screen alone; StartOver and DoCheckForUpdates clear it.
        /// </summary>
        private bool _supressEventHandlerStateChanges = false;
        /// <summary>
        /// The raw dock checkbox value; the DockIsChecked getter reports true during an update
        /// operation, so refresh calls pass this field to avoid persisting that forced value.
        /// </summary>
        private bool _dockIsChecked = true;
        /// <summary>
        /// Backing field of DockCheckedAndVisible, recomputed by GetIsDockCheckedAndVisible on each
        /// refresh.
        /// </summary>
        private bool _dockCheckedAndVisible = false;

        /// <summary>
        /// Filled from the OS last-reboot time in IsRequiredRestartPending.
        /// </summary>
        protected DateTime LastSystemRebootTime { get; set; }

        #endregion

        #region Public Properties
        /// <summary>
        /// Raises DockIsChecked as well because its getter depends on this flag, and disables the
        /// sidebar links while an operation runs so the user cannot navigate away.
        /// </summary>
        public bool IsUpdateOperationInProgress
        {
            get { return _isUpdateOperationInProgress; }
            protected set
            {
                SetProperty(ref _isUpdateOperationInProgress, value, nameof(IsUpdateOperationInProgress), nameof(DockIsChecked));

                App.Current.ViewModelLocator.SideBarViewModel.IsLinksEnabled = !value;
            }
        }

        private List<UpdateComponentViewModel> _availableUpdates;

        public List<UpdateComponentViewModel> AvailableUpdates
        {
            get
            {
                return _availableUpdates;
            }
            protected set
            {
                SetProperty(ref _availableUpdates, value, nameof(AvailableUpdates));
            }
        }

        private bool _autoReboot;

        public bool AutoRestart
        {
            get { return _autoReboot; }
            set { SetProperty(ref _autoReboot, value, nameof(AutoRestart)); }
        }
        private bool _lockAutoRestartOption;
        public bool LockAutoRestartOption
        {
            get { return _lockAutoRestartOption; }
            set { SetProperty(ref _lockAutoRestartOption, value, nameof(LockAutoRestartOption)); }
        }
        public string AutoRestartOptionLockedMessage
        {
            get
            {
                return _autoRestartOptionLockedMessage;
            }
            private set
            {
                SetProperty(ref _autoRestartOptionLockedMessage, value, nameof(AutoRestartOptionLockedMessage));
            }
        }

        public bool AdvancedDriverRestoreIsEnabled
        {
            get
            {
                return _advancedDriverRestoreIsEnabled;
            }
            private set
            {
                SetProperty(ref _advancedDriverRestoreIsEnabled, value, nameof(AdvancedDriverRestoreIsEnabled));
            }
        }

        /// <summary>
        /// The names listed here belong to computed properties whose getters read State, so
        /// bindings re-read them when the screen changes.
        /// </summary>
        public string State
        {
            get { return _state; }
            set
            {
                SetProperty(ref _state, value, nameof(PeripheralConnectionMessage), nameof(DockSelectedMessage),
                    nameof(BIOSRebootWarning),
                    nameof(State),
                    nameof(AvailableUpdates));
            }
        }



        public DateTime DriverLibraryCreationDate
        {
            get
            {
                return _driverLibraryCreationDate;
            }
            protected set
            {
                SetProperty(ref _driverLibraryCreationDate, value, nameof(DriverLibraryCreationDate));
            }
        }

        public string AutoRestartMessage
        {
            get
            {
                return _autoRestartMessage;
            }
            private set
            {
                SetProperty(ref _autoRestartMessage, value, nameof(AutoRestartMessage));
            }
        }

        /// <summary>
        /// The restart note is shown only on the available-updates screen, with the dock checkbox
        /// checked and outside a chained update.
        /// </summary>
        public string RebootMessage
        {
            get
            {
                if (DockIsChecked == true && App.IsRunningChainedUpdate == false && State == "Maintenance_Check_AvailableUpdates")
                {
                    return (string)App.Current.FindResource("localRebootMessage");
                }
                else
                {
                    return string.Empty;
                }
            }
            private set
            {
                SetProperty(ref _rebootMessage, value, nameof(RebootMessage));
            }
        }

        public string NoUpdatesMessage
        {
            get
            {
                return _noUpdatesMessage;
            }
            private set
            {
                SetProperty(ref _noUpdatesMessage, value, nameof(NoUpdatesMessage));
            }
        }

        public string PrerequisiteMessage
        {
            get
            {
                return _prereqMessage;
            }
            private set
            {
                SetProperty(ref _prereqMessage, value, nameof(PrerequisiteMessage));
            }
        }

        public string PowerAdapterMessage
        {
            get
            {
                return _powerMessage;
            }
            private set
            {
                SetProperty(ref _powerMessage, value, nameof(PowerAdapterMessage));
            }
        }

        /// <summary>
        /// Computed on every read: the warning appears only on the four check, download and install
        /// screens, and only when a selected update requires the power adapter; a null update list
        /// gives an empty string.
        /// </summary>
        public string PeripheralConnectionMessage
        {
            get
            {
                if ((State == "Maintenance_Check_AvailableUpdates") ||
                    (State == "Maintenance_Update_Downloading") ||
                    (State == "Maintenance_Update_DownloadsReady") ||
                    (State == "Maintenance_Update_Installing"))
                {
                    if (AvailableUpdates?.Any(update => update.RequiresPowerAdapter && update.IsSelected) == true)
                    {
                        return (string)App.Current.FindResource("localPeripheralConnectionWarningMessage");
                    }
                }
                return string.Empty;
            }
            private set
            {
                SetProperty(ref _peripheralConnectionMessage, value, nameof(PeripheralConnectionMessage));
            }
        }

        private ICommand _exitCommand;

        /// <summary>
        /// Created on first access; executing it ends the application with exit code 0.
        /// </summary>
        public ICommand ExitCommand
        {
            get
            {
                if (_exitCommand == null)
                    _exitCommand = new DelegateCommand(DoExit);
                return _exitCommand;
            }
        }


        private DelegateCommand _retryRestoreDownloadCommand;

        /// <summary>
        /// Offered as the retry action after a failed driver library download; executing it clears
        /// the warning and calls the PostDoRetryRestoreDownload hook.
        /// </summary>
        public ICommand RetryDownloadLibraryCommand
        {
            get
            {
                if (_retryRestoreDownloadCommand == null)
                {
                    _logger.Info("Setting the property value of RetryDownloadLibraryCommand: " + DateTime.Now);
                    _retryRestoreDownloadCommand = new DelegateCommand(DoRetryRestoreDownload);
                }

                return _retryRestoreDownloadCommand;
            }
        }

        /// <summary>
        /// One-based index of the item currently being installed; the restore flow uses it for the
        /// "n of m" status text and stops updating that text once it passes the total.
        /// </summary>
        protected int _numberOfInstallProgress = 0;
        protected int _numberOfInstallSuccessful = 0;
        protected int _numberOfInstallFailed = 0;
        /// <summary>
        /// Total items in the current install or restore; MainDownloadsReadyForInstall subtracts
        /// the downloaded count from it to get the number of failed downloads.
        /// </summary>
        protected int _numberOfInstallUpdates = 0;

        private UpdateResult _updateResult;

        private DelegateCommand<bool> _selectAllOptionalCommand;

        /// <summary>
        /// The command parameter is the new checkbox state for the optional section; every optional
        /// update receives it and the sections are rebuilt.
        /// </summary>
        public ICommand SelectAllOptionalCommand
        {
            get
            {
                if (_selectAllOptionalCommand == null)
                {
                    _selectAllOptionalCommand = new DelegateCommand<bool>(DoSelectAllOptionalUpdates);
                }
                return _selectAllOptionalCommand;
            }
        }

        private DelegateCommand _cancelMaintenanceCmd;

        /// <summary>
        /// Disabled during a chained update and while a cancel request is already in flight.
        /// </summary>
        public ICommand CancelMaintenanceCommand
        {
            get
            {
                if (_cancelMaintenanceCmd == null)
                {
                    _cancelMaintenanceCmd = new DelegateCommand(CancelMaintenanceOperation, CanCancelMaintenanceOperation);
                }
                return _cancelMaintenanceCmd;
            }
        }

        private DelegateCommand<bool> _selectAllRecommendedCommand;

        public ICommand SelectAllRecommendedCommand
        {
            get
            {
                if (_selectAllRecommendedCommand == null)
                {
                    _selectAllRecommendedCommand = new DelegateCommand<bool>(DoSelectAllRecommendedUpdates);
                }
                return _selectAllRecommendedCommand;
            }
        }

        private DelegateCommand<bool> _selectAllCriticalCommand;

        public ICommand SelectAllCriticalCommand
        {
            get
            {
                if (_selectAllCriticalCommand == null)
                {
                    _selectAllCriticalCommand = new DelegateCommand<bool>(DoSelectAllCriticalUpdates);
                }
                return _selectAllCriticalCommand;
            }
        }

        /// <summary>
        /// Each read queries the operating system afresh through GetPowerAdapterConnectionStatus
        /// and logs which API answered.
        /// </summary>
        public bool IsSystemPowerAdapterConnected
        {
            get
            {
                return GetPowerAdapterConnectionStatus();
            }
            set
            {
                _isPowerAdapterconnected = value;
            }
        }

        

        /// <summary>
        /// Reads the live BitLocker state on every access; failures are logged and rethrown, so
        /// callers such as LoadUpdates and the refresh path rely on their own catch blocks.
        /// </summary>
        protected virtual bool IsBitLockerOperationInProgress
        {
            get
            {
                try
                {
                    return BitLocker.IsBitLockerOperationInProgress();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker operation status.", ex);
                    throw;
                }
            }
            set
            {
                _isBitLockerOperationInProgress = value;
            }
        }

        protected virtual bool IsBitLockerEnabled
        {
            get
            {
                try
                {
                    return BitLocker.IsBitLockerEnabled();
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception occurred while trying to retrieve the BitLocker status.", ex);
                    throw;
                }
            }
            set
            {
                _isBitLockerEnabled = value;
            }
        }

        /// <summary>
        /// Read from the user settings on every access, so a settings change is seen on the next
        /// refresh.
        /// </summary>
        protected bool IsAutomaticallySuspendBitLockerEnabled
        {
            get
            {
                return Settings.General.SuspendBitLocker;
            }
        }

        /// <summary>
        /// The getter forces true while an update operation runs. The setter refuses to check the
        /// box when there are no dock updates, or when checking it while any dock update disallows
        /// installation; both cases disable the checkbox and store false. Example: a dock list of
        /// two where one item has IsInstallAllowedDockUpdates false, set to true, gives enabled
        /// false and checked false; set to false, it goes through the other branch and leaves the
        /// checkbox enabled.
        /// </summary>
        public bool DockIsChecked
        {
            get
            {
                if (IsUpdateOperationInProgress)
                {
                    return true;
                }
                return _dockIsChecked;
            }
            set
            {
                if (DockList.Count <= 0 || (value && DockList.Any(x => !x.IsInstallAllowedDockUpdates) == true))
                {
                    DockIsEnabled = false;
                    SetProperty(ref _dockIsChecked, false, nameof(DockIsChecked));
                }
                else
                {
                    DockIsEnabled = true;
                    // The dock selection is shared through a static on UpdateComponentViewModel so
                    // every item sees the same value.
                    UpdateComponentViewModel.IsDockSelected = value;
                    SetProperty(ref _dockIsChecked, value, nameof(DockIsChecked), nameof(DockSelectedMessage));

                    if (value == false)
                    {
                        DockSelectedMessage = string.Empty;
                    }
                }
            }
        }

        public List<UpdateComponentViewModel> DockList
        {
            get
            {
                return _dockList;
            }
            private set
            {
                SetProperty(ref _dockList, value, nameof(DockList));
            }
        }

        public bool DockIsVisible
        {
            get
            {
                return _dockIsVisible;
            }
            set
            {
                SetProperty(ref _dockIsVisible, value, nameof(DockIsVisible));
            }
        }

        /// <summary>
        /// Also raises DockIsChecked so the bound checkbox state is re-read when its enabled state
        /// changes.
        /// </summary>
        public bool DockIsEnabled
        {
            get
            {
                return _dockIsEnabled;
            }
            set
            {
                SetProperty(ref _dockIsEnabled, value, nameof(DockIsEnabled), nameof(DockIsChecked));
            }
        }

        /// <summary>
        /// Computed on every read: the important-dock note appears only outside a chained update,
        /// with the dock section checked and visible, on the available-updates or
        /// total-download-failure screen, and when some update needs a reboot to continue.
        /// </summary>
        public string DockSelectedMessage
        {
            get
            {
                if (App.IsRunningChainedUpdate == false)
                {
                    if (DockIsChecked == true && DockIsVisible == true)
                    {
                        if ((State == "Maintenance_Check_AvailableUpdates") || (State == "Maintenance_Update_Downloads_TotalFail"))
                        {
                            if (AvailableUpdates != null)
                            {
                                if (AvailableUpdates.Any(x => x.Info.RequiresRebootToContinue) == true)
                                {
                                    return (string)App.Current.FindResource("localDockCheckedImportantMessage");
                                }
                            }
                        }
                    }
                }

                return string.Empty;
            }
            private set
            {
                SetProperty(ref _dockSelectedMessage, value, nameof(DockSelectedMessage));
            }
        }

        public bool DockCheckedAndVisible
        {
            get
            {
                return _dockCheckedAndVisible;
            }
            set
            {
                SetProperty(ref _dockCheckedAndVisible, value, nameof(DockCheckedAndVisible));
            }
        }

        /// <summary>
        /// Returns true when the dock section is hidden or checked; otherwise it returns true only
        /// when no update is a dock update that is disabled while installation is allowed. Example:
        /// a visible, unchecked dock section whose list holds a dock update with IsUpdateEnabled
        /// false and IsInstallAllowedDockUpdates true gives false.
        /// </summary>
        private bool GetIsDockCheckedAndVisible()
        {
            var result = false;
            if (DockIsVisible == false || (DockIsVisible == true && DockIsChecked == true))
            {
                result = true;
            }
            else if (AvailableUpdates?.Count > 0)
            {
                if (AvailableUpdates.Any(x => x.Info.IsDockUpdate == true && x.IsUpdateEnabled == false && x.IsInstallAllowedDockUpdates == true) == false)
                {
                    result = true;
                }
            }

            return result;
        }

        public string ProgressText
        {
            get
            {
                return _progressText;
            }
            set
            {
                SetProperty(ref _progressText, value, nameof(ProgressText));
            }

        }

        public bool ProgressIsIndeterminate
        {
            get
            {
                return _progressIsIndeterminate;
            }
            set
            {
                SetProperty(ref _progressIsIndeterminate, value, nameof(ProgressIsIndeterminate));
            }
        }

        public bool ProgressTextSpinnerIsVisible
        {
            get
            {
                return _progressTextSpinnerIsVisible;
            }
            set
            {
                SetProperty(ref _progressTextSpinnerIsVisible, value, nameof(ProgressTextSpinnerIsVisible));
            }
        }

        public double ProgressMinimum
        {
            get
            {
                return _progressMin;
            }
            set
            {
                SetProperty(ref _progressMin, value, nameof(ProgressMinimum));
            }
        }

        public double ProgressMaximum
        {
            get
            {
                return _progressMax;
            }
            set
            {
                SetProperty(ref _progressMax, value, nameof(ProgressMaximum));
            }
        }

        public double ProgressValue
        {
            get
            {
                return _progressVal;
            }
            set
            {
                SetProperty(ref _progressVal, value, nameof(ProgressValue));
            }
        }

        public string ChainedUpdateMessage
        {
            get
            {
                if (App.IsRunningChainedUpdate)
                {
                    return (string)App.Current.FindResource("localChainedUpdateInformationMessage");
                }
                else
                {
                    return string.Empty;
                }
            }
            private set
            {
                SetProperty(ref _chainedUpdateMessage, value, nameof(ChainedUpdateMessage));
            }
        }

        /// <summary>
        /// Before the change, remembers the current activity as _lastActivity unless it is
        /// NoActivity, so _lastActivity always names the last real step. Example: RestoreVerifyCab,
        /// then NoActivity, then RestoreScanSystem leaves _lastActivity at RestoreVerifyCab after
        /// the second change.
        /// </summary>
        public ActivityState Activity
        {
            get
            {
                return _activity;
            }
            set
            {
                if (_activity != ActivityState.NoActivity)
                {
                    //Save the last 'good'/valid activity associated to the state auto magically
                    _lastActivity = _activity;
                }

                SetProperty(ref _activity, value, nameof(Activity));
            }
        }

        public string InformationMessage
        {
            get
            {
                return _informationMessage;
            }
            private set
            {
                SetProperty(ref _informationMessage, value, nameof(InformationMessage));
            }
        }

        /// <summary>
        /// Public setter, so other view models and derived classes can post warnings;
        /// ClearDisplayedMessages and most flow starts reset it.
        /// </summary>
        public string WarningMessage
        {
            get
            {
                return _warningMessage;
            }
            set
            {
                SetProperty(ref _warningMessage, value, nameof(WarningMessage));
            }
        }

        /// <summary>
        /// The stored warning is shown only on the available-updates screen; the State setter
        /// raises this property so it appears and disappears with that screen.
        /// </summary>
        public string BIOSRebootWarning
        {
            get
            {
                if (State == "Maintenance_Check_AvailableUpdates")
                {
                    return _biosRebootWarning;
                }
                else
                {
                    return string.Empty;
                }
            }
            protected set
            {
                SetProperty(ref _biosRebootWarning, value, nameof(BIOSRebootWarning));
            }
        }

        private bool _mandatoryFilterTextIsVisible;
        public bool MandatoryFilterTextIsVisible
        {
            get
            {
                return _mandatoryFilterTextIsVisible;
            }
            set
            {
                SetProperty(ref _mandatoryFilterTextIsVisible, value, nameof(MandatoryFilterTextIsVisible));
            }
        }

        /// <summary>
        /// The visible, checked and enabled flags of each urgency section are recomputed on every
        /// RefreshUpdateItems call from the filter settings and the current items; the public
        /// setters allow two-way binding.
        /// </summary>
        public bool CriticalIsVisible
        {
            get
            {
                return _criticalIsVisible;
            }
            set
            {
                SetProperty(ref _criticalIsVisible, value, nameof(CriticalIsVisible));
            }
        }

        public bool CriticalIsChecked
        {
            get
            {
                return _criticalIsChecked;
            }
            set
            {
                SetProperty(ref _criticalIsChecked, value, nameof(CriticalIsChecked));
            }
        }

        public bool CriticalIsEnabled
        {
            get
            {
                return _criticalIsEnabled;
            }
            set
            {
                SetProperty(ref _criticalIsEnabled, value, nameof(CriticalIsEnabled));
            }
        }

        /// <summary>
        /// Replaced by RefreshUpdateItems with a fresh FindAll result, or cleared when the section
        /// is hidden; clearing does not touch AvailableUpdates because FindAll returns a new list.
        /// </summary>
        public List<UpdateComponentViewModel> CriticalList
        {
            get
            {
                return _criticalList;
            }
            private set
            {
                SetProperty(ref _criticalList, value, nameof(CriticalList));
            }
        }

        public bool OptionalIsVisible
        {
            get
            {
                return _optionalIsVisible;
            }
            set
            {
                SetProperty(ref _optionalIsVisible, value, nameof(OptionalIsVisible));
            }
        }

        public bool OptionalIsEnabled
        {
            get
            {
                return _optionalIsEnabled;
            }
            set
            {
                SetProperty(ref _optionalIsEnabled, value, nameof(OptionalIsEnabled));
            }
        }

        public bool OptionalIsChecked
        {
            get
            {
                return _optionalIsChecked;
            }
            set
            {
                SetProperty(ref _optionalIsChecked, value, nameof(OptionalIsChecked));
            }
        }

        public List<UpdateComponentViewModel> OptionalList
        {
            get
            {
                return _optionalList;
            }
            private set
            {
                SetProperty(ref _optionalList, value, nameof(OptionalList));
            }
        }

        public bool RecommendedIsVisible
        {
            get
            {
                return _recommendedIsVisible;
            }
            set
            {
                SetProperty(ref _recommendedIsVisible, value, nameof(RecommendedIsVisible));
            }
        }

        public bool RecommendedIsChecked
        {
            get
            {
                return _recommendedIsChecked;
            }
            set
            {
                SetProperty(ref _recommendedIsChecked, value, nameof(RecommendedIsChecked));
            }
        }

        public bool RecommendedIsEnabled
        {
            get
            {
                return _recommendedIsEnabled;
            }
            set
            {
                SetProperty(ref _recommendedIsEnabled, value, nameof(RecommendedIsEnabled));
            }
        }

        public List<UpdateComponentViewModel> RecommendedList
        {
            get
            {
                return _recommendedList;
            }
            private set
            {
                SetProperty(ref _recommendedList, value, nameof(RecommendedList));
            }
        }

        /// <summary>
        /// SetupSandboxDirectory switches on this value to log the sandbox directory state and, if
        /// needed, alert the user or shut down.
        /// </summary>
        protected CreateSandboxDirectoryResult SandboxDirectoryResult { get; set; }

        protected bool IsInventoryCollectorUpdateCheckRequired { get; set; }

        /// <summary>
        /// Read by RestoreScanSystem to choose between running a new system scan and going straight
        /// to the driver library lookup.
        /// </summary>
        public bool IsScanSystemRequired { get; protected set; }

        public string DownloadingStatus
        {
            get
            {
                return _downloadingStatus;
            }
            protected set
            {
                SetProperty(ref _downloadingStatus, value, nameof(DownloadingStatus));
            }
        }

        public string DownloadsReadyStatus
        {
            get
            {
                return _downloadsReadyStatus;
            }
            set
            {
                SetProperty(ref _downloadsReadyStatus, value, nameof(DownloadsReadyStatus));
            }
        }

        public List<ComponentInfo> DownloadedUpdates
        {
            get
            {
                return _downloadedUpdates;
            }
            set
            {
                SetProperty(ref _downloadedUpdates, value, nameof(DownloadedUpdates));
            }
        }

        /// <summary>
        /// Derived classes keep the updates picked for the current install here; the base class
        /// only declares it.
        /// </summary>
        protected List<UpdateComponentViewModel> UpdatesToInstall { get; set; }

        /// <summary>
        /// Built by the finish methods from the install counters and the restart flag for the
        /// result screen.
        /// </summary>
        public UpdateResult UpdateResult
        {
            get
            {
                return _updateResult;
            }
            set
            {
                SetProperty(ref _updateResult, value, nameof(UpdateResult));
            }
        }

        public string InstallingStatus
        {
            get
            {
                return _installStatus;
            }
            protected set
            {
                SetProperty(ref _installStatus, value, nameof(InstallingStatus));
            }
        }

        protected bool _isInstallUpdatesInProgress;

        /// <summary>
        /// Empty hooks called at fixed points of the check, install and restore flows; in this base
        /// class nothing happens there, so a flow only goes on when a derived class overrides the
        /// hook for that step.
        /// </summary>
        protected virtual void PostDoAdvancedDriverRestore()
        {

        }

        protected virtual void PostRestoreCheckICUpdate()
        {

        }

        protected virtual void PostDoRetryRestoreDownload()
        {

        }

        protected virtual void PostRestoreScanSystem()
        {

        }

        protected virtual void PostOsNotFound()
        {

        }

        protected virtual void PostActionFailures()
        {

        }

        protected virtual void PostCheckUpdatesStart()
        {

        }

        protected virtual void PostMainCheckICUpdate_Complete()
        {

        }

        protected virtual void PostMainScanSystem_Complete()
        {

        }

        protected virtual void PostMainDetermineUpdates_Complete()
        {

        }

        /// <summary>
        /// The worker methods below do nothing in this base class; an override performs the work
        /// and reports back through the given callbacks, which drive Activity and State.
        /// </summary>
        protected virtual void UpdateInventoryCollector(InventoryCollectorUpdateComplete completeCallback,
            FatalError errorCallback = null)
        {

        }

        protected virtual void ScanSystem(ScanSystemComplete completeCallback,
            ScanSystemProgress progressCallback = null,
            FatalError errorCallback = null
         )
        {

        }

        protected virtual void DetermineUpdates(DetermineUpdatesComplete completeCallback, FatalError errorCallback)
        {

        }

        /// <summary>
        /// An override reports the lookup result and the driver package through the completion
        /// callback; RestoreDetermineDriverCab_Complete stores both and chooses the next step.
        /// </summary>
        protected virtual void DetermineSystemDriverLibrary(
            DetermineSystemDriverLibraryComplete completeCallback,
            FatalError errorCallback)
        {

        }

        /// <summary>
        /// An override downloads the package and reports progress and the final status with the
        /// local file path; isLocalOrSharePath defaults to false and the restore flow does not pass
        /// it.
        /// </summary>
        protected virtual void DownloadDriverLibrary(DriverPackage driverLibPkg,
            DriverLibraryDownloadComplete completeCallback,
            DriverLibraryDownloadProgress progressCallback,
            FatalError errorCallback,
                bool isLocalOrSharePath = false)
        {

        }

        protected virtual void DownloadDriverLibraryRetry(
            DriverLibraryDownloadComplete completeCallback,
            DriverLibraryDownloadProgress progressCallback,
            FatalError errorCallback)
        {

        }

        #region Events
        /// <summary>
        /// Callback signatures for the worker methods; the private and protected handlers of this
        /// class are passed as these delegates.
        /// </summary>
        protected delegate void ScanSystemComplete(ScanResults result);

        protected delegate void InventoryCollectorUpdateComplete(InternalUpdateResults internalUpdateResults);

        protected delegate void DetermineSystemDriverLibraryComplete(DetermineSystemDriverLibraryResult result,
            DriverPackage systemDriverLibrary);

        protected delegate void DriverLibraryDownloadComplete(DownloadStatus status, string path);

        protected delegate void DriverLibraryExtractComplete(List<ReleaseDriverInfo> drivers, DateTime libraryCreateDate);

        public delegate void InstallDriversInformationComplete(List<DriverInformation> baseDriversList);
        public delegate void InstallDriversInformationProgress(InfDriversInstallProgress progress);
        public delegate void DriverInformationStateChange(DriverInformation driver);
        public delegate void DriverInofrmationInstallComplete(DriverInformation driver);

        public delegate void InfDriverInstallComplete(DriverInformation driver);

        protected delegate void ScanSystemProgress(ScanProgress progress);

        protected delegate void DriverLibraryDownloadProgress(DownloadProgress progress);

        protected delegate void ValidateDriverLibraryComplete(VerifyDriverLibraryResult result, string cabPath);

        public delegate void InstallInfDriversComplete(List<DriverInformation> baseDriversList);

        public delegate void InstallInfDriversProgress(InfDriversInstallProgress progress);

        public delegate void InfDriverInstallFailure(DriverInformation driver);

        public delegate void InfDriverStateChange(DriverInformation driver);

        /// <summary>
        /// Receives the found components, whether the model is supported, and a report;
        /// DetermineUpdates_Complete matches this signature with defaults for the last two values.
        /// </summary>
        protected delegate void DetermineUpdatesComplete(List<ComponentInfo> updates, bool modelSupported, string report);

        /// <summary>
        /// Single failure signature shared by every worker method; the handlers passed here check
        /// Activity before acting.
        /// </summary>
        protected delegate void FatalError(Exception error);

        #endregion

        #region Protected Methods

        /// <summary>
        /// Prepares the screen for a cancel of the maintenance flow: turns off unattended mode,
        /// clears every message and shows the cancelling text on an indeterminate bar; the flow
        /// itself ends later through CancelMaintenanceOperation_Callback.
        /// </summary>
        protected void DoCancelMaintenanceOperation()
        {
            try
            {
                _logger.Info("DoCancelMaintenanceOperation");
                // With IsRunningUnattended off, the later finish logic and sandbox checks take
                // their interactive branches.
                App.IsRunningUnattended = false;

                //Do Not Replace with async methods(which blocks UI), instead leverage the existing infrastructure
                _liveUpdate = new InventoryComponentUpdate(_completedCallback, _fatalErrorCallback);

                WarningMessage = string.Empty;
                NoUpdatesMessage = string.Empty;
                PrerequisiteMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                PeripheralConnectionMessage = string.Empty;
                ProgressText = (string)App.Current.FindResource("localCancelling");
                ProgressIsIndeterminate = true;

                // updating the canceling flag at the end to cover multiple-click cases
                _cancelInProgress = true;
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// During a chained update cancellation is never offered; otherwise the command is
        /// available until a cancel has been requested.
        /// </summary>
        private bool CanCancelMaintenanceOperation()
        {
            if (App.IsRunningChainedUpdate)
            {
                return false;
            }
            else
            {
                return !_cancelInProgress;
            }
        }

        /// <summary>
        /// Routes a finished cancel to the finish method of the flow that was running, chosen by
        /// Activity; any other activity, including the restore steps and NoActivity, leaves the
        /// screen unchanged.
        /// </summary>
        protected void CancelMaintenanceOperation_Callback()
        {
            try
            {
                _logger.Info("CancelMaintenanceOperation_Callback");
                switch (Activity)
                {
                    case ActivityState.CheckForUpdatesExtendedInventoryCollectorUpdate:
                    case ActivityState.CheckForUpdatesScanSystem:
                    case ActivityState.CheckForUpdatesDetermineUpdates:
                        CheckForUpdatesFinish(FinishStatus.Canceled);
                        break;
                    case ActivityState.InstallUpdatesDownload:
                    case ActivityState.InstallUpdatesInstall:
                    case ActivityState.InstallUpdatesDependencyInstall:
                    case ActivityState.InstallUpdatesBIOSInstall:
                        InstallUpdatesFinished(FinishStatus.Canceled);
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Info("Exception Occurred.", ex);
            }
        }

        private DelegateCommand _advancedDriverRestoreCommand;

        public ICommand AdvancedDriverRestoreCommand
        {
            get
            {
                if (_advancedDriverRestoreCommand == null)
                    _advancedDriverRestoreCommand = new DelegateCommand(DoAdvancedDriverRestore);

                return _advancedDriverRestoreCommand;
            }
        }

        /// <summary>
        /// Filled by RestoreDetermineDriverCab_Complete; when the settings hold a user cab path,
        /// RestoreDownloadDriverCab overwrites its Path before downloading.
        /// </summary>
        private DriverPackage _drivercabPackage;
        private DetermineSystemDriverLibraryResult _drivercabRetrieveResult;
        private DelegateCommand _cancelRestoreCommand;

        private List<ReleaseDriverInfo> _availableDrivers = null;
        private VerifyDriverLibraryResult _drivercabVerifyResult;

        /// <summary>
        /// The command only asks the service to cancel; _cancelInProgress, which disables it, is
        /// set by DoCancelRestoreOperation.
        /// </summary>
        public ICommand CancelRestoreCommand
        {
            get
            {
                if (_cancelRestoreCommand == null)
                    _cancelRestoreCommand = new DelegateCommand(CancelRestoreOperation, CanCancelRestoreOperation);

                return _cancelRestoreCommand;
            }
        }

        private void CancelRestoreOperation()
        {
            new InstanceHandler(App.ApplicationInfo).ExecuteClient
            (
                (T) => { T.CancelCurrentOperation(); }
            );
        }

        /// <summary>
        /// Shows the cancelling text and ends the restore at once with a Canceled status;
        /// RestoreFinished then picks the result screen from the current Activity, so a cancel
        /// during driver installation still shows the partial result.
        /// </summary>
        protected void DoCancelRestoreOperation()
        {
            _logger.Info("Canceling the Restore Operation");
            App.IsRunningUnattended = false;

            WarningMessage = string.Empty;
            string resource = (string)App.Current.FindResource("localCancelling");
            ProgressText = resource;
            ProgressIsIndeterminate = true;

            // updating the canceling flag at the end to cover multiple-click cases
            _cancelInProgress = true;

            try
            {
                RestoreFinished(FinishStatus.Canceled);
            }
            catch (Exception ex)
            {
                // The current activity is added to the exception data so the log shows which
                // restore step was running.
                ex.Data.Add("ActivitytState", Activity.ToString());
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DoAdvancedDriverRestore()
        {
            PostDoAdvancedDriverRestore();
        }

        /// <summary>
        /// Starts the inventory collector update for the restore flow; exceptions thrown while
        /// starting are only logged and do not reach the failure handler.
        /// </summary>
        protected void RestoreCheckICUpdate()
        {
            try
            {
                //Do Not Replace with async methods, instead leverage the existing infrastructure
                UpdateInventoryCollector(RestoreCheckICUpdate_Complete, RestoreCheckICUpdate_Failed);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        protected void RestoreCheckICUpdate_Complete(InternalUpdateResults result)
        {
            PostRestoreCheckICUpdate();
        }

        /// <summary>
        /// Acts only while the extended inventory collector update is the current activity; in
        /// every other case it returns.
        /// </summary>
        private void RestoreCheckICUpdate_Failed(Exception exception)
        {
            if (Activity != ActivityState.CheckForUpdatesExtendedInventoryCollectorUpdate)
            {
                return;
            }

            PostActionFailures();
        }

        /// <summary>
        /// Converts the scan counts into a percentage. Example: 3 of 12 components gives 25. The
        /// bar stays indeterminate while a cancel is in progress so the cancelling state remains
        /// visible.
        /// </summary>
        private void RestoreScanSystem_Progress(ScanProgress result)
        {
            float perc = ((float)result.CompletedInvComponents / (float)result.TotalInvComponents) * 100.0f;
            ProgressValue = perc;
            if (!_cancelInProgress)
            {
                ProgressIsIndeterminate = false;
            }
            _logger.Info("Scan System Progress: " + perc);
        }

        /// <summary>
        /// Stores the package and result for later steps. Success moves on to the download; the
        /// three not-found or not-supported results go to PostOsNotFound; any other value goes to
        /// the failure handler with an ArgumentException.
        /// </summary>
        private void RestoreDetermineDriverCab_Complete(DetermineSystemDriverLibraryResult result,
            DriverPackage package)
        {
            _drivercabPackage = package;
            _drivercabRetrieveResult = result;
            switch (result)
            {
                case DetermineSystemDriverLibraryResult.Success:
                    RestoreDownloadDriverCab(false);
                    break;
                case DetermineSystemDriverLibraryResult.OsNotFound:
                case DetermineSystemDriverLibraryResult.OsNotSupported:
                case DetermineSystemDriverLibraryResult.SystemNotFound:
                    PostOsNotFound();
                    break;
                default:
                    RestoreDetermineDriverCab_Failed(
                        new ArgumentException("Unknown driver cab retrieve result"));
                    break;
            }
        }

        /// <summary>
        /// Acts only while the library lookup is the current activity, so a failure reported after
        /// the flow has moved on or been cancelled is ignored.
        /// </summary>
        private void RestoreDetermineDriverCab_Failed(Exception ex)
        {
            if (Activity != ActivityState.RestoreDetermineCab)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Resets the bar to 0 to 100 and the counters to 1 of 1 before downloading, then takes one
        /// of three paths: the retry worker, the package found by the lookup when the setting holds
        /// the marker value (compared case-insensitively through ToUpper), or the same package
        /// redirected to the path from the settings. Activity is set before the try block so that
        /// RestoreDownloadDriverCab_Failed, called from the catch, passes its activity check.
        /// </summary>
        protected void RestoreDownloadDriverCab(bool isRetry)
        {
            _logger.Info("Restoring the download for driver cab");
            ProgressMinimum = 0.0;
            ProgressMaximum = 100.0;
            ProgressValue = 0;
            ProgressIsIndeterminate = false;
            Activity = ActivityState.RestoreDownloadCab;
            State = "Restore_Downloading";
            _numberOfInstallUpdates = 1;
            _numberOfInstallProgress = 1;
            var resource = (string)App.Current.FindResource("localStartingDownload");
            ProgressText = resource;
            try
            {
                if (isRetry)
                {
                    DownloadDriverLibraryRetry(RestoreDownloadDriverCab_Complete,
                        RestoreDownloadDriverCab_Progress,
                        RestoreDownloadDriverCab_Failed
                    );
                }
                else if (Settings.AdvancedDriverRestore.CabPath.ToString().ToUpper().Equals("$TORRITIX$".ToUpper()))
                {
                    //Do Not Replace with async methods(which blocks UI), instead leverage the existing infrastructure
                    DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete,
                        RestoreDownloadDriverCab_Progress,
                        RestoreDownloadDriverCab_Failed);
                }
                else
                {
                    _drivercabPackage.Path = Settings.AdvancedDriverRestore.CabPath.ToString();
                    DownloadDriverLibrary(_drivercabPackage, RestoreDownloadDriverCab_Complete,
                        RestoreDownloadDriverCab_Progress,
                        RestoreDownloadDriverCab_Failed);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                RestoreDownloadDriverCab_Failed(ex);
            }
        }

        /// <summary>
        /// Computes overall percent from bytes. Example: 52428800 of 209715200 bytes gives 25.00.
        /// When both counts are 0 the division is NaN and the bar and text are left unchanged.
        /// </summary>
        protected void RestoreDownloadDriverCab_Progress(DownloadProgress progress)
        {
            if (Activity != ActivityState.RestoreDownloadCab)
            {
                return;
            }

            var download = (double)((double)progress.DownloadedBytes / (double)progress.TotalBytes) * 100.0;
            string msg = string.Format("Download Status: {0} of {1} ({2:F2}% complete overall)", progress.CurrentDownloads,
                progress.TotalDownloads, download);
            _logger.Info(msg);

            if (!double.IsNaN(download))
            {
                ProgressValue = download;
                string format = (string)App.Current.FindResource("localDownloadBytesTransferredFormat");
                ProgressText = string.Format(format,
                    _bytes.Convert(progress.DownloadedBytes.ToString(), typeof(string), null,
                        CultureInfo.CurrentUICulture),
                    _bytes.Convert(progress.TotalBytes.ToString(), typeof(string), null, CultureInfo.CurrentUICulture));
            };
        }

        /// <summary>
        /// Acts only while the cab download is the current activity, then hands over to the shared
        /// failure hook.
        /// </summary>
        private void RestoreDownloadDriverCab_Failed(Exception exception)
        {
            _logger.Info("Restore Download Driver Cab Failed");
            if (Activity != ActivityState.RestoreDownloadCab)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// Acts only while the restore scan is the current activity, then hands over to the shared
        /// failure hook.
        /// </summary>
        private void RestoreScanSystem_Failed(Exception exception)
        {
            _logger.Info("Restore Scan System Failed");
            if (Activity != ActivityState.RestoreScanSystem)
            {
                return;
            }
            PostActionFailures();
        }

        /// <summary>
        /// An override verifies the library at the path and reports a VerifyDriverLibraryResult
        /// with the cab path to RestoreValidateCab_Complete.
        /// </summary>
        protected virtual void VerifyDriverLibrary(string path,
            ValidateDriverLibraryComplete completeCallback, FatalError errorCallback)
        {

        }

        protected virtual void PostRestoreCheckICUpdate_Complete()
        {

        }

        protected virtual void PostRestoreScanSystem_Complete()
        {

        }

        protected virtual void PostRestoreDownloadDriverCabComplete(string localFilePath)
        {

        }

        protected virtual void PostRestoreValidateCabComplete(string path)
        {

        }

        protected virtual void DriverLibraryExtract(string path, DriverLibraryExtractComplete completeCallback,
            FatalError errorCallback)
        {

        }

        protected virtual void PostRestoreExtractDriverCabComplete(
            List<ReleaseDriverInfo> drivers)
        {

        }

        protected virtual void InstallInfDrivers(InstallInfDriversComplete completeCallback,
            FatalError errorCallback,
            InstallInfDriversProgress progressCallback,
            InfDriverInstallComplete driverCompleteCallback,
            InfDriverStateChange driverStateChangeCallback,
            List<ReleaseDriverInfo> drivers)
        {

        }

        protected virtual void PostRestoreApplyDriversComplete()
        {

        }

        /// <summary>
        /// Runs a fresh scan only when IsScanSystemRequired is true; otherwise it skips to
        /// RestorePostScan with false, so no inventory-changed notification is sent.
        /// </summary>
        protected void RestoreScanSystem()
        {
            _logger.Info("ScanSystem Start");
            if (IsScanSystemRequired)
            {
                _logger.Info("New System Scan Required");
                var resource = (string)App.Current.FindResource("localScanningSystem");
                ProgressIsIndeterminate = true;
                ProgressMinimum = 0.0;
                ProgressMaximum = 100.0;
                ProgressValue = 0;
                ProgressText = resource;
                // Activity is set before the scan starts so that the progress, completion and
                // failure handlers pass their checks.
                Activity = ActivityState.RestoreScanSystem;
                State = "Restore_Scanning";
                try
                {
                    //Do Not Replace with async methods, instead leverage the existing infrastructure
                    ScanSystem(RestoreScanSystem_Complete, RestoreScanSystem_Progress, RestoreScanSystem_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Exception Occurred.", ex);
                    RestoreScanSystem_Failed(ex);
                }
            }
            else
            {
                _logger.Info("System Scan Skipped");
                RestorePostScan(false);
            }
        }

        /// <summary>
        /// Clears the cancel flag and the download-failure warning, then lets the derived class
        /// restart the download, for example through RestoreDownloadDriverCab with isRetry true.
        /// </summary>
        private void DoRetryRestoreDownload()
        {
            _logger.Info("DoRetryRestoreDownload");

            _cancelInProgress = false;
            WarningMessage = string.Empty;

            PostDoRetryRestoreDownload();
        }

        /// <summary>
        /// Ignores a result if the restore scan is no longer current. An exit state equal to Error
        /// or to its negative value counts as failure; the bar is set to 100 before either branch.
        /// </summary>
        private void RestoreScanSystem_Complete(ScanResults result)
        {
            _logger.Info("ScanSystem_Complete Start");
            if (Activity == ActivityState.RestoreScanSystem)
            {
                ScanExitStates state = result.ExitState;
                ProgressValue = 100;
                if (state == ScanExitStates.Error || (int)state == -(int)ScanExitStates.Error)
                {
                    RestoreScanSystem_Failed(new System.ApplicationException("Scan process failed"));
                }
                else
                {
                    PostRestoreScanSystem_Complete();
                }
            }
        }

        /// <summary>
        /// Tells the main view model that the inventory changed only after a real scan, then either
        /// looks up the driver library when the setting holds the marker value or goes straight to
        /// downloading the path the user gave.
        /// </summary>
        protected void RestorePostScan(bool scanPerformed)
        {
            IMainViewModel mvm = App.Current.ViewModelLocator.MainViewModel;

            _logger.Info("RestorePostScan Start");
            if (scanPerformed)
            {
                //Sends Event Notification - SystemInventoryChanged
                mvm.SystemInventoryChanged(this);
            }

            // The marker value, in any case, goes through the library lookup
            // (DetermineSystemDriverLibrary) first; a user-specified path goes straight to download.
            if (Settings.AdvancedDriverRestore.CabPath.ToString().Equals("$TORRITIX$",
                    StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    _logger.Info("Need to determine driver cab file to download");
                    var resource = (string)App.Current.FindResource("localLocateDriverLibrary");
                    ProgressText = resource;
                    ProgressIsIndeterminate = true;
                    Activity = ActivityState.RestoreDetermineCab;
                    State = "Restore_DetermineCabFile";
                    //Do Not Replace with async methods, instead leverage the existing infrastructure
                    DetermineSystemDriverLibrary(RestoreDetermineDriverCab_Complete,
                        RestoreDetermineDriverCab_Failed);
                }
                catch (Exception ex)
                {
                    _logger.Error("Error Occurred.", ex);
                    RestoreDetermineDriverCab_Failed(ex);
                }
            }
            else
            {
                _logger.Info("Download user specified cab file");
                RestoreDownloadDriverCab(false);
            }
        }

        /// <summary>
        /// Ignores a result if the cab download is no longer current. On failure it points
        /// RetryLastCommand at the library retry, shows the failure screen and resets Activity so
        /// any late callback from this download is ignored.
        /// </summary>
        private void RestoreDownloadDriverCab_Complete(DownloadStatus status, string localFilePath)
        {
            _logger.Info("DownloadUpdates_Complete");
            if (Activity != ActivityState.RestoreDownloadCab)
            {
                return;
            }

            if (status.Status == DownloadStatusValue.Success)
            {
                PostRestoreDownloadDriverCabComplete(localFilePath);
            }
            else
            {
                RetryLastCommand = RetryDownloadLibraryCommand;

                State = "Restore_Downloading_Fail";
                WarningMessage = (string)App.Current.FindResource("localDownloadDriverLibraryFailure");
                Activity = ActivityState.NoActivity;
            }
        }

        /// <summary>
        /// Activity is set before verification starts so the failure handler, called from the catch
        /// block too, passes its check.
        /// </summary>
        protected void RestoreValidateCab(string path)
        {
            _logger.Info("RestoreValidateCab Start");
            ProgressIsIndeterminate = true;
            Activity = ActivityState.RestoreVerifyCab;
            State = "Restore_Verify";
            try
            {
                VerifyDriverLibrary(path, RestoreValidateCab_Complete, RestoreValidateCab_Failed);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                RestoreValidateCab_Failed(ex);
            }
        }

        /// <summary>
        /// Success goes on to the hook with the verified path; stale-system, system-not-found and
        /// catalog-not-found results finish the restore with NoUpdateReferencesCab on a thread-pool
        /// task; other values are treated as failures.
        /// </summary>
        private void RestoreValidateCab_Complete(VerifyDriverLibraryResult result, string path)
        {
            _drivercabVerifyResult = result;
            switch (result)
            {
                case VerifyDriverLibraryResult.Success:
                    PostRestoreValidateCabComplete(path);
                    break;
                case VerifyDriverLibraryResult.StaleSystem:
                case VerifyDriverLibraryResult.SystemNotFound:
                case VerifyDriverLibraryResult.CatalogNotFound:
                    Task.Factory.StartNew(() => { RestoreFinished(FinishStatus.NoUpdateReferencesCab); });
                    break;
                default:
                    RestoreValidateCab_Failed(
                        new ArgumentException("Unknown driver library validation result"));
                    break;
            }

        }

        /// <summary>
        /// Clears the progress text and marks the extraction as current before the worker starts; a
        /// throw while starting goes through the same failure handler.
        /// </summary>
        protected void RestoreExtractDriverCab(string path)
        {
            _logger.Info("RestoreExtractDriverCab Start");
            ProgressIsIndeterminate = true;
            ProgressText = string.Empty;
            Activity = ActivityState.RestoreExtractCab;
            State = "Restore_Extracting";
            try
            {
                DriverLibraryExtract(path, RestoreExtractDriverCab_Complete, RestoreExtractDriverCab_Failed);
            }
            catch (Exception ex)
            {
                RestoreExtractDriverCab_Failed(ex);
            }
        }

        /// <summary>
        /// A null or empty driver list counts as an extraction failure; the creation date is stored
        /// only after the hook has received a non-empty list.
        /// </summary>
        private void RestoreExtractDriverCab_Complete(List<ReleaseDriverInfo> drivers,
            DateTime libraryCreateDate)
        {
            if (drivers != null && drivers.Count > 0)
            {
                PostRestoreExtractDriverCabComplete(drivers);
                DriverLibraryCreationDate = libraryCreateDate;
            }
            else
            {
                RestoreExtractDriverCab_Failed(
                    new Exception("No valid driver path information found in the driver library"));
            }
        }

        /// <summary>
        /// Sets the bar maximum to the driver count and resets the counters, so each finished
        /// driver moves the bar by one unit and the status reads "n of m" starting from 1.
        /// </summary>
        protected void RestoreApplyDrivers(List<ReleaseDriverInfo> drivers)
        {
            _logger.Info("RestoreApplyDrivers Start");
            _availableDrivers = drivers;
            Activity = ActivityState.RestoreApplyDrivers;
            ProgressMinimum = 0.0;
            ProgressValue = 0;
            ProgressMaximum = drivers.Count;
            State = "Restore_Installing";

            try
            {
                _numberOfInstallUpdates = drivers.Count;
                _numberOfInstallProgress = 1;
                _numberOfInstallSuccessful = 0;
                _numberOfInstallFailed = 0;
                var resource = (string)App.Current.FindResource("localPreparingForInstall");
                InstallingStatus = resource;

                InstallInfDrivers(RestoreApplyDrivers_Completed,
                    RestoreApplyDrivers_Failed,
                    RestoreApplyDrivers_Progress,
                    RestoreApplyDrivers_DriverCompleted,
                    RestoreApplyDrivers_DriverStateChange,
                    drivers);
            }
            catch (Exception ex)
            {
                RestoreApplyDrivers_Failed(ex);
            }
        }

        private void RestoreApplyDrivers_Completed(List<DriverInformation> drivers)
        {
            if (Activity != ActivityState.RestoreApplyDrivers)
            {
                return;
            }
            _logger.Info("RestoreApplyDrivers_Completed");
            PostRestoreApplyDriversComplete();
        }

        /// <summary>
        /// Restore-point creation shows an indeterminate bar with its own text; the driver phase
        /// switches to the determinate bar and the "n of m" status. Other progress values change
        /// nothing.
        /// </summary>
        private void RestoreApplyDrivers_Progress(InfDriversInstallProgress progress)
        {
            if (Activity != ActivityState.RestoreApplyDrivers)
            {
                return;
            }
            string resource;
            switch (progress)
            {
                case InfDriversInstallProgress.RestorePoint:
                    resource = (string)App.Current.FindResource("localCreatingRestorePoint");
                    ProgressText = resource;
                    ProgressIsIndeterminate = true;
                    break;
                case InfDriversInstallProgress.InstallDrivers:
                    resource = (string)App.Current.FindResource("localInstallingDrivers");
                    InstallingStatus = string.Format(resource, _numberOfInstallProgress, _numberOfInstallUpdates);
                    ProgressText = string.Empty;
                    ProgressIsIndeterminate = false;
                    break;
            }
        }

        /// <summary>
        /// Advances the index and the bar after each driver. Example: with 3 drivers, the first
        /// completion moves the index to 2 and shows "2 of 3"; after the third it reaches 4, which
        /// is past the total, so the status text stays as it was.
        /// </summary>
        private void RestoreApplyDrivers_DriverCompleted(DriverInformation driver)
        {
            if (Activity != ActivityState.RestoreApplyDrivers)
            {
                return;
            }

            _logger.Info(string.Format("Apply Progress {0} of {1}, Status: {2} ({3} {4})", _numberOfInstallProgress,
                _numberOfInstallUpdates, driver.State, driver.ReleaseID, driver.Name));
            _numberOfInstallProgress++;
            ProgressValue++;
            if (_numberOfInstallProgress <= _numberOfInstallUpdates)
            {
                var resource = (string)App.Current.FindResource("localInstallingDrivers");
                InstallingStatus = string.Format(resource, _numberOfInstallProgress, _numberOfInstallUpdates);
            }
        }

        /// <summary>
        /// While a driver is updating, its name is shown and the bar is nudged by 0.11 when there
        /// are fewer than 19 drivers, otherwise by 0.21. Succeeded, prerequisite-installed and
        /// reboot-required states count as successes; every other state counts as a failure.
        /// </summary>
        private void RestoreApplyDrivers_DriverStateChange(DriverInformation driver)
        {
            if (Activity != ActivityState.RestoreApplyDrivers)
            {
                return;
            }

            _logger.Info(string.Format("Apply {0} of {1}, Status: {2}", _numberOfInstallProgress,
                _numberOfInstallUpdates, driver.State));
            if (driver.State == DriverUpdateState.Updating)
            {
                ProgressText = driver.Name;
                if (_numberOfInstallUpdates < 19)
                {
                    ProgressValue += .11;
                }
                else
                {
                    ProgressValue += .21;
                }
            }
            else if (driver.State == DriverUpdateState.UpdateSucceeded ||
                     driver.State == DriverUpdateState.UpdatePreReqInstalledBySoftwareComponent ||
                     driver.State == DriverUpdateState.RebootRequred)
            {
                if (driver.State == DriverUpdateState.RebootRequred)
                {
                    // A driver needing a reboot also records the current last-reboot time so that
                    // the next launch finds the restart still pending.
                    _isRestartRequired = true;

                    //reset the pending restart
                    DCUCfg.RequiredRebootPending = Torritix.App.Core.ServiceAccessor.WindowsManagement.LastRebootTime().ToString();
                }
                _numberOfInstallSuccessful++;
            }
            else if (driver.State != DriverUpdateState.Updating)
            {
                _numberOfInstallFailed++;
            }
        }

        /// <summary>
        /// Acts only while extraction is current; the error finish runs on a thread-pool task
        /// rather than inside the worker's callback.
        /// </summary>
        private void RestoreExtractDriverCab_Failed(Exception exception)
        {
            if (Activity != ActivityState.RestoreExtractCab)
            {
                return;
            }
            Task.Factory.StartNew(() => { RestoreFinished(FinishStatus.Error); });
        }

        private void RestoreApplyDrivers_Failed(Exception exception)
        {
            if (Activity != ActivityState.RestoreApplyDrivers)
            {
                return;
            }
            Task.Factory.StartNew(() => { RestoreFinished(FinishStatus.Error); });
        }

        private void RestoreValidateCab_Failed(Exception exception)
        {
            _logger.Info("Restore Validation Cab Failed");
            if (Activity != ActivityState.RestoreVerifyCab)
            {
                return;
            }
            Task.Factory.StartNew(() => { RestoreFinished(FinishStatus.Error); });
        }

        /// <summary>
        /// Chooses the restore result screen from the status. Success shows complete or
        /// complete-with-restart, blocks further event-driven screen changes and, when any driver
        /// installed, turns the restore setting off. A cancel during driver installation shows the
        /// partial result with a cancelled warning, while a cancel in any other step returns to
        /// Welcome. Both error statuses show the restore error screen with their own message.
        /// </summary>
        protected void RestoreFinished(FinishStatus status)
        {
            _logger.Info("RestoreFinished");
            switch (status)
            {
                case FinishStatus.Successful:
                    if (_isRestartRequired)
                    {
                        State = "Restore_CompleteWithRestart";
                    }
                    else
                    {
                        State = "Restore_Complete";
                    }

                    // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know what to
                    // do with the result of the restore (e.g. restart required, up to date, failed, etc.) .
                    _supressEventHandlerStateChanges = true;

                    UpdateResult = new UpdateResult(_numberOfInstallUpdates, _numberOfInstallSuccessful, _numberOfInstallFailed, _isRestartRequired);
                    if (_numberOfInstallSuccessful > 0)
                    {
                        // Once at least one driver has installed, the restore feature is switched
                        // off in the settings.
                        Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = false;
                        _logger.Info("ADR feature has been disabled.");
                    }
                    break;
                case FinishStatus.Canceled:
                    _cancelInProgress = false;
                    switch (Activity)
                    {
                        case ActivityState.RestoreApplyDrivers:
                            if (_isRestartRequired)
                            {
                                State = "Restore_CompleteWithRestart";
                            }
                            else
                            {
                                State = "Restore_Complete";
                            }

                            // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know
                            // what to do with the result of the restore (e.g. restart required, up to date, failed, etc.) .
                            _supressEventHandlerStateChanges = true;

                            UpdateResult = new UpdateResult(_numberOfInstallUpdates, _numberOfInstallSuccessful,
                                _numberOfInstallFailed, _isRestartRequired);
                            WarningMessage = (string)App.Current.FindResource("localInstallationCancelled");
                            break;
                        default:
                            //reset to main page
                            State = "Welcome";
                            break;
                    }
                    break;
                case FinishStatus.Error:
                    {
                        State = "Restore_Error";
                        // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know
                        // what to do with the result of the restore (e.g. restart required, up to date, failed, etc.) .
                        _supressEventHandlerStateChanges = true;
                        WarningMessage = (string)App.Current.FindResource("localRestoreErrorWarningMessage");
                        break;
                    }

                case FinishStatus.NetworkError:
                    State = "Restore_Error";
                    // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know what to
                    // do with the result of the restore (e.g. restart required, up to date, failed, etc.) .
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = (string)App.Current.FindResource("localNetworkConnectionErrorMessage");
                    break;
                default:
                    break;
            }
        }

        private bool CanCancelRestoreOperation()
        {
            return !_cancelInProgress;
        }

        /// <summary>
        /// Refreshes the enabled flag from the settings, then leaves the screen alone when a
        /// restart is required or a result is being shown. Otherwise the view is reset only when no
        /// real activity has run yet, or when the last one was the library lookup, verification or
        /// extraction.
        /// </summary>
        private void MainViewModel_OnAdvancedDriverRestoreIsAvailableChanged(object sender, EventArgs arguments)
        {
            AdvancedDriverRestoreIsEnabled = Torritix.Obviria.UserSettings.Configuration.Settings.AdvancedDriverRestore
                .IsAdvancedDriverRestoreEnabled;

            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }

            if (_lastActivity == null)
            {
                StartOver();
                return;
            }
            if (_lastActivity == ActivityState.RestoreDetermineCab || _lastActivity == ActivityState.RestoreExtractCab ||
                _lastActivity == ActivityState.RestoreVerifyCab)
            {
                StartOver();
            }
        }

        #endregion

        #endregion

        #region Private Data

        #region Private Fields

        private ActivityState _activity;
        /// <summary>
        /// Null until Activity has been changed away from a value other than NoActivity; the
        /// restore-availability handler reads it.
        /// </summary>
        private ActivityState? _lastActivity;
        protected bool _isLiveUpdateInProgress = false;

        private double _progressMin = 0;
        private double _progressVal = 0;
        private bool _progressTextSpinnerIsVisible;


        /// <summary>
        /// Replaced by DoCancelMaintenanceOperation with a new InventoryComponentUpdate built from
        /// the two callback fields below.
        /// </summary>
        private InventoryComponentUpdate _liveUpdate;
        protected bool _isScanSystemInProgress = false;
        protected bool _isDetermineUpdatesInProgress = false;
        /// <summary>
        /// Kept for derived classes that run the determine-updates step on the worker thread below
        /// and report through these callbacks.
        /// </summary>
        protected DetermineUpdatesComplete _determineUpdatesCompleteCallback;
        protected FatalError _determineUpdatesErrorCallback;
        protected bool _isTorritixCatalog = false;

        protected Thread _determineUpdatesWorker;

        protected bool _isDownloadInProgress = false;
        private InternalUpdateCompletedCallback _completedCallback;
        private InternalUpdateFatalErrorCallback _fatalErrorCallback;
        protected bool _isDetermineUpdateCompleted = false;

        private bool _isPowerAdapterconnected;
        private bool _isBitLockerOperationInProgress;
        private bool _isBitLockerEnabled;
        private BitLockerStatusWatcher _bitLockerStatusWatcher;

        /// <summary>
        /// Created by InstallUpdatesFinished to tick every 30 seconds during the automatic restart
        /// countdown.
        /// </summary>
        private System.Threading.Timer _timerRestartCountdown = null;
        /// <summary>
        /// Set when a restart attempt fails; SystemRestartCommand is disabled from then on.
        /// </summary>
        private bool _systemRestartFailed;


        #endregion

        #region Private Properties

        private DelegateCommand _exitBlockingCmd = null;

        public ICommand ExitBlockingCommand
        {
            get
            {
                if (_exitBlockingCmd == null)
                    _exitBlockingCmd = new DelegateCommand(DoExitBlocking);
                return _exitBlockingCmd;
            }
        }

        /// <summary>
        /// Leaves the blocking screen: clearing IsUpdateOperationInProgress re-enables the sidebar
        /// links and the check command, then the messages are cleared and the view returns to
        /// Welcome.
        /// </summary>
        private void DoExitBlocking()
        {
            IsUpdateOperationInProgress = false;

            WarningMessage = string.Empty;
            InformationMessage = string.Empty;
            State = "Welcome";
        }
        private DelegateCommand _checkForUpdatesCmd;

        /// <summary>
        /// Created on first access; CanCheckForUpdates keeps the command disabled while an update
        /// operation is in progress.
        /// </summary>
        public ICommand CheckForUpdatesCommand
        {
            get
            {
                if (_checkForUpdatesCmd == null)
                    _checkForUpdatesCmd = new DelegateCommand(DoCheckForUpdates, CanCheckForUpdates, raiseCanExecuteOnPropertyChange: true);


                return _checkForUpdatesCmd;
            }
        }
        private ICommand _lastCmd;

        private DelegateCommand _restartCmd;
        private DelegateCommand<Nullable<bool>> _customizeCmd;
        private DelegateCommand<Torritix_Window> _customizeCloseCmd;
        private DelegateCommand _selectAllCmd;
        private bool _isMultipleSelectionInProgress = false;
        private DelegateCommand _launchBitLockerSettingsCmd;


        /// <summary>
        /// Points at the command of the last flow started (check, download and install, or library
        /// download retry), so a single retry button re-runs that flow; both accessors log.
        /// </summary>
        public ICommand RetryLastCommand
        {
            get
            {
                _logger.Info("Setting the property value of RetryLastCommand: " + DateTime.Now);
                return _lastCmd;
            }
            private set
            {
                _logger.Info("RetryLastCommand: " + value);
                SetProperty(ref _lastCmd, value, nameof(RetryLastCommand));
            }
        }

        private DelegateCommand<bool> _selectAllDockUpdatesCommand;

        public ICommand SelectAllDockUpdatesCommand
        {
            get
            {
                if (_selectAllDockUpdatesCommand == null)
                {
                    _selectAllDockUpdatesCommand = new DelegateCommand<bool>(DoSelectAllDockUpdates);
                }
                return _selectAllDockUpdatesCommand;
            }
        }
        /// <summary>
        /// Checking the dock box selects the dock updates first; unchecking only rebuilds the
        /// sections with the box cleared, leaving item selections as they are.
        /// </summary>
        private void DoSelectAllDockUpdates(bool newval)
        {
            if (newval == true)
            {
                SetAllDockUpdates(newval);
            }

            RefreshUpdateItems(newval);
        }

        /// <summary>
        /// Sets every dock update to the new value and, for each urgency that has a dock update,
        /// selects every update in that section's list as built by the last refresh. Example: a
        /// critical dock update selects all of CriticalList while the optional section stays as it
        /// was. The bulk flag keeps each item's selection change from triggering its own refresh.
        /// </summary>
        private void SetAllDockUpdates(bool newval)
        {
            List<UpdateComponentViewModel> tempDockList = GetDockUpdates(AvailableUpdates);
            if (tempDockList != null && tempDockList.Count > 0)
            {
                _isMultipleSelectionInProgress = true;
                bool canSelectAllCritical = false;
                bool canSelectAllRecommended = false;
                bool canSelectAllOptional = false;
                tempDockList.ForEach(update =>
                {
                    update.IsSelected = newval;
                    switch (update.Info.Urgency)
                    {
                        case ComponentUrgencyType.Critical:
                            canSelectAllCritical = true;
                            break;
                        case ComponentUrgencyType.Recommended:
                            canSelectAllRecommended = true;
                            break;
                        case ComponentUrgencyType.Optional:
                            canSelectAllOptional = true;
                            break;
                        default:
                            break;
                    }
                });
                if (canSelectAllCritical == true)
                {
                    CriticalList.ForEach(update => update.IsSelected = true);
                }
                if (canSelectAllRecommended == true)
                {
                    RecommendedList.ForEach(update => update.IsSelected = true);
                }
                if (canSelectAllOptional == true)
                {
                    OptionalList.ForEach(update => update.IsSelected = true);
                }

                _isMultipleSelectionInProgress = false;
            }
        }

        private DelegateCommand _downloadAndInstallCommand;

        public ICommand DownloadAndInstallCommand
        {
            get
            {
                if (_downloadAndInstallCommand == null)
                {
                    _downloadAndInstallCommand = new DelegateCommand(DoDownloadAndInstall, CanDownloadAndInstall);
                }
                return _downloadAndInstallCommand;
            }
        }

        /// <summary>
        /// With no list loaded the command stays enabled; once a list exists, at least one update
        /// must be selected.
        /// </summary>
        private bool CanDownloadAndInstall()
        {
            bool retVal = true;
            if (AvailableUpdates != null)
            {
                retVal = AvailableUpdates.Count(component => component.IsSelected) > 0;
            }
            return retVal;
        }

        /// <summary>
        /// Skips the blocking check for a resumed apply operation, stops the BitLocker watcher
        /// (LoadUpdates starts it again), marks the operation in progress, records the command for
        /// retry, clears the messages and lets the derived class start the work.
        /// </summary>
        private void DoDownloadAndInstall()
        {
            try
            {
                if (_isApplyUpdatesOperationInProgress == false)
                {
                    if (BlockOnOperationInProgress() == true)
                    {
                        return;
                    }
                }

                _bitLockerStatusWatcher?.StopWatcher();

                IsUpdateOperationInProgress = true;
                RetryLastCommand = DownloadAndInstallCommand;
                App.IsRunningUnattended = false;
                _cancelInProgress = false;
                WarningMessage = string.Empty;
                PowerAdapterMessage = string.Empty;
                DockSelectedMessage = string.Empty;
                AutoRestartOptionLockedMessage = string.Empty;
                _logger.Info("Download latest Updates and Install");
                PostDoDownloadAndInstall();
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        protected virtual void PostCheckForUpdatesStart()
        {

        }


        protected virtual void DoDetermineUpdate()
        {

        }

        protected virtual void PostMainDetrmineUpdates_Complete_InvalidSystem()
        {

        }

        /// <summary>
        /// Accepts results only while determine-updates is the current activity, so a result
        /// arriving after a cancel is dropped. The raw list goes into _serviceUpdate before
        /// LoadUpdates, which reads that field rather than its parameter; an unsupported model goes
        /// to a separate hook.
        /// </summary>
        public void DetermineUpdates_Complete(List<ComponentInfo> availableUpdates,
            bool modelSupported = true, string report = null)
        {
            try
            {
                _logger.Info("Determining Updates for Install is Completed");
                IsUpdateOperationInProgress = false;
                if (Activity == ActivityState.CheckForUpdatesDetermineUpdates)
                {
                    _serviceUpdate = availableUpdates;

                    LoadUpdates(availableUpdates);

                    int selectedUpdatesCount = AvailableUpdates.Count(component => component.IsSelected);

                    if (modelSupported == true)
                    {
                        PostMainDetermineUpdates_Complete();
                    }
                    else
                    {
                        PostMainDetrmineUpdates_Complete_InvalidSystem();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        protected virtual void PostDoDownloadAndInstall()
        {

        }

        protected virtual void PostMainDownloadUpdates_Complete()
        {

        }

        protected virtual void PostDoInstallDownloads()
        {

        }

        #endregion

        #region Private Methods

        public List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

        /// <summary>
        /// Returns false, letting the caller go on, when the service is idle, its operation has
        /// completed, or the query throws. Otherwise it switches to the blocking screen at 0
        /// percent, starts monitoring the operation in the background and returns true so the
        /// caller stops.
        /// </summary>
        private bool BlockOnOperationInProgress()
        {
            try
            {
                OperationProgress serviceOperationProgress = null;
                new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                    (T) => { serviceOperationProgress = T.GetCurrentOperationProgress(); }
                );
                if (serviceOperationProgress == null || serviceOperationProgress.IsCompleted)
                {
                    return false;
                }
                _logger.Info(String.Format("A '{0}' operation, owned by the ",
                          serviceOperationProgress.InvocationName) +
                     String.Format("'{0}' application, is currently in progress. ", serviceOperationProgress.Owner) +
                     "Block until the operation completes.");

                IsUpdateOperationInProgress = true;
                ClearDisplayedMessages();
                WarningMessage = (string)App.Current.FindResource("localOperationInProgressWarning");
                ProgressIsIndeterminate = true;
                ProgressMinimum = 0;
                ProgressMaximum = 100;
                ProgressText = string.Format((string)App.Current.FindResource("localOperationCompletionPercentage"), 0);
                State = "Blocking_On_Another_Operation_In_Progress";

                // The task is not awaited; MonitorCurrentOperation moves the screen to
                // Blocking_Finished when the service operation ends.
                Task.Factory.StartNew(() => MonitorCurrentOperation());

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred while checking if the service is currently executing an operation.", ex);
                return false;
            }
        }

        /// <summary>
        /// Progress&lt;T&gt; captures the synchronization context present when it is created;
        /// inside the thread-pool task started by BlockOnOperationInProgress there is none, so
        /// progress reports run on the thread pool. Completion is a fraction. Example: 0.456 shows
        /// 45 percent after the int cast truncates.
        /// </summary>
        private async Task MonitorCurrentOperation()
        {
            try
            {
                var progress = new Progress<OperationProgress>();
                progress.ProgressChanged += (sender, operationProgress) =>
                {
                    if (operationProgress != null)
                    {
                        int percentCompletion = (int)(operationProgress.Completion * 100);
                        ProgressText = string.Format((string)App.Current.FindResource("localOperationCompletionPercentage"), percentCompletion);
                        _logger.Info(String.Format("Service is busy. Operation is {0}% completed.", percentCompletion));
                    }
                };

                await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask(
                    (T) =>
                    {
                        // Result blocks until the service operation ends; a cancellation then
                        // arrives wrapped in an AggregateException, which the second catch block
                        // unwraps.
                        _ = T.MonitorCurrentOperationProgressAsync<OperationResult>(progress, CancellationToken.None).Result;
                    }
                );

                WarningMessage = string.Empty;
                InformationMessage = (string)App.Current.FindResource("localOperationCompletedInfo");
                _logger.Info("Service operation has completed. Service is available now.");
            }
            catch (UpdateOperationCancellationException)
            {
                WarningMessage = string.Empty;
                InformationMessage = (string)App.Current.FindResource("localOperationCompletedInfo");
                _logger.Info("Service operation has been canceled. Service is available now.");
            }
            catch (AggregateException aggrEx)
            {
                if (aggrEx.InnerException is UpdateOperationCancellationException)
                {
                    WarningMessage = string.Empty;
                    InformationMessage = (string)App.Current.FindResource("localOperationCompletedInfo");
                    _logger.Info("Service operation has been canceled. Service is available now.");
                }
                else
                {
                    WarningMessage = (string)App.Current.FindResource("localProblemCheckingOperationProgressWarning");
                    _logger.Error("Error occurred while checking if the service operation has completed.", aggrEx);
                    _logger.Warn("Exiting checking for service busy state.");
                }
            }
            catch (Exception ex)
            {
                WarningMessage = (string)App.Current.FindResource("localProblemCheckingOperationProgressWarning");
                _logger.Error("Error occurred while checking if the service operation has completed.", ex);
                _logger.Warn("Exiting checking for service busy state.");
            }
            finally
            {
                // Runs on every path, so the blocking screen always ends, whether the operation
                // completed, was cancelled or could not be monitored.
                State = "Blocking_Finished";
            }
        }

        /// <summary>
        /// Rebuilds the update list from _serviceUpdate. The errors-only filter mode keeps
        /// inventory components, unnamed components are dropped, and the list is sorted by urgency,
        /// then name. Every item starts selected and is watched for selection changes, then the
        /// BitLocker watcher restarts with the states just read. If a BitLocker query throws,
        /// AvailableUpdates stays the empty list assigned first.
        /// </summary>
        private void LoadUpdates(List<ComponentInfo> components)
        {
            AvailableUpdates = new List<UpdateComponentViewModel>();
            try
            {
                UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;

                // The BitLocker states are read once into locals so that the shared flags and the
                // watcher start from the same values.
                var aisBitLockerOperationInProgress = IsBitLockerOperationInProgress;
                UpdateComponentViewModel.IsBitLockerOperationInProgress = aisBitLockerOperationInProgress;

                var aisBitLockerEnabled = IsBitLockerEnabled;
                UpdateComponentViewModel.IsBitLockerEnabled = aisBitLockerEnabled;

                UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = IsAutomaticallySuspendBitLockerEnabled;

                List<ComponentInfo> filteredComponentList = _serviceUpdate;
                if (Settings.UpdateFilter.FilterApplicableMode.ToString() == FilterApplicableModes.ErrorsOnly.ToString())
                {
                    filteredComponentList = filteredComponentList.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                }
                var filter = filteredComponentList.FindAll(update => update.Name.Length > 0);
                AvailableUpdates = filter.ToUpdateComponent();

                // Urgency dominates because its difference is multiplied by 1000. Example:
                // urgencies one apart give plus or minus 1000 plus the name comparison, so names
                // decide only within the same urgency, as long as the name comparison stays within
                // plus or minus 999.
                AvailableUpdates.Sort((lower, higher) =>
                    {
                        return (((int)lower.Info.Urgency - (int)higher.Info.Urgency) * 1000) +
                            string.Compare(lower.Info.Name, higher.Info.Name);
                    }
                );

                AvailableUpdates.ForEach(update =>
                    {
                        update.IsSelected = true;
                        update.PropertyChanged += UpdateComponent_PropertyChanged;
                    }
                );

                //Set it the App.cs instance
                App.Current.AvailableUpdates = AvailableUpdates;
                // The watcher starts with the states just read, so it reports only later changes.
                _bitLockerStatusWatcher?.StartWatcher(aisBitLockerOperationInProgress, aisBitLockerEnabled);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Ends a check for updates. Success rebuilds the sections and counts the selected updates;
        /// each error status shows the error screen with its exit code; a cancel returns to
        /// Welcome. During a chained update, Activity resets only for an error code or for a check
        /// that found nothing. Otherwise, with a minimized default window, both branches shut the
        /// application down with the computed return code when no update is selected. Example: a
        /// network error while minimized exits with CheckForUpdatesError, because the selected
        /// count stays 0.
        /// </summary>
        protected void CheckForUpdatesFinish(FinishStatus status)
        {

            try
            {
                _logger.Info("Finishing the Latest Update Check");
                IsUpdateOperationInProgress = false;
                _isGetApplicableUpdatesOperationInProgress = false;
                // Marks that a check has completed in this session.
                _isDetermineUpdateCompleted = true; //To determine whether deploy options: install update is invoked from 'Welcome' or 'x Updates Available' screen
                // Starts as NoUpdatesToInstall and changes only on the error and
                // model-not-supported branches; it becomes the exit code of an automatic shutdown.
                ReturnCodes appReturnCode = ReturnCodes.NoUpdatesToInstall;
                int selectedUpdatesCount = 0;
                switch (status)
                {
                    case FinishStatus.Successful:
                        RefreshUpdateItems();
                        selectedUpdatesCount = AvailableUpdates != null
                            ? AvailableUpdates.Count(update => update.IsSelected)
                            : 0;
                        break;
                    case FinishStatus.Error:
                        State = "Maintenance_Check_Error";
                        _supressEventHandlerStateChanges = true;
                        WarningMessage =
                            ResourceLookUps.LoadResource<string>("localCheckForUpdatesErrorWarningMessage",
                                App.Current);
                        appReturnCode = ReturnCodes.CheckForUpdatesError;
                        break;
                    case FinishStatus.NetworkError:
                        State = "Maintenance_Check_Error";
                        _supressEventHandlerStateChanges = true;
                        WarningMessage =
                            ResourceLookUps.LoadResource<string>("localNetworkConnectionErrorMessage", App.Current);
                        appReturnCode = ReturnCodes.CheckForUpdatesError;
                        break;
                    case FinishStatus.ModelNotSupported:
                        State = "Maintenance_Check_ModelNotSupported";
                        _supressEventHandlerStateChanges = true;
                        WarningMessage = string.Empty;
                        appReturnCode = ReturnCodes.ModelNotSupported;
                        break;
                    case FinishStatus.Canceled:
                        _cancelInProgress = false;
                        State = "Welcome";
                        break;
                    default:
                        break;
                }
                //Force Automatic Exit if launched silently and no updates are available 
                if (App.IsRunningChainedUpdate)
                {
                    if (appReturnCode == ReturnCodes.NoUpdatesToInstall)
                    {
                        if (selectedUpdatesCount == 0 && State == "Maintenance_Check_NoAvailableUpdates")
                        {
                            Activity = ActivityState.NoActivity;
                        }
                    }
                    else
                    {
                        Activity = ActivityState.NoActivity;
                    }
                }
                else
                {
                    if ((WindowState)Enum.Parse(typeof(WindowState), DCUCfg.DefaultWindowState) == WindowState.Minimized)
                    {
                        if (App.IsRunningUnattended &&
                            (AutomationModes)Settings.Schedule.AutomationMode == AutomationModes.DetermineUpdates)
                        {
                            if (selectedUpdatesCount == 0)
                            {
                                // Shutdown must run on the UI thread, and this method can be
                                // reached from worker callbacks, so it goes through the dispatcher
                                // captured in Initialize.
                                _uiDispatcher.Invoke(() => { App.Current.Shutdown((int)appReturnCode); });
                            }
                        }
                        else if (selectedUpdatesCount == 0)
                        {
                            _uiDispatcher.Invoke(() => { App.Current.Shutdown((int)appReturnCode); });
                        }
                    }
                    Activity = ActivityState.NoActivity;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private List<ComponentInfo> _serviceUpdate = new List<ComponentInfo>();
        /// <summary>
        /// Central refresh: clears the messages, sets the prerequisite and power warnings, builds
        /// the dock section, then each urgency section, then the screen state and the BIOS
        /// warnings. isChecked is the requested dock checkbox value; callers pass the stored
        /// _dockIsChecked, true by default, or false after an urgency select-all. An empty update
        /// list switches to the no-updates screen and returns before any section is built.
        /// </summary>
        private void RefreshUpdateItems(bool isChecked = true)
        {
            try
            {
                _logger.Info("Refresh the Updated Downloads");
                //reset back to default
                ClearDisplayedMessages();
                base.SetProperty(ref _peripheralConnectionMessage, nameof(PeripheralConnectionMessage), nameof(State), nameof(AvailableUpdates));
                int totalUpdatesAvailable = 0;
                SetProperty(ref _availableUpdates, AvailableUpdates, nameof(RefreshUpdateItems));
                if (AvailableUpdates != null)
                {
                    totalUpdatesAvailable = AvailableUpdates.Count();
                }
                if (totalUpdatesAvailable > 0)
                {
                    //check for Prereq
                    if (GetSelected(AvailableUpdates).Any(update => update.IsPrerequisite))
                    {
                        PrerequisiteMessage =
                            ResourceLookUps.LoadResource<string>("localPrereqFoundWarning", App.Current);
                    }
                    else
                    {
                        PrerequisiteMessage = string.Empty;
                    }

                    //check for PowerAdapter
                    if (AvailableUpdates.Count(update => update.RequiresPowerAdapter) > 0 && !IsSystemPowerAdapterConnected)
                    {
                        PowerAdapterMessage =
                            ResourceLookUps.LoadResource<string>("localPowerAdapterWarning", App.Current);
                    }

                    // The Dock Section
                    DockIsVisible = false;
                    var updates = GetDockUpdates(AvailableUpdates);
                    if (updates != null && updates.Count > 0)
                    {
                        DockIsVisible = true;
                        DockList = updates;
                        DockIsEnabled = true;
                        // The DockIsChecked setter may already force the box off; the check below
                        // also disables the box, and clears it when checking was requested,
                        // whenever any dock update disallows installation.
                        DockIsChecked = isChecked;

                        if (DockList.Any(x => x.IsInstallAllowedDockUpdates == false))
                        {
                            if (isChecked == true)
                            {
                                DockIsChecked = false;
                            }
                            DockIsEnabled = false;
                        }

                        // Pushes the final dock checkbox value to the static that every update
                        // item reads.
                        UpdateComponentViewModel.IsDockSelected = DockIsChecked;
                    }
                    else
                    {
                        // With no dock updates the box is cleared only when the caller asked for
                        // it checked; when false was passed, the stored value is left alone.
                        // Either way the checkbox is disabled.
                        if (isChecked == true)
                        {
                            DockIsChecked = false;
                        }
                        DockIsEnabled = false;
                    }

                    DockCheckedAndVisible = GetIsDockCheckedAndVisible();
                }
                else
                {
                    // The state field is written through SetProperty, so State and
                    // DockSelectedMessage are raised; the sections below are left as they were.
                    SetProperty(ref _state, "Maintenance_Check_NoAvailableUpdates", nameof(State), nameof(DockSelectedMessage));
                    NoUpdatesMessage = ResourceLookUps.LoadResource<string>("localSystemUpToDate", App.Current);
                    return;
                }

                //The Critical Section
                CriticalIsVisible = Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
                List<UpdateComponentViewModel> criticalList = GetUpdates(AvailableUpdates,
                    ComponentUrgencyType.Critical);
                if (DockIsChecked)
                {
                    if (criticalList.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        CriticalIsVisible = true;
                    }
                }
                if (CriticalIsVisible)
                {
                    CriticalList = criticalList;
                    List<UpdateComponentViewModel> selected = GetSelected(criticalList);
                    // The section checkbox shows checked when any update in it is selected.
                    CriticalIsChecked = selected.Count > 0;

                    if (criticalList.Count > 0)
                    {
                        if (criticalList.Any(update => update.Info.IsDockUpdate))
                        {
                            CriticalIsEnabled = !DockIsChecked;
                        }
                        else
                        {
                            CriticalIsEnabled = true;
                        }
                    }
                    else
                    {
                        CriticalIsEnabled = false;
                    }
                }
                else
                {
                    CriticalList.Clear();
                }

                //The Recommended Section
                RecommendedIsVisible = Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
                List<UpdateComponentViewModel> recommendedList = GetUpdates(AvailableUpdates,
                    ComponentUrgencyType.Recommended);
                if (DockIsChecked)
                {
                    if (recommendedList.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        RecommendedIsVisible = true;
                    }
                }
                if (RecommendedIsVisible)
                {
                    RecommendedList = recommendedList;
                    List<UpdateComponentViewModel> selected = GetSelected(recommendedList);
                    RecommendedIsChecked = selected.Count > 0;
                    if (recommendedList.Count > 0)
                    {
                        if (recommendedList.Any(update => update.Info.IsDockUpdate))
                        {
                            RecommendedIsEnabled = !DockIsChecked;
                        }
                        else
                        {
                            RecommendedIsEnabled = true;
                        }
                    }
                    else
                    {
                        RecommendedIsEnabled = false;
                    }
                }
                else
                {
                    RecommendedList.Clear();
                }

                //The Optional Section
                OptionalIsVisible = Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
                List<UpdateComponentViewModel> optionalList = GetUpdates(AvailableUpdates,
                    ComponentUrgencyType.Optional);
                if (DockIsChecked)
                {
                    if (optionalList.Any(x => x.HasDependency || x.IsDependency || x.Info.IsDockUpdate))
                    {
                        OptionalIsVisible = true;
                    }
                }
                if (OptionalIsVisible)
                {
                    OptionalList = optionalList;
                    List<UpdateComponentViewModel> selected = GetSelected(optionalList);
                    OptionalIsChecked = selected.Count > 0;

                    if (optionalList.Count > 0)
                    {
                        if (optionalList.Any(update => update.Info.IsDockUpdate))
                        {
                            OptionalIsEnabled = !DockIsChecked;
                        }
                        else
                        {
                            OptionalIsEnabled = true;
                        }
                    }
                    else
                    {
                        OptionalIsEnabled = false;
                    }
                }
                else
                {
                    OptionalList.Clear();
                }
                // In a chained update the screen state is not changed here.
                if (App.IsRunningChainedUpdate == false)
                {
                    if (totalUpdatesAvailable > 0)
                    {
                        SetProperty(ref _state, "Maintenance_Check_AvailableUpdates", nameof(State), nameof(DockSelectedMessage));
                    }
                }

                if (AvailableUpdates.Count(update => update.RequiresPowerAdapter) > 0)
                {
                    SetProperty(ref _peripheralConnectionMessage, PeripheralConnectionMessage, nameof(PeripheralConnectionMessage), nameof(AvailableUpdates));
                }

                // The BIOS reboot warning is set only when a BIOS update is selected; the
                // BIOSRebootWarning getter shows it only on the available-updates screen.
                if (AvailableUpdates.Any(x => x.Info.UpdateType == ComponentUpdateType.Bios && x.IsSelected == true))
                {
                    BIOSRebootWarning = ResourceLookUps.LoadResource<string>("localBIOSRebootWarningMessage", Application.Current);
                }

                CheckIfBiosUpdateRequiresAutoRestart(AvailableUpdates);
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Clears the lock message, then sets it only when a BIOS update is selected while
        /// BitLocker is enabled and automatic suspension is on. A null list leaves it cleared, and
        /// an exception from the BitLocker query reaches the caller.
        /// </summary>
        private void CheckIfBiosUpdateRequiresAutoRestart(List<UpdateComponentViewModel> availableUpdates)
        {
            AutoRestartOptionLockedMessage = string.Empty;
            if (availableUpdates == null)
            {
                return;
            }
            if (availableUpdates.Any(x => x.Info.UpdateType == ComponentUpdateType.Bios && x.IsSelected == true) == true)
            {
                if (IsBitLockerEnabled && IsAutomaticallySuspendBitLockerEnabled)
                {
                    AutoRestartOptionLockedMessage = ResourceLookUps.LoadResource<string>("localAutoRestartOptionLockedDueToBitLockerWarningMessage", Application.Current);
                }
            }
        }

        /// <summary>
        /// Empties every message property a screen shows, so each refresh or blocking step starts
        /// without stale text.
        /// </summary>
        private void ClearDisplayedMessages()
        {
            WarningMessage = string.Empty;
            BIOSRebootWarning = string.Empty;
            NoUpdatesMessage = string.Empty;
            PrerequisiteMessage = string.Empty;
            PowerAdapterMessage = string.Empty;
            DockSelectedMessage = string.Empty;
            PeripheralConnectionMessage = string.Empty;
            AutoRestartOptionLockedMessage = string.Empty;
        }

        /// <summary>
        /// Ignores reports once the download step is no longer current; otherwise it shows the
        /// overall byte percentage, the bytes transferred and a "current of total downloads"
        /// status. A 0 of 0 byte report gives NaN and leaves the display unchanged.
        /// </summary>
        protected void MainDownloadUpdates_Progress(DownloadProgress progress)
        {
            if (Activity != ActivityState.InstallUpdatesDownload)
            {
                return;
            }

            var download = (double)((double)progress.DownloadedBytes / (double)progress.TotalBytes) * 100.0;
            _logger.Info(string.Format("Download Progress: {0} of {1} ({2:F2}% complete overall)",
                progress.CurrentDownloads, progress.TotalDownloads, download));
            //Set the progress
            if (!Double.IsNaN(download))
            {
                ProgressValue = download;

                string format = (string)App.Current.FindResource("localDownloadBytesTransferredFormat");
                ProgressText = string.Format(format,
                    _bytes.Convert(progress.DownloadedBytes.ToString(), typeof(string), null,
                        CultureInfo.CurrentUICulture),
                    _bytes.Convert(progress.TotalBytes.ToString(), typeof(string), null, CultureInfo.CurrentUICulture));

                var resource = (string)App.Current.FindResource("localDownloading");
                string status = string.Format(resource, progress.CurrentDownloads, progress.TotalDownloads);
                DownloadingStatus = status;
            }
        }

        /// <summary>
        /// Sets the ready text for one or many downloads, then picks the screen. No failures shows
        /// downloads-ready; failures with nothing downloaded show the total-failure screen;
        /// otherwise the partial-failure screen shows a note. Example: 5 updates requested and 3
        /// downloaded give a failure count of 2, so the plural note is used, or the dependency
        /// variant when a failed item was a dependency. Activity is reset in every case.
        /// </summary>
        protected void MainDownloadsReadyForInstall(bool failuresOccurred, bool hasFailedDependency)
        {
            _logger.Info("Downloads are Ready for Install");
            var resource = (string)App.Current.FindResource("localDownloadedUpdatesReadyTrayAlert");
            
            if (DownloadedUpdates.Count == 1)
            {
                DownloadsReadyStatus = (string)App.Current.FindResource("localOneDownloadedUpdateReady");
            }
            else
            {
                DownloadsReadyStatus =
                    string.Format((string)App.Current.FindResource("localNumDownloadedUpdatesReady"),
                        DownloadedUpdates.Count);
            }

            if (failuresOccurred)
            {
                if (DownloadedUpdates.Count == 0)
                {
                    State = "Maintenance_Update_Downloads_TotalFail";
                    var res1 = (string)App.Current.FindResource("localDownloadTotalFailure");
                    WarningMessage = (string)App.Current.FindResource("localDownloadTotalFailureNote");
                }
                else
                {
                    State = "Maintenance_Update_Downloads_PartialFail";
                    int failCount = _numberOfInstallUpdates - DownloadedUpdates.Count;
                    if (failCount == 1)
                    {
                        var res2 = (string)App.Current.FindResource("localOneDownloadedUpdatesReadyWithFailures");
                        WarningMessage =
                            (string)App.Current.FindResource("localOneDownloadedUpdatesReadyWithFailuresNote");
                    }
                    else
                    {
                        string.Format((string)App.Current.FindResource("localNumDownloadedUpdatesReadyWithFailures"), failCount);
                        if (hasFailedDependency)
                        {
                            WarningMessage = string.Format(
                                (string)App.Current.FindResource("localNumDownloadedDependencyUpdatesReadyWithFailuresNote"),
                                failCount);
                        }
                        else
                        {
                            WarningMessage =
                                string.Format(
                                    (string)App.Current.FindResource(
                                        "localNumDownloadedUpdatesReadyWithFailuresNote"),
                                    failCount);
                        }
                    }
                }
            }
            else
            {
                State = "Maintenance_Update_DownloadsReady";
            }

            Activity = ActivityState.NoActivity;
        }

        /// <summary>
        /// Ends an install. Success shows complete or complete-with-restart; both errors show the
        /// error screen. A cancel during download, dependency or BIOS install returns to Welcome
        /// for a resumed operation, or to the rebuilt selection screen; a cancel during the main
        /// install shows the partial result with a cancelled warning. If a restart is required and
        /// AutoRestart is on, the countdown starts.
        /// </summary>
        protected void InstallUpdatesFinished(FinishStatus status)
        {
            _logger.Info("Finished installing the updates");
            IsUpdateOperationInProgress = false;
            ProgressTextSpinnerIsVisible = false;
            PeripheralConnectionMessage = string.Empty;
            string resourceString = string.Empty;
            switch (status)
            {
                case FinishStatus.Successful:
                    if (_isRestartRequired)
                    {
                        State = "Maintenance_Update_CompleteWithRestart";
                    }
                    else
                    {
                        State = "Maintenance_Update_Complete";
                    }

                    // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know what to
                    // do with the result (e.g. restart required, up to date, failed, etc.) .
                    _supressEventHandlerStateChanges = true;

                    UpdateResult = new UpdateResult(_numberOfInstallUpdates, _numberOfInstallSuccessful,
                        _numberOfInstallFailed, _isRestartRequired);
                    break;
                case FinishStatus.Error:
                    State = "Maintenance_Update_Error";
                    // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know what to
                    // do with the result (e.g. restart required, up to date, failed, etc.) .
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = (string)App.Current.FindResource("localInstallUpdatesErrorWarningMessage");
                    break;
                case FinishStatus.NetworkError:
                    State = "Maintenance_Update_Error";
                    // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know what to
                    // do with the result (e.g. restart required, up to date, failed, etc.) .
                    _supressEventHandlerStateChanges = true;
                    WarningMessage = (string)App.Current.FindResource("localNetworkConnectionErrorMessage");
                    break;
                case FinishStatus.Canceled:
                    _cancelInProgress = false;
                    resourceString = (string)App.Current.FindResource("localInstallationCancelled");
                    //reset to main page
                    switch (Activity)
                    {
                        case ActivityState.InstallUpdatesDownload:
                        case ActivityState.InstallUpdatesDependencyInstall:
                        case ActivityState.InstallUpdatesBIOSInstall:
                            // When attempt is made to cancel 'apply updates/install updates' operation after a part 
                            // or all updates have been applied and subsequently they have been uninstalled. e.g.
                            //  1. user clicks 'Download and Install' on 'Selected Updates' screen.
                            //  2. A reboot is required to complete the applied updates. Launch into 'Installation complete 
                            //     with reboot required' screen.
                            //  3. User clicks 'Apply restore points' (a.k.a., 'Advanced driver restore'). After some preliminary 
                            //     processing resulting in no drivers cab available (e.g. because sandbox directory is marked 
                            //     as read-only), installed updates are uninstalled.
                            //  4. User clicks 'Cancel maintenance operation'.
                            if (_isApplyUpdatesOperationInProgress)
                            {
                                // A resumed operation has no selection screen of its own to go
                                // back to, so the view returns to Welcome.
                                _logger.Info("Install operation was canceled. Launching back into 'Welcome' screen rather than 'Selected Updates' screen.");
                                State = "Welcome";
                            }
                            else
                            {
                                RefreshUpdateItems(_dockIsChecked);
                                State = "Maintenance_Check_AvailableUpdates";
                            }
                            break;
                        case ActivityState.InstallUpdatesInstall:
                            if (_isRestartRequired)
                            {
                                State = "Maintenance_Update_CompleteWithRestart";
                            }
                            else
                            {
                                State = "Maintenance_Update_Complete";
                            }

                            // Supress further 'IsAdvancedDriverRestoreEnabled' event change handling since we now know
                            // what to do with the result of the restore (e.g. restart required, up to date, failed, etc.) .
                            _supressEventHandlerStateChanges = true;

                            UpdateResult = new UpdateResult(_numberOfInstallUpdates, _numberOfInstallSuccessful,
                                _numberOfInstallFailed, _isRestartRequired);
                            WarningMessage = resourceString;
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }

            //Notify that a reboot is required
            if (_isRestartRequired)
            {
                if (AutoRestart)
                {
                    // The wait comes from the schedule settings: DefaultTime means 15 minutes, any
                    // other value is taken as its number of minutes. Example: a value of 30 makes
                    // the deadline now plus 30 minutes.
                    RebootWaitOption waitTime = (RebootWaitOption)Settings.Schedule.RebootWait;
                    _logger.Info(string.Format("Reboot wait time is set to: {0}", waitTime));
                    var rebootCountdown = waitTime == RebootWaitOption.DefaultTime
                        ? 15
                        : (int)waitTime;

                    _restartAfterTime = DateTime.Now.AddMinutes(rebootCountdown);

                    AutoRestartMessage =
                        string.Format((string)App.Current.FindResource("localNumAutomaticRebootMinutes"),
                            rebootCountdown);
                    // First tick after 30 seconds, then every 30 seconds on a thread-pool thread;
                    // each tick updates the remaining-time text or restarts once the deadline has
                    // passed.
                    _timerRestartCountdown = new System.Threading.Timer(SystemRestartCountDown, null, 30000, 30000);
                }
            }

            // Resetting Activity makes later callbacks from this install ignored, and clearing the
            // resume flag means the next install checks the service again.
            Activity = ActivityState.NoActivity;
            _isApplyUpdatesOperationInProgress = false;
        }

        private void DoSelectAllOptionalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Optional);
        }

        private void DoSelectAllRecommendedUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Recommended);
        }

        private void DoSelectAllCriticalUpdates(bool newValue)
        {
            SetUpdates(newValue, true, ComponentUrgencyType.Critical);
        }

        /// <summary>
        /// Sets every update of one urgency to the new value without a refresh per item, then
        /// rebuilds once with false, which also clears the dock checkbox when dock updates exist.
        /// </summary>
        private void SetUpdates(bool newValue, bool configOnly, ComponentUrgencyType componentUrgency)
        {
            List<UpdateComponentViewModel> updatesList = GetUpdates(AvailableUpdates, componentUrgency);
            _isMultipleSelectionInProgress = true;
            updatesList.ForEach(update =>
            {
                update.IsSelected = newValue;
            });
            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(false);
        }

        /// <summary>
        /// Returns a new list from FindAll, so clearing or replacing a section list never changes
        /// AvailableUpdates.
        /// </summary>
        private List<UpdateComponentViewModel> GetUpdates(List<UpdateComponentViewModel> updates,
            ComponentUrgencyType componentUrgency)
        {
            return updates.FindAll(update => update.Info.Urgency == componentUrgency);
        }

        /// <summary>
        /// Runs on the timer thread. Once the deadline has passed it restarts the system; otherwise
        /// it shows the whole minutes remaining, or a "few seconds" note under one minute. Example:
        /// 14 minutes 40 seconds left shows 14. Any exception is reported to the main view model as
        /// an unknown application error.
        /// </summary>
        private void SystemRestartCountDown(object state = null)
        {
            try
            {
                if (DateTime.Now > _restartAfterTime)
                {
                    DoSystemRestart();
                }
                else
                {
                    TimeSpan timeRemaining = _restartAfterTime - DateTime.Now;
                    if (timeRemaining.Minutes == 0)
                    {
                        AutoRestartMessage = (string)App.Current.FindResource("localAutomaticRebootFewSec");
                    }
                    else
                    {
                        AutoRestartMessage =
                            string.Format((string)App.Current.FindResource("localNumAutomaticRebootMinutes"),
                                timeRemaining.Minutes);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred", ex);
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.Unknown, false);
            }
        }

        /// <summary>
        /// A successful restart request closes the application with code 0 through the UI
        /// dispatcher; a failed one disables the restart command, removes the countdown text and
        /// shows a warning.
        /// </summary>
        private void DoSystemRestart()
        {
            try
            {
                if (Reboot())
                {
                    _uiDispatcher.Invoke(() => { App.Current.Shutdown(0); });
                }
                else
                {
                    _systemRestartFailed = true;
                    AutoRestartMessage = string.Empty;
                    WarningMessage = (string)App.Current.FindResource("localRebootError");
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        /// <summary>
        /// Asks the management service behind the "WindowsManagement.Principal" handler to restart
        /// the machine; an exception thrown inside the call is logged and reported as false.
        /// </summary>
        private bool Reboot()
        {
            var rebootResult = false;
            new ServiceHandler<IWin32_OperatingSystem>(Torritix.Obviria.ServiceShell.Core.ServiceFactoryPool.Get("WindowsManagement.Principal")).ExecuteCommand(
                (T) =>
                {
                    try
                    {
                        T.Reboot();
                        rebootResult = true;
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Occurred.", ex);
                        rebootResult = false;
                    }

                }
            );

            return rebootResult;
        }

        private bool CanCheckForUpdates()
        {
            return !IsUpdateOperationInProgress;
        }

        private List<UpdateComponentViewModel> GetSelected(List<UpdateComponentViewModel> updates)
        {
            return updates.FindAll(update => update.IsSelected);
        }

        /// <summary>
        /// Returns an empty list rather than null when there are no updates, so callers can test
        /// Count directly.
        /// </summary>
        private List<UpdateComponentViewModel> GetDockUpdates(List<UpdateComponentViewModel> updates)
        {
            var retVal = new List<UpdateComponentViewModel>();
            if (updates != null && updates.Count > 0)
            {
                retVal = updates.FindAll(update => update.Info.IsDockUpdate);
            }

            return retVal;
        }

        /// <summary>
        /// Resets for a new run: clears the cancel flag and progress text, fills an empty State
        /// with Welcome, and lets the filter and restore handlers change the screen again.
        /// </summary>
        private void StartOver()
        {
            try
            {
                _cancelInProgress = false;
                if ((string.IsNullOrEmpty(State) == true))
                {
                    State = "Welcome";
                }

                _supressEventHandlerStateChanges = false;

                ProgressText = string.Empty;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }


        /// <summary>
        /// Skips the blocking check when joining a running applicable-updates query. Without any
        /// filter selection, the check does not start; a warning appears instead and the filter
        /// settings view shows its mandatory-field text. Otherwise the operation is marked running,
        /// the sandbox and BitLocker status are checked and logged, and the check starts.
        /// </summary>
        private void DoCheckForUpdates()
        {
            try
            {
                if (_isGetApplicableUpdatesOperationInProgress == false)
                {
                    if (BlockOnOperationInProgress() == true)
                    {
                        return;
                    }
                }

                var viewModel = App.Current.ViewModelLocator.FilterSettingsViewModel;
                if (Torritix.RALTARIO.ViewModels.Extensions.Common.IsFiltersApplied(viewModel) == false)
                {
                    WarningMessage = ResourceLookUps.LoadResource<string>("localUpdateFilterMandatoryFieldDesc", App.Current);
                    viewModel.MandatoryFilterTextIsVisible = true;
                }
                else
                {
                    IsUpdateOperationInProgress = true;
                    App.IsRunningUnattended = false;
                    _logger.Info("Check for latest updates");
                    SetupSandboxDirectory();
                    LogBitLockerStatus();
                    CheckForUpdatesStart();
                    // Cleared after the start so that filter and restore-availability changes can
                    // again restart or reset the view.
                    _supressEventHandlerStateChanges = false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// The reverted directory only alerts an interactive user; an unrecoverable directory exits
        /// an unattended run with InvalidSandboxDir and alerts an interactive one. This runs at
        /// Initialize and at every check, so the alert can repeat.
        /// </summary>
        private void SetupSandboxDirectory()
        {
            try
            {
                switch (SandboxDirectoryResult)
                {
                    case CreateSandboxDirectoryResult.Success:
                        _logger.Info("Sandbox Directory Status: Nominal");
                        break;
                    case CreateSandboxDirectoryResult.RevertedToDefault:
                        _logger.Info("Sandbox Directory Status: Reverted");
                        //If not running silently, we can let them know about the issue
                        if (!App.IsRunningUnattended)
                        {
                            AppHandler.ShowWindowAlert("localCurrentDownloadLocationUnreachable", App.Current,
                                MessageBoxImage.Exclamation);
                        }
                        break;
                    case CreateSandboxDirectoryResult.Unrecoverable:
                        _logger.Info("Sandbox Directory Status: Unrecoverable");

                        if (App.IsRunningUnattended)
                        {
                            App.Current.Shutdown((int)ReturnCodes.InvalidSandboxDir);
                        }
                        else
                        {
                            AppHandler.ShowWindowAlert("localDefaultDownloadLocationUnreachable", App.Current,
                            MessageBoxImage.Exclamation);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Records the check command for retry and clears the cancel flag and warning; the derived
        /// class performs the check in PostCheckForUpdatesStart.
        /// </summary>
        private void CheckForUpdatesStart()
        {
            try
            {
                _logger.Info("Checking for latest updates");
                RetryLastCommand = CheckForUpdatesCommand;
                _cancelInProgress = false;
                WarningMessage = string.Empty;
                string resource = (string)App.Current.FindResource("localCheckingForUpdates");
                PostCheckForUpdatesStart();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        /// <summary>
        /// Only selection changes matter, and they are ignored during bulk selection so the bulk
        /// operation refreshes once at the end; the refresh uses the stored dock value rather than
        /// the getter, which is forced true during operations.
        /// </summary>
        private void UpdateComponent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                _logger.Info("UpdateComponent PropertyChanged: " + e.PropertyName);
                switch (e.PropertyName)
                {
                    case nameof(UpdateComponentViewModel.IsSelected):
                        if (_isMultipleSelectionInProgress == false)
                        {
                            _selectedReleaseID = (sender as UpdateComponentViewModel).Info.ReleaseID;
                            RefreshUpdateItems(_dockIsChecked);
                        }

                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }

        private void DoExit()
        {
            App.Current.Shutdown(0);
        }

        /// <summary>
        /// Sets the flag before sending the request so the cancel command stays disabled while it
        /// is in flight; the Canceled branches of the finish methods clear it again.
        /// </summary>
        private async void CancelMaintenanceOperation()
        {
            _cancelInProgress = true;
            await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask(
                    (T) => { T.CancelCurrentOperation(); }
                );
        }

        #endregion

        #endregion

        public ICommand CustomizeCommand
        {
            get
            {
                if (_customizeCmd == null)
                    _customizeCmd = new DelegateCommand<Nullable<bool>>(DoCustomize);

                return _customizeCmd;
            }
        }

        /// <summary>
        /// Turning off unattended mode before showing the modal customize dialog makes later finish
        /// steps take their interactive branches.
        /// </summary>
        private void DoCustomize(Nullable<bool> showHidden = false)
        {
            App.IsRunningUnattended = false;
            CustomizeView view = new CustomizeView();
            view.ShowDialog();
        }

        public ICommand CustomizeCloseCommand
        {
            get
            {
                if (_customizeCloseCmd == null)
                    _customizeCloseCmd = new DelegateCommand<Torritix_Window>(DoCustomizeClose);

                return _customizeCloseCmd;
            }
        }

        /// <summary>
        /// A null parameter does nothing; otherwise the dialog gets a true result and is closed.
        /// </summary>
        private void DoCustomizeClose(Torritix_Window dialog)
        {
            if (dialog != null)
            {
                ((Window)dialog).DialogResult = true;
                dialog.Close();
            }
        }

        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCmd == null)
                    _selectAllCmd = new DelegateCommand(SelectAllUpdates);

                return _selectAllCmd;
            }
        }

        /// <summary>
        /// Selects every update with per-item refresh suppressed, then rebuilds once using the
        /// stored dock checkbox value.
        /// </summary>
        private void SelectAllUpdates()
        {
            _isMultipleSelectionInProgress = true;
            AvailableUpdates.ForEach(update =>
            {
                update.IsSelected = true;
            });
            _isMultipleSelectionInProgress = false;
            RefreshUpdateItems(_dockIsChecked);
        }

        /// <summary>
        /// The base mapping returns an empty list, so a resumed apply operation shows updates only
        /// when a derived class supplies the conversion.
        /// </summary>
        public virtual List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList)
        {
            return new List<ComponentInfo>();
        }

        #region Power and BitLocker

        /// <summary>
        /// Uses the same UWP or Win32 choice as the event wiring in
        /// InitializePowerStateChangeEventHandler.
        /// </summary>
        private bool GetPowerAdapterConnectionStatus()
        {
            var isConnected = false;
            if (App.Current.Universal)
            {
                _logger.Info("Power status From UWP App");
                isConnected = GetPowerStatusUsingUWP_API();
            }
            else
            {
                _logger.Info("Power status From Classic App");
                isConnected = GetPowerStatusUsingWin32API();
            }

            return isConnected;
        }

        private bool GetPowerStatusUsingUWP_API()
        {
            // Only an Adequate supply counts as connected; Inadequate and NotPresent count as
            // disconnected.
            return PowerSupplyStatus.Adequate == PowerManager.PowerSupplyStatus;
        }

        private bool GetPowerStatusUsingWin32API()
        {
            // Only an Online power line counts as connected; Offline and Unknown count as
            // disconnected.
            return System.Windows.Forms.PowerLineStatus.Online == System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus;
        }

        /// <summary>
        /// Pushes the new adapter state to the items. During download or install it asks the
        /// service to cancel when a selected update needs the adapter and the adapter is gone, then
        /// rebuilds the sections once an update list exists.
        /// </summary>
        private void PowerManager_PowerSupplyStatusChanged(object sender, object e)
        {
            UpdateComponentViewModel.IsPowerAdapterConnected = IsSystemPowerAdapterConnected;

            if (AvailableUpdates != null)
            {
                if (State.Equals("Maintenance_Update_Downloading") || State.Equals("Maintenance_Update_Installing"))
                {
                    if (AvailableUpdates.Count(update => update.RequiresPowerAdapter && update.IsSelected) > 0 && !IsSystemPowerAdapterConnected)
                    {
                        new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                            (T) => { T.CancelCurrentOperation(); }
                        );
                    }
                }
            }

            if (AvailableUpdates != null)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        /// <summary>
        /// Pushes the new BitLocker state to the items. During download or install it asks the
        /// service to cancel when any loaded update affects BitLocker, selected or not, while an
        /// operation is in progress or BitLocker is enabled, then rebuilds the sections.
        /// </summary>
        private void OnBitLockerStatusChanged()
        {
            var isOperationInProgress = IsBitLockerOperationInProgress;
            UpdateComponentViewModel.IsBitLockerOperationInProgress = isOperationInProgress;

            var isEnabled = IsBitLockerEnabled;
            UpdateComponentViewModel.IsBitLockerEnabled = isEnabled;

            if (AvailableUpdates != null)
            {
                if (State.Equals("Maintenance_Update_Downloading") || State.Equals("Maintenance_Update_Installing"))
                {
                    if (AvailableUpdates.Count(update => update.AffectsBitLocker) > 0 && (isOperationInProgress || isEnabled))
                    {
                        new InstanceHandler(App.ApplicationInfo).ExecuteClient(
                            (T) => { T.CancelCurrentOperation(); }
                        );
                    }
                }
            }

            if (AvailableUpdates != null)
            {
                RefreshUpdateItems(_dockIsChecked);
            }
        }

        public ICommand LaunchBitLockerSettingsCommand
        {
            get
            {
                if (_launchBitLockerSettingsCmd == null)
                    _launchBitLockerSettingsCmd = new DelegateCommand(DoLaunchBitLockerSettings);

                return _launchBitLockerSettingsCmd;
            }
        }

        private void DoLaunchBitLockerSettings()
        {
            try
            {
                // control.exe with /name and the canonical name opens the BitLocker Drive
                // Encryption page of Control Panel.
                Process.Start("control.exe", "/name Microsoft.BitLockerDriveEncryption");
            }
            catch (Exception ex)
            {
                // The file name and arguments are added to the exception data so the log shows
                // what was launched.
                ex.Data.Add("FileName", "control.exe");
                ex.Data.Add("Args", "/name Microsoft.BitLockerDriveEncryption");
                _logger.Error("Exception Occurred.", ex);
            }
        }

        #endregion

        /// <summary>
        /// Manual restart from the result screen; disabled after a failed attempt through
        /// CanSystemRestart.
        /// </summary>
        public ICommand SystemRestartCommand
        {
            get
            {
                if (_restartCmd == null)
                    _restartCmd = new DelegateCommand(DoSystemRestart, CanSystemRestart);

                return _restartCmd;
            }
        }

        private bool CanSystemRestart()
        {
            return !_systemRestartFailed;
        }

        /// <summary>
        /// A filter change re-runs the check only on the three check-result screens, and never
        /// while a restart is required or a result screen is protected by the suppress flag.
        /// </summary>
        private void MainViewModel_OnDownloadFilterChanged(object sender, EventArgs e)
        {
            _logger.Debug("MainViewModel_OnDownloadFilterChanged");

            if (_isRestartRequired || _supressEventHandlerStateChanges)
            {
                return;
            }

            if (State == "Maintenance_Check_AvailableUpdates" ||
                State == "Maintenance_Check_NoAvailableUpdates" ||
                State == "Maintenance_Check_AllUpdatesHidden")
            {
                CheckForUpdatesStart();
            }
        }

        /// <summary>
        /// Applies the filter settings to _serviceUpdate in turn: errors-only mode keeps inventory
        /// components, then urgency, update type and device category must match the selected
        /// values. Selecting "other" update types admits both Other and Unknown. With the
        /// other-category setting on, any category not explicitly switched off passes, including
        /// codes outside the six listed; with it off, only the six switched-on codes pass. On an
        /// exception the list is returned as it stood at the last assignment.
        /// </summary>
        public List<ComponentInfo> GetFilteredComponents()
        {
            var filteredComponents = new List<ComponentInfo>();
            try
            {
                List<ComponentInfo> components = _serviceUpdate;

                var recommendedLevelSelected = new List<string>();
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Critical.ToString());
                }
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Optional.ToString());
                }
                if ((bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected)
                {
                    recommendedLevelSelected.Add(ComponentUrgencyType.Recommended.ToString());
                }

                var updateTypeSelected = new List<string>();
                if ((bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Application.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsBiosSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Bios.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsDriverSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Driver.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Firmware.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Other.ToString());
                    updateTypeSelected.Add(ComponentUpdateType.Unknown.ToString());
                }
                if ((bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected)
                {
                    updateTypeSelected.Add(ComponentUpdateType.Utility.ToString());
                }

                var deviceSelected = new List<string>();
                var deviceNotSelected = new List<string>();
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected)
                {
                    deviceNotSelected.Add("AU");
                }
                else
                {
                    deviceSelected.Add("AU");
                }
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected)
                {
                    deviceNotSelected.Add("CS");
                }
                else
                {
                    deviceSelected.Add("CS");
                }
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected)
                {
                    deviceNotSelected.Add("IN");
                }
                else
                {
                    deviceSelected.Add("IN");
                }
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected)
                {
                    deviceNotSelected.Add("NI");
                }
                else
                {
                    deviceSelected.Add("NI");
                }
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected)
                {
                    deviceNotSelected.Add("ST");
                }
                else
                {
                    deviceSelected.Add("ST");
                }
                if (!(bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected)
                {
                    deviceNotSelected.Add("VI");
                }
                else
                {
                    deviceSelected.Add("VI");
                }

                if (components != null)
                {
                    filteredComponents = components;
                    if (string.Compare(Settings.UpdateFilter.FilterApplicableMode.ToString(), FilterApplicableModes.ErrorsOnly.ToString()) == 0)
                    {
                        filteredComponents = filteredComponents.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                    }

                    filteredComponents = filteredComponents.AsParallel()
                        .Where(c => recommendedLevelSelected.Contains(c.Urgency.ToString(), StringComparer.OrdinalIgnoreCase))
                        .ToList();

                    filteredComponents = filteredComponents.AsParallel()
                        .Where(c => updateTypeSelected.Contains(c.UpdateType.ToString(), StringComparer.OrdinalIgnoreCase))
                        .ToList();

                    if ((bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected)
                    {
                        filteredComponents = filteredComponents.AsParallel()
                            .Where(c => !deviceNotSelected.Contains(c.SoftwareComponent.Category.Value.ToString()))
                            .ToList();
                    }
                    else
                    {
                        filteredComponents = filteredComponents.AsParallel()
                            .Where(c => deviceSelected.Contains(c.SoftwareComponent.Category.Value.ToString()))
                            .ToList();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex);
            }

            return filteredComponents;
        }

        /// <summary>
        /// The base class supplies no filter expression and returns null.
        /// </summary>
        public virtual Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            return null;
        }
    }
}
