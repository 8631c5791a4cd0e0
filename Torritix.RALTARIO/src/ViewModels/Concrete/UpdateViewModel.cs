/*
 * Drives three long-running maintenance operations for the UI through a service client: finding
 * applicable updates, downloading and installing the updates the user selected, and advanced
 * driver restore. The Post overrides hand each operation to the thread pool. Each operation makes
 * a cancellation token source and a SynchronousProgress whose handler turns the service's stage
 * reports into progress, activity and visual-state properties. The client is reached through
 * InstanceHandler.ExecuteClientTask, and the outcome becomes success and failure counts, reboot
 * flags and a finish status. UpdatesFromService is stored by the update check and searched by the
 * install step, so an install relies on an earlier check having filled it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.DataModel;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update;
using Torritix.Obviria.UpdateClient;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.Logger;
using Torritix.GUI.Core.Constants;
using ActivityState = Torritix.GUI.Core.Constants.ActivityState;
using FinishStatus = Torritix.GUI.Core.Constants.FinishStatus;
using Torritix.App.Core.UpdateFilters;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Configuration;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    /// <summary>
    /// Update View Model
    /// </summary>
    public sealed class UpdateViewModel : UpdateViewModelBase
    {

        #region Protected Post Methods

        /// <summary>
        /// This method is called when DoAdvancedDriverRestore is called
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostDoAdvancedDriverRestore()
        {
            // Task.Factory.StartNew with an async lambda yields a Task<Task>. Awaiting it
            // completes once the lambda hands back its inner task, so this method can return while
            // AdvanceDriverRestore is still running. That method reports its own end through
            // RestoreFinished.
            await Task.Factory.StartNew(async () =>
            {
                await AdvanceDriverRestore();
            });
        }

        /// <summary>
        /// This method will be called when PreRestoreCheckICUpdate
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostRestoreCheckICUpdate()
        {
            // RestoreScanSystem is queued by a second StartNew nested in the first. The outer
            // await ends once the lambda returns its inner task, not necessarily when the scan
            // finishes.
            await Task.Factory.StartNew(async () =>
            {
                await Task.Factory.StartNew(RestoreScanSystem);
            });
        }

        /// <summary>
        /// This method is called when DoRestorePostScan is called.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostRestoreScanSystem()
        {
            // The lambda here is synchronous, so the await lasts until RestorePostScan(true)
            // returns on the pool thread.
            await Task.Factory.StartNew(() =>
            {
                RestorePostScan(true);
             });               
        }

        /// <summary>
        /// This method is called when DoActionFailures called
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostActionFailures()
        {
            // Ends the restore flow with a Failed status. The caller's thread is released at the
            // await while RestoreFinished runs on a pool thread.
            await Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.Failed);
            });
        }

        /// <summary>
        /// This method is called when DoRetryRestoreDownload called
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostDoRetryRestoreDownload()
        {
            // Starts the driver cab download again by passing true to RestoreDownloadDriverCab. As
            // with the other synchronous lambdas here, the await covers the whole call.
            await Task.Factory.StartNew(() =>
            {
                RestoreDownloadDriverCab(true);
            });
        }

        /// <summary>
        /// When Os is not found for Restore
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostOsNotFound()
        {
            // Closes the restore flow with FinishStatus.OsNotFound instead of Failed, so the
            // finish handler receives a status distinct from a general failure.
            await Task.Factory.StartNew(() =>
            {
                RestoreFinished(FinishStatus.OsNotFound);
            });
        }

        /// <summary>
        /// This method is called when DoGetApplicableUpdatesInBackground Called
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostCheckForUpdatesStart()
        {
            // Starts the applicable-updates check. The awaited outer task completes as soon as
            // GetApplicableUpdates reaches its first pending await, and the check reports its own
            // end through CheckForUpdatesFinish or the cancel callback.
            await Task.Factory.StartNew(async () =>
            {
                await GetApplicableUpdates();
            });
        }

        /// <summary>
        /// This method is called when DoMainDetermineUpdates_Complete called
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostMainDetermineUpdates_Complete()
        {
            // Reports the check as Completed from a pool thread once the determine step has
            // finished.
            await Task.Factory.StartNew(() =>
            {
                CheckForUpdatesFinish(FinishStatus.Completed);
            });

        }

        /// <summary>
        /// This method will be called when DoDownloadAndInstall gets called in background.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        protected override async void PostDoDownloadAndInstall()
        {
            // Starts the download-and-install run. As with the other async lambdas, this await
            // does not wait for ApplyApplicableUpdates to finish; that method reports through
            // InstallUpdatesFinished or the cancel callback.
            await Task.Factory.StartNew(async () =>
            {
                await ApplyApplicableUpdates();
            });
        }


        #endregion

        #region Publice Override methods

        /// <summary>
        /// Overriding Get Filter Criteria
        /// </summary>
        /// <returns></returns>
        public override Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria()
        {
            // The expression returned here is what GetApplicableUpdates passes to
            // GetApplicableUpdatesDataAsync, so it is the filter sent to the service with every
            // new check.
            return UpdateFilters.GetFilterExpression();
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Asks the service for applicable updates, or joins a check already running, and publishes
        /// the result to the view. Progress reports arrive through the handler below. The returned
        /// data is mapped into ComponentInfo items and handed to DetermineUpdates_Complete. A
        /// cancellation ends in CancelMaintenanceOperation_Callback, and any other failure goes
        /// through OnDeterminingUpdateFailed, which picks NetBlockingIssue or Failed.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "None")]
        private async Task GetApplicableUpdates()
        {
            // The progress handler and the catch blocks both capture this flag. It records that a
            // cancel was confirmed, so a null result after cancelling is not reported as a service
            // failure.
            bool cancelOperationCompleted = false;
            _isDetermineUpdateCompleted = false;

            // Create a cancellation token source
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                //Create Progress handler to monitor operation progress
                SynchronousProgress<OperationProgress> progress = new SynchronousProgress<OperationProgress>();

                try
                {

                    //Register for the ProgressChanged event
                    progress.ProgressChanged += (sender, status) =>
                    {
                        // Ordinary stage reports update the UI only while no cancel has been
                        // requested and nothing has faulted. Cancel and fault reports fall through
                        // to the else-if chain below.
                        if (!status.IsCancellationRequested && !status.IsFaulted)
                        {
                            switch (status.Stage)
                            {
                                // Initializing and the live-update stage both show an
                                // indeterminate bar with the same activity and visual state. They
                                // differ only in the resource string shown.
                                case ProgressStage.Initializing:
                                    ProgressText =  ((string) App.Current.FindResource("localInitializing"));
                                    ProgressIsIndeterminate = true;
                                    Activity = ActivityState.RunningCommand;
                                    State = "Maintenance_Check_InvColUpdate";
                                    break;

								case ProgressStage.ExecutingLiveUpdateStage:
                                    ProgressText = ((string)App.Current.FindResource("localLiveUpdate"));
                                    ProgressIsIndeterminate = true;
                                    Activity = ActivityState.RunningCommand;
                                    State = "Maintenance_Check_InvColUpdate";
                                    break;

                                case ProgressStage.Scanning:
                                    ProgressIsIndeterminate = true;
                                    ProgressMinimum = 0;
                                    ProgressMaximum = 100;

                                    // ProgressIsIndeterminate was just set true, so this test
                                    // reduces to StageCompletion being above zero. For example,
                                    // StageCompletion 0.4 makes the bar determinate with value 40
                                    // on the 0 to 100 scale, while 0 keeps it indeterminate at 0.
                                    if (ProgressIsIndeterminate && status.StageCompletion > 0)
                                    {
                                        ProgressIsIndeterminate = false;
                                    }

                                    ProgressValue = status.StageCompletion * 100.0;
                                    ProgressText =((string)App.Current.FindResource("localScanningSystem"));
                                    Activity = ActivityState.ScanningSystem;
                                    State = "Maintenance_Check_Scanning";
                                    break;

                                // Determining leaves ProgressValue and the range from the scanning
                                // stage untouched. Only the bar's mode, the text and the two
                                // states change.
                                case ProgressStage.Determining:
                                    Activity = ActivityState.DeterminingUpdates;
                                    State = "Maintenance_Check_DeterminingUpdates";
                                    ProgressIsIndeterminate = true;
                                    ProgressText = ((string)App.Current.FindResource("localDetermineUpdates"));
                                    break;

                                default:
                                    break;
                            }
                        }
                        // Handle cancellation status if IsCancellationRequested but not IsCanceled.
                        else if (status.IsCancellationRequested && !status.IsCanceled)
                        {
                            // Reached when a cancel was requested but the service has not yet
                            // confirmed it. DoCancelMaintenanceOperation starts the cancel here,
                            // and the local flag waits for the IsCanceled report.
                            DoCancelMaintenanceOperation();
                        }
                        else if (status.IsCanceled)
                        {
                            // The service confirmed the cancel. The flag keeps the null-result
                            // check after the await from reporting an error.
                            cancelOperationCompleted = true;
                            CancelMaintenanceOperation_Callback();
                        }
                        else if (status.IsFaulted)
                        {
                            // Reached only for a fault with no cancel requested and none
                            // confirmed, because the earlier branches take those cases. Setting
                            // Activity to Idle also makes the result check after the await skip
                            // publishing updates.
                            Activity = ActivityState.Idle;
                            AvailableUpdates = new List<UpdateComponentViewModel>();
                            //Handle failed status
                            CheckForUpdatesFinish(FinishStatus.Failed);
                        }

                    };

                    // Assigned inside the client delegate. If it stays null, the check after the
                    // await treats that as a failure unless a cancel was confirmed.
                    ApplicableUpdatesData applicableUpdates = null;
                    // ExecuteClientTask supplies the client as T. The delegate blocks on .Result,
                    // so failures inside the service call surface wrapped in an
                    // AggregateException, which the catch below handles.
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask((T) =>
                    {
                        // When a check is already running, this run reattaches to it with
                        // CancellationToken.None instead of starting a second one, so tokenSource
                        // has no effect on the monitored operation. Only the new-check path passes
                        // tokenSource.Token and the filter.
                        if (_isGetApplicableUpdatesOperationInProgress)
                        {
                            //Do not start new get applicable updates operation but monitor existing progress
                            applicableUpdates = T.MonitorCurrentOperationProgressAsync<ApplicableUpdatesData>(progress, CancellationToken.None).Result;
                        }
                        else
                        {
                            // Call and wait for applicable updates
                            applicableUpdates = T.GetApplicableUpdatesDataAsync(tokenSource.Token, progress,GetFilterCriteria()).Result;
                        }
                    }).ConfigureAwait(false);

                    // Results are published only if no fault handler has set Activity to Idle and
                    // the service returned data.
                    if (!Activity.Equals(ActivityState.Idle) && applicableUpdates != null)
                    {
                        // This list is kept for the install step: GetSelectedUpdates looks up each
                        // selected view item in it by identifier to build the install request.
                        UpdatesFromService = applicableUpdates.PdkUpdates;
                        // Inform the view that determining the updates is complete
                        DetermineUpdates_Complete(MapComponentInfoList(UpdatesFromService));
                        // Add refresh call to Inventory
                        App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                    }
                    else if (!cancelOperationCompleted)
                    {
                        // Informs user that an error occurred getting updates
                        OnDeterminingUpdateFailed(new Exception("Applicable Updates Data is returning null from service"));
                    }

                }
                catch (UpdateOperationCancellationException ex)
                {
                    // A cancellation thrown directly ends the same way as a confirmed cancel. In
                    // order, the cancel operation runs, the in-progress cancel flag is cleared,
                    // and the callback moves the view on.
                    _logger.Error( ("Operation Cancelled"), ex);
                    //Operation was cancelled
                    cancelOperationCompleted = true;
                    DoCancelMaintenanceOperation();
                   _cancelInProgress = false;
                    CancelMaintenanceOperation_Callback();
                }
                catch (AggregateException aggregatedException)
                {
                    //Handle operation cancelled exception
                    if (aggregatedException.InnerException is UpdateOperationCancellationException)
                    {
                        // Blocking on .Result wraps service exceptions, so a cancellation can also
                        // arrive as an AggregateException. Only InnerException, the first inner
                        // exception, is examined.
                        _logger.Error(("Operation Cancelled"), aggregatedException);
                        //Operation was cancelled
                        cancelOperationCompleted = true;
                        DoCancelMaintenanceOperation();
                        _cancelInProgress = false;
                        CancelMaintenanceOperation_Callback();
                    }
                    else
                    {
                        // Any other aggregate goes to the shared failure path, where its inner
                        // exception decides whether it counts as a network problem.
                        OnDeterminingUpdateFailed(aggregatedException);
                    }

                }
                catch (Exception ex)
                {
                    //There was an error performing the operation
                    OnDeterminingUpdateFailed(ex);
                }
            }
        }

        /// <summary>
        /// Update Failed flow to be dealt
        /// </summary>
        /// <param name="exception"></param>
        private void OnDeterminingUpdateFailed(Exception exception)
        {
            // Clears the in-progress flag and the update list, then sorts the failure into a
            // network problem or a general error. Only a general error raises ApplicationError on
            // the main view model; both cases end the check through CheckForUpdatesFinish.
            _logger.Error("Error Occurred.", exception);

            //Network failure is handled separately for DetermineUpdates
            _isUpdateOperationInProgress = false;
            AvailableUpdates = new List<UpdateComponentViewModel>();

            string remoteDownloadExceptionMessage = null;
            // The InnerException test short-circuits first, so an exception without an inner one
            // never reaches IsRemoteDownloadException and always counts as a general failure. For
            // example, the plain Exception created for a null service result lands in the else
            // branch.
            if ((exception.InnerException != null) && RemoteDownloadException.IsRemoteDownloadException(exception, out remoteDownloadExceptionMessage))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");
                CheckForUpdatesFinish(FinishStatus.NetBlockingIssue);
            }
            else
            {
                App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.ErrorGettingUpdates);

                CheckForUpdatesFinish(FinishStatus.Failed);
            }
        }

        /// <summary>
        /// Apply Applicable update list to be installed on to the system.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "None")]
        private async Task ApplyApplicableUpdates()
        {
            // Installs what the user selected. It builds the request from the view selection,
            // follows the service's progress through the download, restore point and install
            // stages, then counts successes and failures and sets reboot flags. A confirmed cancel
            // ends in CancelMaintenanceOperation_Callback. Any other exception, including the one
            // thrown for a null result, ends in OnApplyUpdatesFailed.
            bool cancelOperationCompleted = false;

            // GetSelectedUpdates fills this with the summed size of the selected packages. The
            // download handler scales it by the stage fraction to report bytes downloaded.
            long totalFileSize = 0;
            // Cleared before each run, so only a result from this run that needs a reboot to
            // continue can set it again.
            DCUCfg.ChainedUpdateAndRebootRequired = false;
            // GetSelectedUpdates runs inside this try, so a failure while building the request is
            // also reported through OnApplyUpdatesFailed.
            try
            {
                // Gets a list of updates selected by the user on the GUI. 
                List<TorritixUpdatePackageInfo> updatesToInstall = GetSelectedUpdates(out totalFileSize);

                // Create a cancellation token source
                using (CancellationTokenSource tokenSource = new CancellationTokenSource())
                {
                    //Create Progress handler to monitor operation progress
                    SynchronousProgress<OperationProgress> progress = new SynchronousProgress<OperationProgress>();

                    //Initialize variables
                    ProgressMinimum = 0;
                    ProgressMaximum = 100;
                    ProgressTextSpinnerIsVisible = false;
                    // The counters are reset here and incremented while the result list is walked
                    // below, so the finish step reports only this run's numbers.
                    _numberOfInstallSuccessful = 0;
                    _numberOfInstallFailed = 0;

                    // Local   Variable for the number of Updates to Be Installed
                    _numberOfInstallUpdates = updatesToInstall.Count;

                    //Register for the ProgressChanged event
                    progress.ProgressChanged += (sender, status) =>
                    {
                        // The code treats StageCompletion as a fraction, multiplying it by 100 for
                        // the bar. It is read once and reused throughout the download branch.
                        float completion = status.StageCompletion;

                        //Handle progress status
                        if (!status.IsCancellationRequested && !status.IsFaulted)
                        {
                            switch (status.Stage)
                            {
                                //Change state
                                case ProgressStage.Initializing:
                                    Activity = ActivityState.PreparingInstall;
                                    ProgressIsIndeterminate = true;
                                    ProgressMinimum = 0;
                                    ProgressMaximum = 100;
                                    // Convert.ToString on a string returns it unchanged. The
                                    // null-coalescing fallback turns a missing resource into an
                                    // empty string rather than null.
                                    ProgressText = Convert.ToString((string)App.Current.FindResource("localPreparingForInstall")) ?? String.Empty;
                                    InstallingStatus = Convert.ToString((string)App.Current.FindResource("localPreparingForInstall")) ?? String.Empty;
                                    State = "Maintenance_Update_Installing";
                                    break;

                                case ProgressStage.Scanning:
                                    Activity = ActivityState.Scanning;
                                    ProgressIsIndeterminate = true;
                                    ProgressMinimum = 0;
                                    ProgressMaximum = 100;
                                    // Because of the null-conditional on App.Current, a missing
                                    // application object gives empty progress text instead of an
                                    // exception at this step.
                                    ProgressText = ((string)App.Current?.FindResource("localScanningSystem")) ?? String.Empty;
                                    InstallingStatus = ((string)App.Current.FindResource("localPreparingForInstall"));
                                    State = "Maintenance_Update_Installing";
                                    break;

                                case ProgressStage.Downloading:
                                    // The whole-run download fraction drives both the bar and the
                                    // byte estimate. For example, 0.35 of a 200,000,000-byte
                                    // selection is reported as 70,000,000 bytes downloaded; the
                                    // cast to long drops any fraction of a byte.
                                    ProgressValue = (completion * 100);
                                    State = "Maintenance_Update_Downloading";
                                    Activity = ActivityState.DownLoadingUpdates;
                                    //Invoke the MainDownloadUpdates_Progress method
                                    MainDownloadUpdates_Progress(new DownloadProgress(status.CurrentItem,
                                                                                      status.TotalItem,
                                                                                      (long) (totalFileSize*completion),
                                                                                      totalFileSize));
                                    // At zero the bar waits in indeterminate mode with a
                                    // starting-download text. Between zero and one it turns
                                    // determinate with the spinner shown. At exactly 1 neither
                                    // branch runs, so the bar keeps whatever mode it had.
                                    if (completion == 0)
                                    {
                                        ProgressIsIndeterminate = true;
                                        ProgressText = ((string)App.Current.FindResource("localStartingDownload"));
                                    }
                                    else
                                    {
                                        //One or more updates are being downloaded
                                        if (completion < 1)
                                        {
                                            ProgressIsIndeterminate = false;
                                            ProgressTextSpinnerIsVisible = true;
                                        }
                                    }
                                    break;

                                case ProgressStage.CreatingRestorePoint:
                                    State = "Maintenance_Update_Installing";
                                    // The installing status drops trailing dots from the resource
                                    // text, while ProgressText keeps the text as written. Activity
                                    // is not touched, so it still shows the previous stage's
                                    // activity.
                                    InstallingStatus = ((string)App.Current.FindResource("localCreatingRestorePoint")).TrimEnd('.');
                                    ProgressText = ((string)App.Current.FindResource("localCreatingRestorePoint"));
                                    ProgressIsIndeterminate = true;
                                    ProgressTextSpinnerIsVisible = false;
                                    break;

                                case ProgressStage.Installing:
                                    Activity = ActivityState.InstallingUpdates;
                                    ProgressIsIndeterminate = false;
                                    // The resource string is used as a format with the current
                                    // item and the total, so item 2 of 5 fills its first two
                                    // placeholders with 2 and 5.
                                    InstallingStatus =
                                        String.Format((string) App.Current.FindResource("localInstallingUpdates"),
                                            status.CurrentItem, status.TotalItem);
                                    ProgressText = status.ItemName;
                                    ProgressValue = (status.StageCompletion*100);
                                    ProgressTextSpinnerIsVisible = true;
                                    State = "Maintenance_Update_Installing";
                                    break;

                                default:
                                    // Stages other than these five are logged and leave the
                                    // display unchanged.
                                    _logger.Info(
                                        $"This visual state: {status.Stage} returning from service is invalid for download and install updates");
                                    break;
                            }
                        }
                        //Handle cancellation status if IsCancellationRequested but not IsCanceled.
                        else if (status.IsCancellationRequested && !status.IsCanceled)
                        {
                            // Unlike the update check, a requested cancel already sets the flag
                            // here. A later non-null result is then finished through the cancel
                            // callback rather than as Completed.
                            DoCancelMaintenanceOperation();
                            cancelOperationCompleted = true;
                        }
                        else if (status.IsCanceled)
                        {
                            // Handle cancelled status
                            cancelOperationCompleted = true;
                            // After a confirmed cancel, the callback runs here. When the flag is
                            // set, the result step below also routes to the callback.
                            CancelMaintenanceOperation_Callback();
                        }
                        else if (status.IsFaulted)
                        {
                            //Handle failed status
                            InstallUpdatesFinished(FinishStatus.Failed);
                        }
                    };





                    // Call and wait for apply updates
                    UpdatesApplyResult applyUpdates = null;
                    // As in the update check, the client delegate blocks on .Result, so service
                    // exceptions reach the catch blocks wrapped in an AggregateException.
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask((T) =>
                    {
                        // An apply already in progress is monitored with CancellationToken.None
                        // rather than started again. updatesToInstall and AutoRestart are passed
                        // only when a new apply is started.
                        if (_isApplyUpdatesOperationInProgress)
                        {
                            //Do not start new Apply Update operation but monitor existing progress
                            applyUpdates = T.MonitorCurrentOperationProgressAsync<UpdatesApplyResult>(progress, CancellationToken.None).Result;
                        }
                        else
                        {
                            // Call and wait for apply updates
                            applyUpdates =
                                T.ApplyUpdatesAsync(updatesToInstall, tokenSource.Token, AutoRestart, progress).Result;
                        }
                        
                    }).ConfigureAwait(false);


                    // A null result after a requested or confirmed cancel produces no further
                    // action here, because the handler's cancel branches have already acted.
                    if (applyUpdates != null)
                    {
                        var successfulUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        var failedUpdateComponent = new List<TorritixUpdatePackageInfo>();
                        var faildDict = new Dictionary<ComponentInfo, DownloadStatus>();

                        // Each result falls into one of three cases: Successful, SuccessfulReboot,
                        // or a code that ApplyResultCodeUnit marks as failed. A code that is none
                        // of these is not counted, so successes plus failures can be less than
                        // _numberOfInstallUpdates.
                        applyUpdates.UpdateComponentApplyResultList.ForEach(updateResult =>
                        {
                            if (updateResult.Code == ApplyResultCode.Successful)
                            {
                                _numberOfInstallSuccessful++;
                                successfulUpdateComponent.Add(updateResult.UpdateComponent);
                            }
                            else if (updateResult.Code == ApplyResultCode.SuccessfulReboot) //If Restart is required
                            {
                                _isRestartRequired = true;
                                // The pending reboot is recorded as the last reboot time in string
                                // form. A chained update that must reboot before continuing also
                                // raises ChainedUpdateAndRebootRequired.
                                DCUCfg.RequiredRebootPending = WindowsManagement.LastRebootTime().ToString();
                                _numberOfInstallSuccessful++;
                                successfulUpdateComponent.Add(updateResult.UpdateComponent);
                                if (updateResult.UpdateComponent.IsRebootRequiredToContinue)
                                {
                                    DCUCfg.ChainedUpdateAndRebootRequired = true;
                                }
                            }
                            else
                            {
                                if (new ApplyResultCodeUnit(updateResult.Code).IsFailed)
                                {
                                    _numberOfInstallFailed++;
                                    failedUpdateComponent.Add(updateResult.UpdateComponent);
                                    faildDict.Add(MapComponentInfo(updateResult.UpdateComponent),
                                        new DownloadStatus(DownloadStatusValue.Failed, "", 0));
                                    // A failed BIOS update can still leave a reboot pending when
                                    // BitLocker was suspended for it; the test is in
                                    // DoesFailedBiosUpdateRequireAReboot.
                                    if (DoesFailedBiosUpdateRequireAReboot(updateResult))
                                    {
                                        _isRestartRequired = true;
                                        DCUCfg.RequiredRebootPending = WindowsManagement.LastRebootTime().ToString();
                                    }
                                }
                            }
                        });

                        //If _numberOfInstallSuccessful less than 1 it means no install happened!
                        if (_numberOfInstallSuccessful >= 1)
                        {                            
                            App.Current.ViewModelLocator.SideBarViewModel.Refresh();
                        }

                        // A cancel noted by the progress handler takes precedence over Completed
                        // even when the service returned results. The counts from those results
                        // have already been taken.
                        if (cancelOperationCompleted)
                        {
                            CancelMaintenanceOperation_Callback();
                        }
                        else
                        {
                            InstallUpdatesFinished(FinishStatus.Completed);
                        }
                    }
                    else if (!cancelOperationCompleted)
                    {
                        // The general catch at the end of this method catches this throw. Because
                        // it carries no inner exception for the network test, it becomes
                        // FinishStatus.Failed.
                        throw new Exception("Updates Apply result is returning null from service");
                    }
                }
            }
            catch (UpdateOperationCancellationException ex)
            {
                // A direct cancellation exception runs the cancel operation, clears the
                // in-progress cancel flag and then calls the callback, in the same order as the
                // update check.
                _logger.Error(("Operation Cancelled"), ex);
                //Operation was cancelled
                cancelOperationCompleted = true;
                DoCancelMaintenanceOperation();
                _cancelInProgress = false;
                CancelMaintenanceOperation_Callback();
            }
            catch (AggregateException aggregatedException)
            {
                //Handle operation cancelled exception
                if (aggregatedException.InnerException is UpdateOperationCancellationException)
                {
                    // Only the first inner exception is checked for a cancellation. Other
                    // aggregates are treated as install failures.
                    _logger.Error(("Operation Cancelled"), aggregatedException);
                    //Operation was cancelled
                    cancelOperationCompleted = true;
                    DoCancelMaintenanceOperation();
                    _cancelInProgress = false;
                    CancelMaintenanceOperation_Callback();
                }
                else
                {
                    OnApplyUpdatesFailed(aggregatedException);
                }

            }
            catch (Exception ex)
            {
                //There was an error performing the operation
                OnApplyUpdatesFailed(ex);
            }

        }

        /// <summary>
        /// Update Failed flow to be dealt
        /// </summary>
        /// <param name="exception"></param>
        private void OnApplyUpdatesFailed(Exception exception)
        {
            // Chooses between NetBlockingIssue and Failed for the install flow. Unlike the check's
            // failure path, it neither clears AvailableUpdates nor raises an application error.
            // The InnerException guard sends any exception without an inner one straight to
            // Failed.
            _logger.Error("Error Occurred.", exception);

            //Network failure is handled separately
            string remoteDownloadExceptionMessage;
            if ((exception.InnerException != null) && RemoteDownloadException.IsRemoteDownloadException(exception, out remoteDownloadExceptionMessage))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");

                InstallUpdatesFinished(FinishStatus.NetBlockingIssue);
            }
            else 
                InstallUpdatesFinished(FinishStatus.Failed);
        }

        /// <summary>
        /// This method checks if the Bios update failed, but the Update can still request a reboot
        /// due to the scenario where the Bios install succeeded. However, Bitlocker was suspended because
        /// the Bios install started, and that caused it to fail.
        /// </summary>
        /// <param name="updateResult"></param>
        /// <returns></returns>
        private bool DoesFailedBiosUpdateRequireAReboot(UpdateComponentApplyResult updateResult)
        {
            // All three conditions must hold: a BIOS component, BitLocker enabled, and automatic
            // BitLocker suspension enabled. Any other failed component, or a BIOS failure without
            // both BitLocker settings, returns false.
            if (updateResult.UpdateComponent.ComponentType == ComponentType.Bios
                && IsBitLockerEnabled
                && IsAutomaticallySuspendBitLockerEnabled)
            {
                _logger.Info($"Failed BIOS update '{updateResult.UpdateComponent.Name}' requires a reboot " +
                    $"because BitLocker was automatically suspended prior to attempt to execute the BIOS update.");

                return true;
            }

            return false;

        }

        /// <summary>
        /// Gets the updates the user has selected in DETECTED UPDATES
        /// </summary>
        /// <returns></returns>
        private List<TorritixUpdatePackageInfo> GetSelectedUpdates(out long totalFileSize)
        {
            // Builds the install request and its total size from the view's selection. Each
            // ComponentInfo from ToComponentInfo(true) is matched to the service package whose
            // Identifier, converted to a string, equals the view item's identifier. List.Find
            // supplies the first such package.
            List<TorritixUpdatePackageInfo> selectedUpdates = new List<TorritixUpdatePackageInfo>();
            long selectedFileSize = 0;

            AvailableUpdates.ToComponentInfo(true).ForEach(update =>
            {
                // List.Find returns null when no package matches. Each selected view item is
                // therefore expected to come from the UpdatesFromService list stored by the last
                // check.
                selectedUpdates.Add(UpdatesFromService.Find(serviceUpdate => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString()));
            });

            // Sizes are summed over the matched packages. For example, selections of 10,000,000
            // and 25,000,000 bytes give a totalFileSize of 35,000,000.
            selectedUpdates.ForEach(update => selectedFileSize += update.FileSize);

            totalFileSize = selectedFileSize;

            return selectedUpdates;
        }

        /// <summary>
        /// This method maps from a list of TorritixUpdatePackageInfo to a list of ComponentInfo
        /// </summary>
        /// <param name="listUpdateComponent"></param>
        /// <returns></returns>
        public override List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> listUpdateComponent)
        {
            // Maps each package through MapComponentInfo in order. If a mapping throws, the error
            // is logged and the items mapped so far are returned, so a failure on the third of
            // five packages yields a two-item list. A null input list yields an empty one.
            var listComponentInfo = new List<ComponentInfo>();
            try
            {

                foreach (var item in listUpdateComponent)
                {
                    var swComponent = MapComponentInfo(item);
                    listComponentInfo.Add(swComponent);

                }
                return listComponentInfo;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                return listComponentInfo;
            }
        }

        /// <summary>
        /// This method maps a TorritixUpdatePackageInfo to a ComponentInfo
        /// </summary>
        /// <param name="updateComponent"></param>
        /// <returns></returns>
        private ComponentInfo MapComponentInfo(TorritixUpdatePackageInfo updateComponent)
        {
            // Copies the package's fields into a new SoftwareComponent wrapped in a ComponentInfo.
            // Text fields are cast to CDataString for display, and typed values become
            // Display/Value pairs. Criticality shows its ToString text and stores its integer
            // value as text, so a criticality whose integer value is 2 stores Value "2".
            // ComponentType and Category take their Name and Value.
            var item = new ComponentInfo(new SoftwareComponent()
            {
                Identifier = updateComponent.Identifier.ToString(),
                ReleaseID = updateComponent.ReleaseId,
                Name =
                    new DisplayString()
                    {
                        Display = (CDataString)updateComponent.Name
                    },
                VendorVersion = updateComponent.VendorVersion,
                TorritixVersion = updateComponent.TorritixVersion,
                ReleaseDate = updateComponent.ReleaseDate,
                Criticality =
                    new ComponentValue
                    {
                        Display = (CDataString)updateComponent.Criticality.ToString(),
                        Value = ((int)updateComponent.Criticality).ToString()
                    },

                ComponentType =
                    new ComponentValue
                    {
                        Display = (CDataString)updateComponent.ComponentType.Name,
                        Value = (string)updateComponent.ComponentType.Value
                    },

                Category =
                    new ComponentValue
                    {
                        Display = (CDataString)updateComponent.Category.Name,
                        Value = (string)updateComponent.Category.Value
                    },
                FilePath = updateComponent.File,
                Size = Convert.ToInt64(updateComponent.FileSize),
                Description = new DisplayString() { Display = (CDataString) updateComponent.Description}
            });
            // These flags are set outside the constructor and carry over the dock, chained-reboot,
            // inventory and dependency markers used elsewhere.
            item.IsDockUpdate = updateComponent.IsDockUpdate;
            item.RequiresRebootToContinue = updateComponent.IsRebootRequiredToContinue;
            item.IsInventoryComponent = updateComponent.IsInventoryComponent;
            item.HasDependency = updateComponent.HasDependency;
            item.IsDependency = updateComponent.IsDependency;
            return item;
        }

        /// <summary>
        /// Advance Driver Restore
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "None")]
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "None")]
        private async Task AdvanceDriverRestore()
        {
            // Runs advanced driver restore. It reads proxy and catalog settings, starts the
            // restore on the service, follows its stages through ChangeADRVisualState and hands
            // the result to ProcessAdvanceDriverRestoreResult. Unlike the update flows, it never
            // reattaches to a running operation. A cancellation caught as an exception ends in
            // DoCancelRestoreOperation without any result being processed.
            bool cancelOperationCompleted = false;
            _isDetermineUpdateCompleted = false;
            // Create a cancellation token source
            using (CancellationTokenSource tokenSource = new CancellationTokenSource())
            {
                DriverRestoreApplyResult driverRestoreResult = null;
                //Create Progress handler to monitor operation progress
                SynchronousProgress<OperationProgress> progress = new SynchronousProgress<OperationProgress>();
                // Both stay null unless the settings supply a custom proxy or catalog, and in that
                // case the service call receives null.
                ProxyInfo proxyCredential = null;
                Uri catalogLocation = null;

                try
                {
                    // Called inside the try, but it catches and logs its own errors. A bad setting
                    // leaves any value not yet assigned as null, and the restore still starts.
                    GetProxyAndADRSettings(ref proxyCredential, ref catalogLocation);

                    //Register for the ProgressChanged event
                    progress.ProgressChanged += (sender, status) =>
                    {
                        // The flag is passed by value, so assignments inside ChangeADRVisualState
                        // do not change this local. A confirmed cancel is recorded here instead.
                        ChangeADRVisualState(status, cancelOperationCompleted);
                        // The else-if chain in ChangeADRVisualState reaches its IsCanceled branch
                        // only when a cancel was requested or a fault reported. This test matches
                        // that same case, so the flag read after the await reflects a confirmed
                        // cancel.
                        if (status.IsCanceled && (status.IsCancellationRequested || status.IsFaulted))
                        {
                            cancelOperationCompleted = true;
                        }
                    };

                    // Call and wait for apply driver restore

                    bool reboot = false;
                    // reboot is a local false, so this call never asks the service to reboot. The
                    // delegate blocks on .Result, so service exceptions arrive wrapped in an
                    // AggregateException.
                    await new InstanceHandler(App.ApplicationInfo).ExecuteClientTask((T) =>
                    {
                        driverRestoreResult = T.ApplyDriverRestoreAsync(tokenSource.Token, progress, reboot, proxyCredential, catalogLocation).Result;
                    }).ConfigureAwait(false);
                    // Runs after the service call returns. The flag set by the handler decides
                    // between a Cancelled and a Completed finish.
                    ProcessAdvanceDriverRestoreResult(driverRestoreResult, cancelOperationCompleted);
                }

                catch (UpdateOperationCancellationException ex)
                {
                    _logger.Error(("Operation Cancelled"), ex);
                    //Operation was cancelled
                    cancelOperationCompleted = true;
                    // Cancellation exceptions go to DoCancelRestoreOperation. Unlike the update
                    // flows, _cancelInProgress is not cleared here and no callback follows.
                    DoCancelRestoreOperation();
                }
                catch (AggregateException aggregatedException)
                {
                    //Handle operation cancelled exception
                    if (aggregatedException.InnerException is UpdateOperationCancellationException)
                    {
                        _logger.Error(("Operation Cancelled"), aggregatedException);
                        //Operation was cancelled
                        cancelOperationCompleted = true;
                        DoCancelRestoreOperation();
                    }
                    else
                    {
                        // Aggregates that do not wrap a cancellation take the restore failure
                        // path.
                        OnAdvanceDriverRestoreFailed(aggregatedException);
                    }

                }
                catch (Exception ex)
                {
                    //There was an error performing the operation
                    OnAdvanceDriverRestoreFailed(ex);
                }
            }
        }

        /// <summary>
        /// Failed flow for Advanced Driver Restore
        /// </summary>
        /// <param name="exception"></param>
        private void OnAdvanceDriverRestoreFailed(Exception exception)
        {
            // Restore counterpart of the update failure paths. A wrapped remote download exception
            // finishes the restore as NetBlockingIssue, and any other exception finishes it as
            // Failed.
            _logger.Error("Error Occurred.", exception);

            // Network failure is handled separately
            string remoteDownloadExceptionMessage;
            if ((exception.InnerException != null) && RemoteDownloadException.IsRemoteDownloadException(exception, out remoteDownloadExceptionMessage))
            {
                _logger.Error("A problem occurred attempting to connect to your network. Please check your network settings and try again.");

                RestoreFinished(FinishStatus.NetBlockingIssue);
            }
            else
                RestoreFinished(FinishStatus.Failed);
        }

        /// <summary>
        /// Get Proxy And ADR Settings
        /// </summary>
        /// <param name="proxyCredential"></param>
        /// <param name="catalogLocation"></param>
        private void GetProxyAndADRSettings(ref ProxyInfo proxyCredential, ref Uri catalogLocation)
        {
            try
            {
                // The custom proxy is used only when the default proxy is switched off and both a
                // server name and a port are set. Otherwise proxyCredential keeps the value passed
                // in.
                if (!Settings.General.CustomProxySettings.UseDefaultProxy)
                {
                    // when choosing false to 'Use Default Proxy', we fetch the settings from UserSettings.Configuration.
                    string proxyServerName = Settings.General.CustomProxySettings.Server;
                    int? proxyPort = Settings.General.CustomProxySettings.Port;

                    if ((string.IsNullOrEmpty(proxyServerName) == false) && (proxyPort.HasValue))
                    {
                        proxyCredential = new ProxyInfo();
                        // The address is formed as the server, a colon, the port and a trailing
                        // slash, so server proxyhost with port 8080 gives proxyhost:8080/.
                        proxyCredential.Address = new System.Uri(string.Format("{0}:{1}/", proxyServerName, proxyPort));

                        string proxyUserName = Settings.General.CustomProxySettings.ProxyAuthentication.UserName;
                        string proxyPassword = Settings.General.CustomProxySettings.ProxyAuthentication.Password;

                        // Credentials are copied only when authentication is on and both the user
                        // name and the password are non-empty. If either is blank, the proxy is
                        // used without them.
                        if ((Settings.General.CustomProxySettings.UseAuthentication) && (string.IsNullOrEmpty(proxyUserName) == false) && (string.IsNullOrEmpty(proxyPassword) == false))
                        {
                            proxyCredential.Credential.UserName = proxyUserName;
                            proxyCredential.Credential.Password = proxyPassword;
                        }
                    }
                }

                // A catalog location is set only when IsCabSourceTorritix is false and the path is
                // non-empty. The Uri constructor throws on a path it cannot parse, and the catch
                // below logs that.
                if (!Settings.AdvancedDriverRestore.IsCabSourceTorritix)
                {
                    string cabPath = Settings.AdvancedDriverRestore.CabPath;

                    if (!string.IsNullOrEmpty(cabPath))
                    {
                        catalogLocation = new Uri(cabPath);
                    }
                }
            }
            catch (Exception ex)
            {
                // Values assigned before a failure stay set. For example, a proxy built
                // successfully survives an unparsable cab path.
                _logger.Error("Error Occurred.", ex);
            }
        }


        /// <summary>
        /// Change ADR Visual State
        /// </summary>
        /// <param name="status"></param>
        /// <param name="cancelOperationCompleted"></param>
        private void ChangeADRVisualState(OperationProgress status, bool cancelOperationCompleted)
        {
            //Handle progress status
            float completion = status.StageCompletion;
            // Translates one restore progress report into progress, text, activity and visual
            // state. Stage reports are handled only while no cancel is requested and nothing has
            // faulted. Otherwise the chain below shows the cancelling text, hands a confirmed
            // cancel to DoCancelRestoreOperation, or finishes as Failed.
            if (!status.IsCancellationRequested && !status.IsFaulted)
            {
                switch (status.Stage)
                {
                    // In the restore flow, the Determining stage shows the live-update text and
                    // sets the cab-determining activity.
                    case ProgressStage.Determining:
                        ProgressText = ((string)App.Current.FindResource("localLiveUpdate"));
                        ProgressIsIndeterminate = true;
                        Activity = ActivityState.RestoreDetermineCab;
                        State = "Restore_Check_InvColUpdate";
                        break;

                    //Change state
                    case ProgressStage.Scanning:
                        // A completion of zero keeps the bar indeterminate at 0; 0.6, for example,
                        // makes it determinate at 60.
                        if (completion == 0)
                        {
                            ProgressIsIndeterminate = true;
                            ProgressValue = 0;
                        }
                        else
                        {
                            ProgressIsIndeterminate = false;
                            ProgressValue = completion * 100;
                        }
                        ProgressMinimum = 0;
                        ProgressMaximum = 100;
                        ProgressText = ((string)App.Current.FindResource("localScanningSystem"));
                        Activity = ActivityState.RestoreScanSystem;   
                        State = "Restore_Scanning";
                        break;

                    case ProgressStage.Downloading:
                        ProgressMinimum = 0;
                        ProgressMaximum = 100;
                        // A download counts as a single item to install, and the start of the
                        // stage marks item 1.
                        _numberOfInstallUpdates = 1;
                        if (completion == 0)
                        {
                            ProgressValue = 0;
                            ProgressIsIndeterminate = true;
                            _numberOfInstallProgress = 1;
                            ProgressText = ((string)App.Current.FindResource("localStartingDownload"));
                        }
                        else
                        {
                            ProgressIsIndeterminate = false;
                            ProgressValue = status.StageCompletion * 100;
                            _numberOfInstallProgress = status.CurrentItem;

                            // Byte-level progress goes to RestoreDownloadDriverCab_Progress only
                            // once completion is above zero. It uses the service's own byte counts
                            // instead of an estimate.
                            RestoreDownloadDriverCab_Progress(
                                new DownloadProgress(status.CurrentItem, status.TotalItem, status.BytesDownloaded, status.TotalBytesToDownload));
                        }
                        Activity = ActivityState.RestoreDownloadCab;
                        State = "Restore_Downloading";
                        break;

                    // Verifying and Extracting both clear the text and show an indeterminate bar;
                    // only the activity and visual state differ.
                    case ProgressStage.Verifying:
                        ProgressIsIndeterminate = true;
                        //On Completion Page , Label is not shown
                        Activity = ActivityState.Verifying;
                        ProgressText = string.Empty;
                        State = "Restore_Verify";
                        break;

                    case ProgressStage.Extracting:
                        ProgressIsIndeterminate = true;
                        ProgressText = string.Empty;
                        ProgressText = string.Empty;
                        Activity = ActivityState.Extracting;
                        State = "Restore_Extracting";
                        break;

                    case ProgressStage.Installing:
                        Activity = ActivityState.RestoreApplyDrivers;
                        ProgressMinimum = 0;
                        State = "Restore_Installing";

                        ProgressMaximum = 100;
                        // At zero, the installing status shows the preparing text. After that, the
                        // current item and total come from the report, so driver 3 of 12 fills the
                        // format with 3 and 12, and the item name becomes the progress text.
                        if (completion == 0)
                        {
                            ProgressIsIndeterminate = true;
                            InstallingStatus = ((string)App.Current.FindResource("localPreparingForInstall"));
                            ProgressValue = 0;
                        }
                        else
                        {
                            _numberOfInstallProgress = status.CurrentItem;
                            _numberOfInstallUpdates = status.TotalItem;

                            string localInstalling = ((string)App.Current.FindResource("localInstallingDrivers"));
                            InstallingStatus =
                                String.Format(localInstalling, _numberOfInstallProgress, _numberOfInstallUpdates);
                            ProgressIsIndeterminate = false;
                            ProgressValue = status.StageCompletion * 100;
                            ProgressText = status.ItemName;
                        }
                        break;

                    // Creating a restore point changes only the text and the bar mode; Activity
                    // and State keep the previous stage's values.
                    case ProgressStage.CreatingRestorePoint:
                        ProgressText = ((string)App.Current.FindResource("localCreatingRestorePoint"));
                        ProgressIsIndeterminate = true;
                        break;

                    default:
                        _logger.Info($"Un-Notified stage : {status.Stage}");
                        break;

                }
            }
            //Handle cancellation status if IsCancellationRequested but not IsCanceled.
            else if (status.IsCancellationRequested && !status.IsCanceled)
            {
                // A requested but unconfirmed cancel shows the cancelling text and sets
                // _cancelInProgress while the service has not yet confirmed.
                ProgressText = (string)App.Current.FindResource("localCancelling");
                ProgressIsIndeterminate = true;
                _cancelInProgress = true;
            }
            else if (status.IsCanceled)
            {
                cancelOperationCompleted = true;
                // While drivers are being applied, a confirmed cancel does not call
                // DoCancelRestoreOperation. The flow then ends through
                // ProcessAdvanceDriverRestoreResult, which finishes as Cancelled once the handler
                // in AdvanceDriverRestore has set its flag.
                if (Activity != ActivityState.RestoreApplyDrivers)
                {
                    //Handle cancelled status
                    DoCancelRestoreOperation();
                }
            }
            else if (status.IsFaulted)
            {
                //Handle failed status
                Activity = ActivityState.Idle;
                // A fault with no cancel requested sets Activity to Idle and finishes the restore
                // as Failed from inside the handler.
                RestoreFinished(FinishStatus.Failed);
            }
        }

        /// <summary>
        /// Process Advance Driver Restore Result
        /// </summary>
        /// <param name="driverRestoreResult"></param>
        /// <param name="isUserCancelledOperation"></param>
        private void ProcessAdvanceDriverRestoreResult(DriverRestoreApplyResult driverRestoreResult, bool isUserCancelledOperation)
        {
            // Turns the service's restore result into counts, reboot flags and a finish status.
            // The counters and the restart flag are reset first, so only drivers in this result
            // contribute.
            _numberOfInstallSuccessful = 0;
            _numberOfInstallFailed = 0;
            _isRestartRequired = false;
            bool isSuccess;
            try
            {
                // A result is used only when it and its driver list are non-null. An empty list
                // still qualifies, giving zero of each count and finishing as Completed or
                // Cancelled.
                if ((driverRestoreResult != null) && (driverRestoreResult.UpdatedDriverList != null))
                {
                    _numberOfInstallUpdates = driverRestoreResult.UpdatedDriverList.Count;

                    foreach (DriverInstallResult updateResult in driverRestoreResult.UpdatedDriverList)
                    {
                        // A driver counts as a success if it is completed or installed. For
                        // example, five drivers with three installed and two neither give 3
                        // successes and 2 failures.
                        isSuccess = updateResult.IsCompleted || updateResult.IsInstalled;
                        if (isSuccess)
                        {
                            _numberOfInstallSuccessful++;
                        }                            
                        else
                        {
                            _numberOfInstallFailed++;
                        }
                        // The reboot check is separate from success, so a failed driver that still
                        // needs a reboot also sets the restart flag.
                        if (updateResult.IsRebootRequired)
                        {
                            _isRestartRequired = true;
                            DCUCfg.RequiredRebootPending = WindowsManagement.LastRebootTime().ToString();
                        }
                    }

                    DriverLibraryCreationDate = driverRestoreResult.CreateDate;

                    // With a result present, the user's cancel still makes the finish Cancelled
                    // rather than Completed, and the counts above are kept.
                    if (isUserCancelledOperation)
                    {                        
                        _logger.Info("User cancelled the restore operation");
                        RestoreFinished(FinishStatus.Cancelled);
                    }
                    else
                    {
                        _logger.Info("Restore is successfully completed");
                        RestoreFinished(FinishStatus.Completed);
                    }
                }
                else if (isUserCancelledOperation)
                {
                    //No update to install were found or no report generated. 
                    _logger.Info("Driver restore result is null when user cancelled the restore operation");
                    RestoreFinished(FinishStatus.Cancelled);
                }
                else
                {
                    _logger.Error("Driver restore result is null and error occurred while performing ADR");
                    RestoreFinished(FinishStatus.Failed);
                }
            }
            catch (Exception ex)
            {
                // Any exception while reading the result is logged and finishes the restore as
                // Failed, whatever the cancel flag says.
                _logger.Error("Error occurred.", ex);
                RestoreFinished(FinishStatus.Failed);
            }
        }

        #endregion

    }
}
