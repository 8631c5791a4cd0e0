/*
 * Decides what each launch of the app does: show or restore the main window, raise a tray toast
 * about updates, or cancel. SingleInstance_ValidateArguments checks the shape of the arguments
 * against the Universal flag. For classic instances it also resets the eight notification flags,
 * parses the options through the shared Arguments helper and sets IsNotification.
 * SingleInstance_ProcessArguments then runs two stages in order: universal toast URIs go to the
 * URI handler first, and PostWindowCreationProcessing either queries the applicable updates and
 * picks a toast or brings the running main window forward. All state is shared through static and
 * instance properties of App.Current, and toasts are built on the dispatcher thread after any
 * earlier tray icon is closed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using static Torritix.GUI.Core.Extensions.Arguments;

namespace Torritix.RALTARIO
{
    public sealed partial class App : System.Windows.Application
    {
        #region Private Method
        /// <summary>
        /// Returns status of administrator privilege of current user
        /// </summary>
        /// <returns>
        /// True, if current user has administrator privileges.
        /// False, if current user doesn't have administrator privileges.
        /// </returns>
        private static bool IsUserAdministrator()
        {
            // WindowsIdentity is disposable, so the using block releases the token once the claims
            // have been read.
            using (var identity = WindowsIdentity.GetCurrent())
            {
                if (identity != null)
                {
                    // Copies the principal's claims into a List so that Find can be used; group
                    // memberships appear among these claims as SID values.
                    List<System.Security.Claims.Claim> claims = new List<System.Security.Claims.Claim>(new WindowsPrincipal(identity).UserClaims);
                    // S-1-5-32-544 is the well-known SID of the built-in Administrators group; the
                    // first claim whose value contains it makes the method return true.
                    if (claims.Find(claim => claim.Value.Contains("S-1-5-32-544")) != null) return true;
                }
            }
            // Reached when the identity is null or no claim carries the Administrators SID.
            return false;
        }

        /// <summary>
        /// Returns status of Elevated mode of current user
        /// </summary>
        /// <returns>
        /// True, if current user is in elevated mode.
        /// False, if current user isn't in elevated mode.
        /// </returns>
        private static bool IsAppRunningInAdminMode()
        {
            // Unlike the claim scan in IsUserAdministrator, IsInRole tests the effective
            // Administrators role of the current token, which under UAC is normally true only for
            // an elevated process.
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// Clears all eight notification flags and CanShowMainWindow so that a new argument set
        /// does not inherit flags from an earlier launch; it is called just before
        /// ParseCommandLine. The mode flags IsRunningUnattended, IsRunningOutOfBoxExperience and
        /// IsRunningChainedUpdate are not reset here.
        /// </summary>
        private void SetClassicArgumentsToDefault()
        {
            NewUpdatesToDownload = false;
            NewUpdatesReadyToApply = false;
            SystemRebootScheduled = false;
            FirstScanAfterOOBE = false;
            MeteredConnection = false;
            UpdatesApplied = false;
            UpdatesAppliedRequiresReboot = false;
            BiosUpdatesRequiresReboot = false;
            CanShowMainWindow = false;
        }
        /// <summary>
        /// Set the classic application arguments
        /// </summary>
        private bool SetClassicArguments()
        {
            // added to get OOBE and Chained Update status from command line argument
            if (string.Compare(Torritix.GUI.Core.Extensions.Arguments.commandLineResult, "OutOfBoxExperience", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // OutOfBoxExperience implies unattended, so both flags are set. The comparisons
                // ignore case, so "outofboxexperience" matches too. The mode flags are only ever
                // set to true here, never cleared.
                IsRunningOutOfBoxExperience = true;
                IsRunningUnattended = true;
            }
            else if (string.Compare(Torritix.GUI.Core.Extensions.Arguments.commandLineResult, "Automation", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // Automation only marks the run as unattended, without the out-of-box flag.
                IsRunningUnattended = true;
            }
            else if (string.Compare(Torritix.GUI.Core.Extensions.Arguments.commandLineResult, "ChainedUpdate", StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                // ChainedUpdate makes OnStartup initialize the update view model before it shows
                // the window.
                IsRunningChainedUpdate = true;
            }

            // Logged after the mode checks, so each call records all three modes, even when no
            // mode argument matched. The mode flags do not count toward the return value below.
            _Logger.Info(string.Format("Unattended Execution Mode: {0}", IsRunningUnattended));
            _Logger.Info(string.Format("Out of Box Experience Mode: {0}", IsRunningOutOfBoxExperience));
            _Logger.Info(string.Format("Chained Update Mode: {0}", IsRunningChainedUpdate));

            // Bitwise OR is used here so that every CheckOption() call is evaluated
            // and its property is set. The result is false only if all options are false.
            // Note: None of these method calls should be shortcircuited.
            return (Current.NewUpdatesToDownload = CheckOption(@"NewUpdatesToDownload")) |
            (Current.NewUpdatesReadyToApply = CheckOption("NewUpdatesReadyToApply")) |
            (Current.SystemRebootScheduled = CheckOption("SystemRebootScheduled")) |
            (Current.FirstScanAfterOOBE = CheckOption("FirstScanAfterOOBE")) |
            (Current.MeteredConnection = CheckOption("MeteredConnection")) |
            (Current.UpdatesApplied = CheckOption("UpdatesApplied")) |
            (Current.UpdatesAppliedRequiresReboot = CheckOption("UpdatesAppliedRequiresReboot")) |
            (Current.BiosUpdatesRequiresReboot = CheckOption("BIOSUpdatesRequiresReboot"));
        }

        /// <summary>
        /// Rewrites both relative file names in place so they point into the packaged app's local
        /// data folder. For example, "DCUCfg.xml" becomes the LocalFolder path joined with
        /// "DCUCfg.xml". The method uses the Windows Runtime ApplicationData API, and
        /// SetupServiceConfiguration calls it only when Current.Universal is true.
        /// </summary>
        private void GetUWPConfigurationPath(ref string dcuCfgPathName, ref string commonCfgPathName)
        {
            dcuCfgPathName = Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, dcuCfgPathName);
            commonCfgPathName = Path.Combine(global::Windows.Storage.ApplicationData.Current.LocalFolder.Path, commonCfgPathName);
        }
        #endregion
        #region Instance Events
        /// <summary>
        /// Custom argument validation.  Expect at most one argument to an instance.
        /// </summary>
        private void SingleInstance_ValidateArguments(object sender, Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs e)
        {
            // Reset on every validation so that a notification flag from an earlier launch cannot
            // leak into this one; later branches set it to true only for accepted notification
            // requests.
            Current.IsNotification = false;

            // Handle cases where no argument were provided
            if (e.Arguments.Length == 0)
            {
                // With no arguments, the main window may be shown on the first run only; for a
                // later launch, PostWindowCreationProcessing brings the existing window forward
                // instead.
                CanShowMainWindow = e.IsInFirstRun;

                // e.Cancel = Not Needed; default state is false. Only cancel if there is a problem with the instance.
                return;
            }

            // Any exception from parsing or logging cancels the request instead of propagating
            // into the single-instance handling.
            try
            {
                // Handle cases where more than one argument is provided
                if (e.Arguments.Length > 1)
                {
                    // More than one argument falls through to the classic parsing below. A
                    // universal instance only logs the error and then returns at the Universal
                    // check with Cancel still false.
                    if (Current.Universal) _Logger.Error("Too many arguments provided for a universal app instance");
                }
                else
                {
                    // A single argument is routed by its text. Arguments containing
                    // "dcu.centennial" are universal requests, any other "centennial" text is
                    // rejected, and everything else is treated as a classic option.
                    string arg = e.Arguments[0];

                    if (arg.Contains("dcu.centennial"))
                    {
                        // Universal-style requests are valid only when the app runs containerized.
                        if (!Current.Universal)
                        {
                            _Logger.Error("Cannot process a universal request for a classic app instance");
                            e.Cancel = true;
                        }
                        else if (arg.EndsWith("Shutdown"))
                        {
                            // Shutdown is marshalled to the UI thread only for a later launch. On
                            // the first run, Cancel alone is enough, because the constructor then
                            // calls Shutdown itself.
                            _Logger.Info("Shutdown was requested");
                            if (!e.IsInFirstRun)
                                Current.Dispatcher.Invoke(() => Current.Shutdown());
                            e.Cancel = true;
                        }
                        else
                        {
                            // Any other universal argument is flagged as a notification;
                            // ProcessUniversalNotificationBeforeWindowCreation later tries to
                            // handle it as a toast URI.
                            Current.IsNotification = true;
                        }

                        return;
                    }
                    // Checked after "dcu.centennial", so only other centennial strings reach here.
                    if (arg.Contains("centennial"))
                    {
                        _Logger.Error("Received a centennial request for an unexpected application");
                        e.Cancel = true;

                        return;
                    }
                    // A non-centennial argument is a classic option, which a universal instance
                    // cannot interpret.
                    if (Current.Universal)
                    {
                        _Logger.Error("Cannot process a classic request for a universal app instance");
                        e.Cancel = true;

                        return;
                    }
                }

                // Universal instances stop here with Cancel still false; the remaining steps only
                // parse classic options.
                if (Current.Universal) return;

                // Flags are cleared before parsing so that the CheckOption results reflect only
                // this argument set.
                SetClassicArgumentsToDefault();
                // ParseCommandLine fills the shared Arguments state that commandLineResult and
                // CheckOption read below.
                Torritix.GUI.Core.Extensions.Arguments.ParseCommandLine(e.Arguments, Current);

                // A classic Shutdown option is handled like the universal one and takes precedence
                // over any notification option in the same arguments.
                if (CheckOption("Shutdown"))
                {
                    _Logger.Info("Shutdown was requested");
                    if (!e.IsInFirstRun)
                        Current.Dispatcher.Invoke(() => Current.Shutdown());
                    e.Cancel = true;

                    return;
                }

                // SetClassicArguments evaluates every notification option; if at least one is set,
                // the launch counts as a notification request.
                if (SetClassicArguments())
                {
                    Current.IsNotification = true;

                    return;
                }

                // The arguments matched neither Shutdown nor any notification option, so the
                // request is refused.
                _Logger.Info("Invalid Command Line Argument");
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                // The exception is only logged at Debug level, and the request is cancelled.
                _Logger.Debug(ex.Message, ex);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Runs only for universal notification launches. It passes the first argument to the toast
        /// URI handler before any window work, so a failed toast can stop the launch early.
        /// </summary>
        private void ProcessUniversalNotificationBeforeWindowCreation(Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs e)
        {
            if (!Current.IsNotification || !Current.Universal)
                return;

            try
            {
                // An argument that is not an absolute URI is skipped and leaves Cancel unchanged.
                if (Uri.TryCreate(e.Arguments[0], UriKind.Absolute, out Uri toastUri))
                {
                    // A true result from the handler counts as failure: it cancels the request and
                    // is logged as an error.
                    e.Cancel = (bool)_toastHandler.Handle(toastUri);
                    if (e.Cancel)
                        _Logger.Error(string.Format("Failed to handle uri {0}", toastUri));
                }
            }

            catch (Exception ex)
            {
                // The exception is logged at Debug level and cancels the request, so the window
                // stage is skipped.
                _Logger.Debug(ex.Message, ex);
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Second stage of argument processing. For classic notification launches it chooses a
        /// toast from the notification flags. For a later launch without a notification, it
        /// restores and foregrounds the main window.
        /// </summary>
        private void PostWindowCreationProcessing(Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs e)
        {
            // New Updates to Download Argument State
            if (!Current.Universal && Current.IsNotification)
            {
                try
                {
                    _Logger.Info("Service Calls starts to get the available number of updates");

                    // These four flags need the number of applicable updates, so the service is
                    // queried first. The other four flags produce toasts that do not use a count.
                    if (Current.NewUpdatesToDownload || Current.NewUpdatesReadyToApply || Current.MeteredConnection || Current.FirstScanAfterOOBE)
                    {
                        _Logger.Info("Service Calls starts to get the available number of updates");
                        // Fills Current.AvailableUpdates, filtered by the power state; a null
                        // value means the service returned no list.
                        GetApplicableUpdates();

                        // Check for valid connection with service
                        if (Current.AvailableUpdates != null)
                        {
                            // The count of the list, possibly after filtering for power, decides
                            // both the toast text and whether any toast appears.
                            _Logger.Info(string.Format("Service Completes with the available number of updates: {0}", Current.AvailableUpdates.Count));
                            // get the Count from the list
                            StateOperationNotification(Current.AvailableUpdates.Count);
                        }
                        else
                        {
                            _Logger.Info("The Service Failed to return any available updates");
                            // A missing list cancels the request instead of showing a toast.
                            e.Cancel = true;
                        }
                    }
                    else if (Current.UpdatesApplied || Current.SystemRebootScheduled || Current.UpdatesAppliedRequiresReboot || Current.BiosUpdatesRequiresReboot)
                    {
                        _Logger.Info("Application Operation State");
                        // Status-only toasts use the default count of 0.
                        StateOperationNotification();
                    }
                    else
                    {
                        _Logger.Info("Invalid Command Line Argument");
                        // Notification was set, but no flag matched any group, so the request is
                        // cancelled.
                        e.Cancel = true;
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                    e.Cancel = true;
                }
            }
            // this is not really the right place for this. But it works.
            else if (!e.IsInFirstRun && !Current.IsNotification)
            {
                // Reached on a later launch that is not a notification, for example when the user
                // starts the app again while it is already running.
                _Logger.Info("No Arguments present so show the main window.");
                CanShowMainWindow = true;
                // The window can only be accessed on the UI thread, so this block runs
                // synchronously through the dispatcher.
                Current.Dispatcher.Invoke(() =>
                {
                    // Any open toast is closed before the window comes forward.
                    CloseExistingToast();
                    if (Current.MainWindow != null && Current.MainWindow is MainWindow)
                    {
                        _Logger.Info("Showing the main window");
                        ((MainWindow)Current.MainWindow).Topmost = true;
                        // Normal restores a minimized window, and Topmost keeps it above other
                        // windows when it is activated.
                        Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
                        // Bring the window to top
                        Current.MainWindow.Activate();
                        Current.MainWindow.Show();

                        // Bring the Application to Top
                        Torritix.GUI.Core.Interop.WinApi.SetForegroundWindow((new System.Windows.Interop.WindowInteropHelper(((MainWindow)Current.MainWindow))).Handle);
                    }
                    else
                    {
                        // Nothing is shown when the main window is missing or of another type.
                        _Logger.Warn("The main Window was not defined");
                    }
                });
            }
        }

        /// <summary>
        /// Process command line arguments
        /// </summary>
        private void SingleInstance_ProcessArguments(object sender, Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs e)
        {
            // Universal toast handling runs first, and a cancellation there skips the window and
            // classic toast stage.
            ProcessUniversalNotificationBeforeWindowCreation(e);
            if (!e.Cancel)
            {
                PostWindowCreationProcessing(e);
            }
        }
        #endregion

        #region Toaster Notification
        /// <summary>
        /// Process exit codes passed to Shutdown. Values follow declaration order, so Normal is 0,
        /// RebootRequired 1, AlreadyRunning 2 and InvalidSystem 3.
        /// </summary>
        private enum ExitCode : int
        {
            Normal = 0,
            RebootRequired,
            AlreadyRunning,
            InvalidSystem
        }
        /// <summary>
        /// Shows at most one toast, chosen by the first set flag in this order:
        /// NewUpdatesToDownload, NewUpdatesReadyToApply, SystemRebootScheduled, FirstScanAfterOOBE,
        /// MeteredConnection, UpdatesApplied, UpdatesAppliedRequiresReboot,
        /// BiosUpdatesRequiresReboot. Count-based toasts need availableUpdates above 0; for
        /// example, NewUpdatesToDownload with 0 updates shows nothing, even if a later flag is also
        /// set.
        /// </summary>
        private void StateOperationNotification(int availableUpdates = 0)
        {
            // A visible, non-minimized main window suppresses every toast.
            if (!CanCreateToast())
            {
                _Logger.Info("GUI is active.No need to create popup");
                return;
            }

            if (Current.NewUpdatesToDownload)
            {
                if (availableUpdates > 0)
                {
                    // The popup is built on the UI thread because the toast is a WPF element.
                    Current.Dispatcher.Invoke(() => PopupNotificationReady(availableUpdates, SINGLEDOWNLOADAVAILABLE, MULTIPLEDOWNLOADAVAILABLE, DOWNLOADPOPUPBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
            }

            else if (Current.NewUpdatesReadyToApply)
            {
                if (availableUpdates > 0)
                {
                    // The ready-to-apply case uses the install wording and the install button.
                    Current.Dispatcher.Invoke(() => PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE, MULTIPLEINSTALLAVAILABLE, INSTALLPOPUPBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
            }

            // This is the updates applied reminder, if system restart is required to complete the updates
            else
            {
                if (Current.SystemRebootScheduled)
                {
                    // A scheduled reboot shows the reboot message, with the reboot key as the
                    // action button and a close button.
                    Current.Dispatcher.Invoke(() => PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE, SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
                else if (Current.FirstScanAfterOOBE)
                {
                    if (availableUpdates > 0)
                    {
                        // The first scan after setup reuses the ready-to-install wording.
                        Current.Dispatcher.Invoke(() => PopupNotificationReady(availableUpdates, SINGLEINSTALLAVAILABLE,
                            MULTIPLEINSTALLAVAILABLE, INSTALLPOPUPBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                    }
                }
                else if (Current.MeteredConnection)
                {
                    if (availableUpdates > 0)
                    {
                        // A metered connection reuses the download wording and button.
                        Current.Dispatcher.Invoke(() => PopupNotificationReady(availableUpdates, SINGLEDOWNLOADAVAILABLE, MULTIPLEDOWNLOADAVAILABLE, DOWNLOADPOPUPBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                    }
                }
                else if (Current.UpdatesApplied)
                {
                    // Passing string.Empty as the button key selects the layout in
                    // PopupNotificationReadyForApplicationOperation that hides the action button.
                    Current.Dispatcher.Invoke(() => PopupNotificationReadyForApplicationOperation(SYSTEMUPDATESAPPLIEDTEXT, string.Empty, OKBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
                else if (Current.UpdatesAppliedRequiresReboot)
                {
                    // Same reboot toast as the scheduled-reboot case.
                    Current.Dispatcher.Invoke(() => PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE,
                        SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
                else if (Current.BiosUpdatesRequiresReboot)
                {
                    // BIOS-only reboot shows the same reboot toast.
                    Current.Dispatcher.Invoke(() => PopupNotificationReadyForApplicationOperation(SYSTEMREBOOTMESSAGE,
                        SYSTEMREBOOTTEXT, CLOSEBUTTONTEXT, new Torritix.RALTARIO.TrayElements.ToasterUpdatesReady()));
                }
            }
        }

        /// <summary>
        /// Check to see if balloon tip (Notification toast) can be created. Only when main window is invisible.
        /// </summary>
        /// <returns>True if balloon tip can be shown.</returns>
        public static bool CanCreateToast()
        {
            bool canCreateToast = false;

            // Invoke runs the lambda synchronously on the UI thread, so canCreateToast is set
            // before it is read below.
            Current.Dispatcher.Invoke(() =>
            {
                var mw = Current.MainWindow;

                // A universal instance with no window yet can always show toasts.
                if (Current.Universal && (mw == null))
                {
                    canCreateToast = true;
                    return;
                }

                // For a classic instance, a missing main window or one of another type blocks the
                // toast, leaving the result false.
                if ((mw == null) || !(mw is MainWindow))
                {
                    _Logger.Error("Unable to display toast notification because the app does not have a main window");
                    return;
                }

                // Toasts are allowed only while the main window is hidden or minimized.
                canCreateToast = !mw.IsVisible || mw.WindowState == WindowState.Minimized;
            });

            _Logger.Debug(string.Format("CanCreateToast returns {0}", canCreateToast));
            return canCreateToast;
        }

        /// <summary>
        /// Builds the update-count toast. A count of 1 uses the single-item message; more than 1
        /// formats the count into the multiple-item message, so 3 fills the {0} placeholder with
        /// "3".
        /// </summary>
        private void PopupNotificationReady(int availableUpdatesFromService, string toastMessageSingle, string toastMessageMultiple, string UpdateButtontext, Torritix.RALTARIO.TrayElements.ToasterUpdatesReady toasterUpdateReady)
        {
            if (availableUpdatesFromService > 0)
            {
                if (availableUpdatesFromService == 1)
                {
                    toasterUpdateReady.Message = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>(toastMessageSingle, Current);
                }
                else
                {
                    // This branch uses App.LoadResource, which calls FindResource and throws if
                    // the key is missing; the single-item branch uses ResourceLookUps instead.
                    toasterUpdateReady.Message = string.Format(LoadResource<string>(toastMessageMultiple), availableUpdatesFromService.ToString());
                }
            }
            else
            {
                // lastCheck starts as DateTime.Now and keeps that value unless the client call
                // replaces it with the service's last check time.
                DateTime lastCheck = DateTime.Now;
                var handler = new Torritix.App.Core.ServiceAccessor.InstanceHandler(AppInfo);
                handler.ExecuteClient((Torritix.Obviria.UpdateClient.UpdateClient T) =>
                {
                    lastCheck = T.GetLastCheck();
                }, 3);
                // The up-to-date text shows only the short date of the last check.
                toasterUpdateReady.Message = string.Format(Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>("ToolTipAppStatusUpToDate", Current), lastCheck.ToShortDateString());
                // There is nothing to view, so the details link is collapsed.
                toasterUpdateReady.ViewDetails.Visibility = Visibility.Collapsed;
            }

            ToastDispatch(UpdateButtontext, toasterUpdateReady);
        }

        /// <summary>
        /// Shows the toast through a fresh tray icon. The previous icon is closed first, so
        /// Current.SystemTrayIcon holds at most one icon.
        /// </summary>
        private void ToastDispatch(string UpdateButtontext, Torritix.RALTARIO.TrayElements.ToasterUpdatesReady toasterUpdateReady)
        {
            // Let's be safe, close it if open
            CloseExistingToast();

            // The key is resolved to localized text here, so callers pass resource keys rather
            // than text.
            toasterUpdateReady.UpdateButtonText.Text = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>(UpdateButtontext, Current);
            toasterUpdateReady.BalloonIcon = BALLOONICON;
            // The new icon stays in SystemTrayIcon so that the next toast or a main-window restore
            // can close it.
            Current.SystemTrayIcon = new Torritix.GUI.Core.TrayElements.SysTrayIcon();
            Action loadResourceAction = delegate ()
            {
                Current.SystemTrayIcon.ShowCustomBalloon(toasterUpdateReady, System.Windows.Controls.Primitives.PopupAnimation.Slide, null);
            };
            // The balloon is shown synchronously on the UI thread at Normal priority.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, loadResourceAction);
        }
        /// <summary>
        /// Closes the current balloon and tray icon, if any. SystemTrayIcon is cleared in the
        /// finally block, even when closing throws.
        /// </summary>
        private static void CloseExistingToast()
        {
            var trayicon = Current.SystemTrayIcon;

            if (trayicon == null)
                return;

            try
            {
                // The balloon is closed before the icon that owns it.
                trayicon.CloseBalloon();
                trayicon.Close();
            }
            catch (Exception)
            {
                // Usually already closed.
            }
            finally { Current.SystemTrayIcon = null; }
        }

        /// <summary>
        /// Chooses the toast layout from the button key. An empty key gives a vertical message, 400
        /// units wide, with the action button hidden. The reboot key gives the same message layout
        /// with the buttons aligned right. Any other key keeps the default layout.
        /// </summary>
        private void PopupNotificationReadyForApplicationOperation(string applicationOperationMessage, string updateButtonText, string remindLaterButtonText, Torritix.RALTARIO.TrayElements.ToasterUpdatesReady toasterUpdateReady)
        {
            if (updateButtonText.Equals(string.Empty))
            {
                toasterUpdateReady.mainMessageStack.Orientation = System.Windows.Controls.Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.UpdateButtonText.Visibility = Visibility.Hidden;
                toasterUpdateReady.InstallNow.Visibility = Visibility.Collapsed;
            }
            else if (updateButtonText.Equals(SYSTEMREBOOTTEXT))
            {
                toasterUpdateReady.mainMessageStack.Orientation = System.Windows.Controls.Orientation.Vertical;
                toasterUpdateReady.mainMessageStack.MaxWidth = 400;
                toasterUpdateReady.buttonStack.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            }
            toasterUpdateReady.Message = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>(applicationOperationMessage, Current);
            // Status toasts never offer a details link.
            toasterUpdateReady.ViewDetails.Visibility = Visibility.Hidden;
            toasterUpdateReady.RemindlaterButtonText.Text = Torritix.GUI.Core.Extensions.ResourceLookUps.LoadResource<string>(remindLaterButtonText, Current);
            // The update button key is resolved to text in ToastDispatch, not here.
            ToastDispatch(updateButtonText, toasterUpdateReady);
        }

        // Get the Applicable updates from the service
        private void GetApplicableUpdates()
        {
            // The view model's update query runs before Current.AvailableUpdates is read below and
            // by PostWindowCreationProcessing.
            var toastResultViewModel = new Torritix.RALTARIO.ViewModels.Concrete.ToastResultViewModel();
            toastResultViewModel.GetApplicableUpdates();

            // If system is not power adapter connected, filter updates requiring power
            if (!Current.ViewModelLocator.UpdateViewModel.IsSystemPowerAdapterConnected && Current.AvailableUpdates != null)
            {
                // Without a power adapter, only updates that do not require one are kept; for
                // example, 5 updates with 2 needing power leave 3.
                Current.AvailableUpdates = Current.AvailableUpdates?.AsParallel().Where(update => !update.RequiresPowerAdapter).ToList();
            }
        }

        #endregion Toaster Notification

        /// <summary>
        /// Looks up the resource by key in the app's resources and casts it. FindResource throws
        /// when the key is missing, and the cast throws when the resource is not a T.
        /// </summary>
        public static T LoadResource<T>(string resourceId)
        {
            return (T)Current.FindResource(resourceId);
        }
    }
}
