/*
 * Acts on the button a user pressed on an update toast: assigning CommandId runs the matching
 * handler at once. Download and Install first call GetApplicableUpdates, which queries the update
 * client, pushes the results into the shared update view model and caches the filtered list in
 * _availableUpdates. CanCreateToast reads the same list to decide whether a toast is worth
 * showing. ToastResult ends true when the toast's work is done and false when the main window
 * takes over, while App.Current.CanShowMainWindow is toggled along the way. Most paths log
 * exceptions instead of throwing them.
 */
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Storage;
using Torritix.Obviria.UpdateClient;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.Update;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ToastResultViewModel : Clarity.MVVM.ViewModel, IToastResultViewModel
    {
        private static readonly ILog _logger = LogManager.GetLogger(typeof(ToastResultViewModel));
        /// <summary>
        /// Base registry path. SetRegistryValue appends a value name to it with a backslash, so
        /// "NextScan" becomes ...\CommandUpdate\Remind\NextScan.
        /// </summary>
        private const string TOAST_REGISTRY_PATH = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate\Remind";

        /// <summary>
        /// Null means the last lookup threw, and an empty list means the lookup found nothing.
        /// GetApplicableUpdates sets it, and Download, Install and CanCreateToast read it.
        /// </summary>
        private List<TorritixUpdatePackageInfo> _availableUpdates;
        private string _commandId = string.Empty;

        #region Public_Properties

        public string ToastName { get; set; }

        public string CommandId
        {
            get
            {
                return _commandId;
            }

            set
            {
                // The setter has a side effect: every assignment runs the command again, even when
                // the value is the same as before.
                _commandId = value;
                ExecuteCommand();
            }
        }

        public int UpdateCount { get; private set; }
        public bool ToastResult { get; private set; }

        #endregion

        #region Commands
        private void ExecuteCommand()
        {
            try
            {
                // Matching is exact and case-sensitive. An unknown id does nothing and leaves
                // ToastResult unchanged, while "OK" and "Close" only mark the toast as handled.
                switch (CommandId)
                {
                    case "RemindLater":
                        RemindLater();
                        break;
                    case "Download":
                        Download();
                        break;
                    case "ViewDetail":
                        ViewDetails();
                        break;
                    case "Install":
                        Install();
                        break;
                    case "Restart":
                        Restart();
                        break;
                    case "ShowGUIRestart":
                        ShowGUIRestart();
                        break;
                    case "ShowUpdatesAppliedGUI":
                        ShowUpdatesAppliedGUI();
                        break;
                    case "AppLaunch":
                        LaunchApp();
                        break;
                    case "OK":
                    case "Close":
                        ToastResult = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred.", ex);
            }
        }

        public void RemindLater()
        {
            try
            {
                string rkey = "NextScan";

                // The reminder is set for one day from now in local time. DateTime.ToString()
                // formats it with the current culture, so the stored text depends on regional
                // settings.
                DateTime futureDate = DateTime.Now;
                futureDate = futureDate.AddDays(1);
                string rvalue = (futureDate).ToString();

                // SetRegistryValue logs and swallows its own errors, so the lines below still run
                // if the write fails.
                SetRegistryValue(rkey, rvalue, RegistryValueKind.String);
                App.Current.CanShowMainWindow = false;
                ToastResult = true;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        private void SetRegistryValue(string key, object value, RegistryValueKind type)
        {
            var path = TOAST_REGISTRY_PATH + @"\" + key;

            try
            {
                IRegistry regKey;
                // The IRegistry instance comes from the "Storage.Principal" service factory, and
                // the using block disposes the handle returned by Create.
                using (ServiceFactoryPool.Get("Storage.Principal").Create<IRegistry>(out regKey))
                {
                    regKey.SetValue(path, value, type);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        private bool ShouldViewDetails()
        {
            MainWindow mainWindow = App.Current.MainWindow as MainWindow;
            // True only when a MainWindow exists and is visible. In that case Download and Install
            // hand off to the open window instead of acting in the background.
            return mainWindow != null ? mainWindow.IsVisible : false;
        }

        public void Download()
        {
            try
            {
                // Set before any work starts, so it stays true when the download throws. It only
                // becomes false if the ViewDetails branch runs.
                ToastResult = true;
                // Dispatcher.Invoke is synchronous, and the .Result call inside blocks the UI
                // thread until the client call returns.
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (ShouldViewDetails())
                    {
                        ViewDetails();
                    }
                    else
                    {
                        GetApplicableUpdates();
                        // Null appears only after GetApplicableUpdates threw. An empty list still
                        // reaches DownloadUpdatesAsync.
                        if (_availableUpdates != null)
                        {
                            UpdatesDownloadResult downloadResult = null;
                            // A default token can never be cancelled.
                            CancellationToken downloadUpdateCancelToken = default(CancellationToken);
                            Progress<OperationProgress> downloadUpdateProgress = new Progress<OperationProgress>();
                            downloadUpdateProgress.ProgressChanged += delegate (object sender, OperationProgress status)
                            {
                                _logger.Info(String.Format("Status : {0}", status.Stage));
                            };

                            // The lambda writes the client's result into the captured local
                            // variable, because ExecuteClient does not return it.
                            new InstanceHandler(App.ApplicationInfo).ExecuteClient(T =>
                            {
                                downloadResult = T.DownloadUpdatesAsync(_availableUpdates, downloadUpdateCancelToken, downloadUpdateProgress, null, null).Result;
                            }, 3);
                            _logger.Info("Updates are successfully downloaded");
                            App.Current.CanShowMainWindow = false;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        public void GetApplicableUpdates()
        {
            // This is fetched outside the try block, so a failure here reaches the caller instead
            // of clearing _availableUpdates.
            IUpdateViewModel updateView = App.Current.ViewModelLocator.UpdateViewModel;
            try
            {
                ApplicableUpdatesData applicableUpdates = null;
                CancellationToken determineUpdateCancelToken = default(CancellationToken);

                Progress<OperationProgress> determineUpdateProgress = new Progress<OperationProgress>();
                determineUpdateProgress.ProgressChanged += delegate (object sender, OperationProgress status)
                {
                    _logger.Info(String.Format("Status : {0}", status.Stage));
                };
                new InstanceHandler(App.ApplicationInfo).ExecuteClient(T =>
                {
                    // The filter criteria come from the shared update view model, so the toast and
                    // the main window use the same filter.
                    applicableUpdates = T.GetApplicableUpdatesDataAsync(determineUpdateCancelToken, determineUpdateProgress, updateView.GetFilterCriteria(), null, null).Result;
                }, 3);

                // Starting with an empty list means a null response from the service leaves
                // _availableUpdates empty rather than null.
                List<TorritixUpdatePackageInfo> filteredUpdates = new List<TorritixUpdatePackageInfo>();

                if (applicableUpdates != null && applicableUpdates.PdkUpdates != null)
                {
                    // These steps feed the service data into the shared view model first, so its
                    // AvailableUpdates is filled before the filtering below.
                    updateView.Activity = ActivityState.determineSuccess;
                    updateView.UpdatesFromService = applicableUpdates.PdkUpdates;
                    updateView.DetermineUpdates_Complete(updateView.MapComponentInfoList(applicableUpdates.PdkUpdates), true, null);

                    updateView.AvailableUpdates.ToComponentInfo(true).ForEach(update =>
                    {
                        // Keeps service packages whose Identifier string matches an available
                        // component, in AvailableUpdates order. For example, 3 service packages
                        // with 2 matching ids gives 2 entries. Find returns null when nothing
                        // matches, so that slot is added as null.
                        filteredUpdates.Add(applicableUpdates.PdkUpdates.Find(serviceUpdate => update.SoftwareComponent.Identifier == serviceUpdate.Identifier.ToString()));
                    });
                }
                _availableUpdates = filteredUpdates;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                // Null here marks a failed lookup, which is distinct from the empty list meaning
                // no updates.
                _availableUpdates = null;
            }
        }

        private void ViewDetails()
        {
            IUpdateViewModel updateView = App.Current.ViewModelLocator.UpdateViewModel;
            try
            {
                App.Current.CanShowMainWindow = true;
                App.Current.Dispatcher.Invoke(() =>
                {
                    if ((App.Current.MainWindow != null) && (App.Current.MainWindow is MainWindow))
                    {
                        _logger.Info("Main Window  : Not null");

                        // Enum.Parse throws if State is not a GUIVisualState name. The catch below
                        // then resets the view to "Welcome".
                        GUIVisualState currentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateView.State);
                        // This relies on enum order: states from SystemRestart onward are left as
                        // they are, and earlier states start a fresh check for updates.
                        if (currentState >= GUIVisualState.SystemRestart)
                        {
                            _logger.Info($"Current visual state {currentState.ToString()} is updated state than toast.");
                        }
                        else
                        {
                            _logger.Info($"Current visual state {currentState.ToString()} is not valid for toast.");
                            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
                        }
                    }
                    else
                    {
                        // With no main window, the splash is shown and a window is created. The
                        // update check waits for that window's Loaded event.
                        App.Current.DisplaySplash();
                        App.Current.MainWindow = new MainWindow();
                        App.Current.MainWindow.Loaded += MainWindowLoaded;
                    }
                });
                // This runs after the dispatcher block, so a window created there is brought to
                // the front too.
                ShowMainWindow();
                // False signals that the main window, not the toast, now owns the interaction.
                ToastResult = false;
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred", ex);
                // If anything fails, the update view is reset to its starting state and the window
                // is still allowed to open.
                updateView.Activity = ActivityState.initial;
                updateView.State = "Welcome";
                App.Current.CanShowMainWindow = true;
            }
        }

        private void MainWindowLoaded(object sender, RoutedEventArgs arguments)
        {
            // Unsubscribing first makes the check run once per created window, even if Loaded
            // fires again.
            App.Current.MainWindow.Loaded -= MainWindowLoaded;
            App.Current.ViewModelLocator.UpdateViewModel.CheckForUpdatesCommand.Execute(null);
        }

        public void Install()
        {
            try
            {
                ToastResult = true;
                _logger.Info("Toast Command Status : Installing Updates");
                App.Current.Dispatcher.Invoke(() =>
                {
                    if (ShouldViewDetails())
                    {
                        ViewDetails();
                    }
                    else
                    {
                        GetApplicableUpdates();
                        if (_availableUpdates != null)
                        {
                            UpdatesApplyResult applyResult = null;
                            CancellationToken installUpdateCancelToken = default(CancellationToken);
                            Progress<OperationProgress> installUpdateProgress = new Progress<OperationProgress>();
                            installUpdateProgress.ProgressChanged += delegate (object sender, OperationProgress status)
                            {
                                _logger.Info(String.Format("Status : {0}", status.Stage));
                            };

                            // Updates are applied without an automatic reboot. The "Restart"
                            // command triggers a reboot separately.
                            bool autoReboot = false;
                            new InstanceHandler(App.ApplicationInfo).ExecuteClient(T =>
                            {
                                applyResult = T.ApplyUpdatesAsync(_availableUpdates, installUpdateCancelToken, autoReboot, installUpdateProgress, null, null, null).Result;
                            }, 3);
                            _logger.Info("Updates are successfully Installed");
                            App.Current.CanShowMainWindow = false;
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
            }
        }

        private void Restart()
        {
            _logger.Info("Restarting system via toast.");
            ToastResult = true;
            // The reboot is delegated to the update view model's command, and this method has no
            // catch of its own.
            App.Current.ViewModelLocator.UpdateViewModel.SystemRestartCommand.Execute(null);
        }

        private void ShowGUIRestart()
        {
            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;
            App.Current.Dispatcher.Invoke(() =>
            {
                if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)
                {
                    GUIVisualState currentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State);
                    // When the window already exists, its state is only checked and logged, never
                    // changed.
                    if (currentState == GUIVisualState.Maintenance_Update_CompleteWithRestart)
                    {
                        _logger.Info("GUI already updated.");
                    }
                }
                else
                {
                    // With no main window yet, the state is preset so that a window built later
                    // starts on the restart-pending completion screen.
                    updateViewModel.State = "Maintenance_Update_CompleteWithRestart";
                    updateViewModel.UpdateResult = new UpdateResult(0, 0, 0, true);
                }
            });
            ShowMainWindow();
            ToastResult = false;
        }

        private void ShowUpdatesAppliedGUI()
        {
            IUpdateViewModel updateViewModel = App.Current.ViewModelLocator.UpdateViewModel;
            App.Current.Dispatcher.Invoke(() =>
            {
                if (App.Current.MainWindow != null && App.Current.MainWindow is MainWindow)
                {
                    GUIVisualState currentState = (GUIVisualState)Enum.Parse(typeof(GUIVisualState), updateViewModel.State);
                    if (currentState == GUIVisualState.Maintenance_Update_Complete)
                    {
                        _logger.Info("GUI already updated.");
                    }
                }
                else
                {
                    // This mirrors ShowGUIRestart, but targets the completion screen without a
                    // restart. It passes false where ShowGUIRestart passes true.
                    updateViewModel.State = "Maintenance_Update_Complete";
                    updateViewModel.UpdateResult = new UpdateResult(0, 0, 0, false);
                }
            });
            ShowMainWindow();
            ToastResult = false;
        }

        private void ShowMainWindow()
        {
            App.Current.Dispatcher.Invoke(() =>
            {
                if ((App.Current.MainWindow != null) && (App.Current.MainWindow is MainWindow))
                {
                    _logger.Info("Main Window  : Not null");
                    // Topmost, Activate and Show are followed by a native SetForegroundWindow call
                    // on the window handle, to pull focus in front of other applications. Nothing
                    // happens when no MainWindow exists.
                    App.Current.MainWindow.Topmost = true;
                    App.Current.MainWindow.WindowState = WindowState.Normal;
                    App.Current.MainWindow.Activate();
                    App.Current.MainWindow.Show();
                    WinApi.SetForegroundWindow(new WindowInteropHelper(App.Current.MainWindow).Handle);
                }
            });
        }

        private void LaunchApp()
        {
            // This only allows and surfaces an existing window. Unlike ViewDetails, it never
            // creates one.
            App.Current.CanShowMainWindow = true;
            ShowMainWindow();
        }

        public bool CanCreateToast(string toastName)
        {
            try
            {
                // Refreshes _availableUpdates as a side effect, which also updates the shared
                // update view model.
                GetApplicableUpdates();
                if (_availableUpdates != null)
                {
                    // For example, 2 filtered updates give UpdateCount 2 and a true result. When
                    // the list is null, UpdateCount keeps its previous value.
                    UpdateCount = _availableUpdates.Count();
                    if (UpdateCount > 0)
                    {
                        return true;
                    }
                    else
                    {
                        _logger.Info("Cannot find any available update.");
                        return false;
                    }
                }
                else
                {
                    _logger.Info("Available update is null.");
                    return false;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                return false;
            }
        }
        #endregion
    }
}
