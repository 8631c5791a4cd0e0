/*
 * Sets up the application object and its lifecycle. The constructor configures logging and the
 * single-instance guard. For the first instance only, it also wires the argument handlers,
 * validates the launch arguments, and loads configuration storage, the main log, the view model
 * locator and the toast URI handler, ending early when validation cancels. OnStartup runs the
 * guard's startup, checks the system manufacturer through the service, creates and activates the
 * main window, and then runs the same two processing stages used for later launches. A missing or
 * disabled service shows a warning and exits with InvalidSystem, and OnExit disposes the guard.
 */
using System;
using System.Threading;

namespace Torritix.RALTARIO
{
    public sealed partial class App : System.Windows.Application
    {
        /// <summary>
        /// The Global\ prefix places the mutex in the machine-wide kernel namespace, so it is
        /// visible across sessions; the guard also receives SessionAwareId.
        /// </summary>
        private const string PROCESS_START_MUTEX_NAME = @"Global\TorritixClientSystemUpdate";
        /// <summary>
        /// Null when the constructor throws before creating it, which OnExit checks for.
        /// </summary>
        private readonly Torritix.Obviria.FrameworkCore.Shell.SingleInstance _SingleInstance;
        /// <summary>
        /// Assigned only in the first-instance branch of the constructor.
        /// </summary>
        private readonly Torritix.Obviria.FrameworkCore.RequestHandler.UriHandler _toastHandler;

        // Localization
        private const string SINGLEDOWNLOADAVAILABLE = "MessageReadyToDownloadSingle";
        private const string MULTIPLEDOWNLOADAVAILABLE = "MessageReadyToDownloadMultiple";
        private const string SINGLEINSTALLAVAILABLE = "MessageReadyToInstallSingle";
        private const string MULTIPLEINSTALLAVAILABLE = "MessageReadyToInstallMultiple";
        private const string DOWNLOADPOPUPBUTTONTEXT = "ButtonTextDownloadNow";
        private const string INSTALLPOPUPBUTTONTEXT = "ButtonTextInstallNow";
        /// <summary>
        /// These keys are used by the status toasts; SYSTEMREBOOTTEXT is also compared by value to
        /// choose the reboot layout.
        /// </summary>
        private const string SYSTEMUPDATESAPPLIEDTEXT = "localSystemUpdatesApplied";
        private const string OKBUTTONTEXT = "localOKButton";
        private const string SYSTEMREBOOTMESSAGE = "localSystemRebootMessage";
        private const string SYSTEMREBOOTTEXT = "localInfoReboot";
        private const string CLOSEBUTTONTEXT = "localClose";
        /// <summary>
        /// Pack URI into the ObveLia assembly's resources, used as the tray balloon icon.
        /// </summary>
        private const string BALLOONICON = "/ObveLia;component/Resources/Images/drivers_and_downloads_32.png";

        /// <summary>
        /// Static, so static helpers such as CanCreateToast and the exception handlers can log.
        /// </summary>
        private static readonly Torritix.Obviria.Logger.ILog _Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(App));

        public static System.Collections.Generic.Dictionary<string, string> dictionaryImportedKey = new System.Collections.Generic.Dictionary<string, string>();

        /// <summary>
        ///   installation location of dcu
        /// </summary>
        public static Torritix.Obviria.Update.ApplicationInfo ApplicationInfo { get { return Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo.GetDCUAppInfo(); } }

        /// <summary>
        /// Returns true when the service is running
        /// </summary>
        private bool ServiceIsRunning { get { return Torritix.App.Core.ServiceAccessor.ServiceHelper.GetServiceRunningStatus("TorritixClientManagementService"); } }

        /// <summary>
        ///  True when the current user is a member of the administrators group
        /// </summary>
        public static bool IsAdmin
        {
            // Recomputed on every access from the current user's claims.
            get
            {
                return IsUserAdministrator();
            }
        }

        /// <summary>
        ///  True when running without user interaction
        /// </summary>
        public static bool IsRunningUnattended { get; set; }

        /// <summary>
        /// Out of Box Experience (OOBE) mode
        /// </summary>
        public static bool IsRunningOutOfBoxExperience { get; private set; }

        /// <summary>
        /// Chained update mode
        /// </summary>
        public static bool IsRunningChainedUpdate { get; private set; }
        /// <summary>
        /// Language
        /// </summary>
        public string LanguageName { get; private set; }

        /// <summary>
        /// Expose MVVM view model. This will be accessed by XAML windows
        /// </summary>
        public Torritix.RALTARIO.ViewModels.ViewModelLocator ViewModelLocator { get; }

        /// <summary>
        /// True when the OEM branding is used
        /// </summary>
        public static bool IsOEM
        {
            get
            {
                // Fixed to false, so DisplaySplash always uses the non-OEM splash image.
                return false;
            }
        }

        /// <summary>
        /// Identifier unique to the session the app is running in
        /// </summary>
        public string SessionAwareId
        {
            get
            {
                using (var process = System.Diagnostics.Process.GetCurrentProcess())
                {
                    // For example, session 1 gives "DCU-1", so each Windows session gets its own
                    // identifier for the single-instance guard. The process object is disposed
                    // after its session id is read.
                    return string.Format("DCU-{0}", process.SessionId);
                }
            }
        }

        /// <summary>
        /// Get the current instance of the application.
        /// </summary>
        public static new App Current
        {
            get
            {
                // Casts the WPF application object to App; new hides the base property so callers
                // get the typed instance.
                return (App)System.Windows.Application.Current;
            }
        }

        /// <summary>
        /// True iff the app is able show the main window
        /// </summary>
        public bool CanShowMainWindow { get; set; }

        /// <summary>
        /// True iff the app runs as a containerized (universal) app
        /// </summary>
        public bool Universal { get; private set; }

        /// <summary>
        /// True iff the app was activated from a notification
        /// </summary>
        public bool IsNotification { get; private set; }

        /// <summary>
        /// System tray icon
        /// </summary>
        public Torritix.GUI.Core.TrayElements.SysTrayIcon SystemTrayIcon { get; set; }

        #region Command Line Argument

        /// <summary>
        /// installation location of dcu
        /// </summary>
        public static Torritix.Obviria.Update.ApplicationInfo AppInfo
        {
            get
            {
                // Calls GetDCUAppInfo on every access; nothing is cached.
                return Torritix.Obviria.ServiceShell.Configuration.ClientApplicationInfo.GetDCUAppInfo();
            }
        }

        /// <summary>
        ///  Available Updates
        /// </summary>
        public System.Collections.Generic.List<Torritix.RALTARIO.ViewModels.Base.UpdateComponentViewModel> AvailableUpdates { get; set; }

        /// <summary>
        ///  new updates to download
        /// </summary>
        public bool NewUpdatesToDownload { get; private set; }

        /// <summary>
        /// new updates ready to apply
        /// </summary>
        public bool NewUpdatesReadyToApply { get; private set; }

        /// <summary>
        /// Like the other notification flags, this is set only through SetClassicArguments and
        /// cleared by SetClassicArgumentsToDefault.
        /// </summary>
        public bool SystemRebootScheduled { get; private set; }

        public bool FirstScanAfterOOBE { get; private set; }

        public bool MeteredConnection { get; private set; }

        public bool UpdatesApplied { get; private set; }

        public bool UpdatesAppliedRequiresReboot { get; private set; }

        /// <summary>
        /// A subset of UpdatesAppliedRequiresReboot condition populated when BIOS Update only requires Reboot.
        /// This is to prevent showing reboot reminder, in case BIOS Update only requires reboot.
        /// </summary>
        public bool BiosUpdatesRequiresReboot { get; private set; }
        #endregion


        /// <summary>
        /// Default constructor
        /// </summary>
        public App()
        {
            // InitializeComponent loads the App.xaml resources that the FindResource calls and the
            // ViewModelLocator lookup below depend on.
            InitializeComponent();

            try
            {
                // Universal is set first because validation, configuration paths and toast
                // handling all branch on it.
                Current.Universal = Torritix.Obviria.FrameworkCore.ApplicationModel.ApplicationRuntime.IsContainerized;

                // A debug-only log is configured before anything else, so errors raised before
                // ConfigureMainLog can still be logged.
                ConfigurDebugLog();

                System.AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

                // Creating the guard decides IsFirstInstance. Only the first instance wires the
                // handlers and loads configuration; other instances take the headless branch.
                _SingleInstance = new Torritix.Obviria.FrameworkCore.Shell.SingleInstance(PROCESS_START_MUTEX_NAME, SessionAwareId);
                if (_SingleInstance.IsFirstInstance)
                {
                    // returns true when it shouldn't be shutdown
                    _SingleInstance.ValidateArguments += SingleInstance_ValidateArguments;

                    // process remaining arguments that are generally UI related
                    _SingleInstance.ProcessArguments += SingleInstance_ProcessArguments;

                    // Element 0 of GetCommandLineArgs is the executable path, which is only
                    // logged.
                    string[] appCommandLineArgs = Environment.GetCommandLineArgs();
                    _Logger.Debug(string.Format("Application path = {0}", appCommandLineArgs[0]));

                    // remove first argument that indicates application path
                    int cmdCount = appCommandLineArgs.Length;
                    string[] actualArgs = new string[cmdCount - 1];
                    // For "app.exe Automation", cmdCount is 2 and actualArgs holds just
                    // "Automation". With only the path, actualArgs stays empty, so validation sees
                    // no arguments.
                    if (cmdCount > 1) Array.Copy(appCommandLineArgs, 1, actualArgs, 0, cmdCount - 1);

                    var args = new Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs(true, actualArgs);

                    // Validation runs directly in the constructor on this launch's arguments,
                    // before localization, configuration or the main log are set up.
                    _SingleInstance.OnValidateArguments(args);
                    // A cancelled validation, such as an invalid option or a Shutdown request,
                    // ends the app here before configuration is loaded.
                    if (args.Cancel)
                    {
                        _Logger.Debug("Argument validation requested shutdown");
                        Current.Shutdown();
                        return;
                    }

                    // The splash appears this early only for a launch without arguments while the
                    // service is not running.
                    if (!ServiceIsRunning && actualArgs.Length == 0)
                    {
                        DisplaySplash();
                    }

                    // Call to assign double value after reading the current OS LCID
                    Torritix.GUI.Core.Extensions.ResourceLookUps.SetupLocalization(Resources, Current, true);

                    // Configuration storage must be registered before ConfigureMainLog, because
                    // the log file path is read from Settings, and before CommonCfg is logged
                    // below.
                    SetupServiceConfiguration();

                    ConfigureMainLog();

                    _Logger.Info(string.Format("Initialized to use {0}", Torritix.Obviria.ServiceShell.Core.Configuration.CommonCfg.BindingMode));

                    // Takes the locator instance declared in the App.xaml resources; OnStartup and
                    // the toast code reach the view models through it.
                    ViewModelLocator = (Torritix.RALTARIO.ViewModels.ViewModelLocator)Resources["ViewModelLocator"];

                    _toastHandler = new Torritix.Obviria.FrameworkCore.RequestHandler.UriHandler();
                    // URIs for the "toasthandler" binding are served by handlers from
                    // ToastPathHandlerFactory.
                    _toastHandler.AddBinding("toasthandler", new Torritix.RALTARIO.Toast.ToastPathHandlerFactory());
                }
                else
                {
                    // Other instances skip validation and configuration here.
                    _Logger.Debug("Started a headless client");
                }

                // Runs for every instance, including headless ones.
                Torritix.GUI.Core.Extensions.ResourceLookUps.SetupLocalization(Resources, Current, false);

                // Message box defaults are filled from localized resources; the as casts leave
                // null when a resource has another type.
                Torritix.Clarity.Controls.Torritix_MessageBox.DefaultTitle = FindResource("localApplicationTitle") as string;
                Torritix.Clarity.Controls.Torritix_MessageBox.DefaultIcon = FindResource("productIcon") as System.Windows.Media.ImageSource;

                Torritix.Clarity.Controls.Torritix_MessageBox.OkText = FindResource(OKBUTTONTEXT) as string;
                Torritix.Clarity.Controls.Torritix_MessageBox.CancelText = FindResource("localCancelButton") as string;
                Torritix.Clarity.Controls.Torritix_MessageBox.YesText = FindResource("localYesButton") as string;
                Torritix.Clarity.Controls.Torritix_MessageBox.NoText = FindResource("localNoButton") as string;
            }
            catch (Torritix.Obviria.ServiceShell.Core.ServiceNotInstalledException)
            {
                // Trace is used because the main log may not be configured yet.
                System.Diagnostics.Trace.WriteLine("Service is unavailable. ServiceName: TorritixClientManagementService");

                string title = (string)Current.FindResource("localApplicationTitle");
                // For example, "Service missing, see help" splits into the text "Service missing,
                // see" and the link text "help".
                string message = (string)Current.FindResource("localServiceNotFound");

                // Message text before the last word
                string oldLink = message.Substring(0, message.LastIndexOf(' '));

                // Last word of the message is the link text
                string newLink = message.Substring(message.LastIndexOf(' ') + 1);

                // The link opens the configured command URL, and the app then exits.
                Torritix.GUI.Core.Controls.Torritix_MessageBoxWithLink.ShowMessageWithLink(title, oldLink, newLink, Torritix.App.Core.Configuration.DCUCfg.TorritixCommandURL, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                // Exits with code 3, InvalidSystem.
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
            catch (Torritix.Obviria.ServiceShell.Core.ServiceDisabledException)
            {
                System.Diagnostics.Trace.WriteLine("Service is disabled. ServiceName: TorritixClientManagementService");

                string message = (string)Current.FindResource("localServiceDisabledWarning");
                // With OnExplicitShutdown, closing the modal warning does not end the app, so the
                // exit code comes from the Shutdown call below.
                Current.ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown;

                // Show warning as modal dialog
                Torritix.Clarity.Controls.Torritix_MessageBox.Show(
                    (string)Current.FindResource("localApplicationTitle"),
                    message,
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Warning,
                    System.Windows.MessageBoxResult.None,
                    false);
                // Exits with code 3, InvalidSystem.
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
            catch (Exception ex)
            {
                // Any other constructor failure is traced and ends the app with InvalidSystem.
                System.Diagnostics.Trace.WriteLine("Exception occurred in App(). Details: " + ex);
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
        }

        /// <summary>
        /// Configures a single debug appender with a simple layout; it is called before any
        /// configuration storage is available.
        /// </summary>
        private static void ConfigurDebugLog()
        {
            var assembly = typeof(App).Assembly;

            Torritix.Obviria.Logger.Appender.LogAppender[] appenders = new Torritix.Obviria.Logger.Appender.LogAppender[1];

            Torritix.Obviria.Logger.Appender.DebugAppender debugLogAppender = new Torritix.Obviria.Logger.Appender.DebugAppender();
            //For debuglog
            debugLogAppender.Layout = new Torritix.Obviria.Logger.Layout.SimpleLayout();
            // LevelMatchFilter with Debug lets only Debug-level events through this appender.
            debugLogAppender.FilterList.Add(new Torritix.Obviria.Logger.Filter.LevelMatchFilter()
            { LogLevelToMatch = Torritix.Obviria.Logger.LogLevel.Debug });
            appenders[0] = debugLogAppender;

            Torritix.Obviria.Logger.LogManager.Configure(assembly, appenders);
        }

        /// <summary>
        /// Formats each event as "[yyyy-MM-dd HH:mm:ss] {Logger-&gt;Level} message". When an
        /// exception is present, a newline and the exception text follow; the logger name, message
        /// and exception text all pass through SanitizeString.
        /// </summary>
        private static readonly Func<Torritix.Obviria.Logger.LoggingEvent, string> CLIENT_PATTERN = loggingEvent =>
        string.Format("[{0:yyyy-MM-dd HH:mm:ss}] ", loggingEvent.Timestamp) +
                        string.Format("{{{0}->{1}}} ", SanitizeString(loggingEvent.LoggerName), loggingEvent.Level) +
                        string.Format("{0}", SanitizeString(loggingEvent.Message)) +
                        string.Format("{0}", InsertNewlineIfStringNotNullOrEmpty(loggingEvent.ExceptionObject?.ToString())) +
                        string.Format("{0}", SanitizeString(loggingEvent.ExceptionObject?.ToString()));
        /// <summary>
        /// Sends events to the client log file through CLIENT_PATTERN. It needs
        /// SetupServiceConfiguration first, because the file path comes from Settings.
        /// </summary>
        private static void ConfigureMainLog()
        {
            var assembly = typeof(App).Assembly;

            Torritix.Obviria.Logger.Appender.LogAppender[] appenders = new Torritix.Obviria.Logger.Appender.LogAppender[1];

            // For the client log file
            Torritix.Obviria.Logger.Appender.FileAppender mainAppender = new Torritix.Obviria.Logger.Appender.FileAppender() { File = Torritix.Obviria.UserSettings.Configuration.Settings.General.ClientLogPathName, LockingModel = new Torritix.Obviria.Logger.Appender.FileAppender.InterProcessLock() };
            mainAppender.Layout = new Torritix.Obviria.Logger.Layout.PatternLayout(CLIENT_PATTERN) { IgnoresException = false };
            // The range from Debug to Fatal admits every level from Debug upward.
            mainAppender.FilterList.Add(new Torritix.Obviria.Logger.Filter.LevelRangeFilter()
            { LogLevelMax = Torritix.Obviria.Logger.LogLevel.Fatal, LogLevelMin = Torritix.Obviria.Logger.LogLevel.Debug });
            appenders[0] = mainAppender;

            Torritix.Obviria.Logger.LogManager.Configure(assembly, appenders);
        }

        /// <summary>
        /// Registers storage for three configuration types, each through a
        /// FirstReadLastWriteSelector over its listed stores. DCUCfg and CommonCfg list an XML file
        /// first and a registry key second; Settings uses a single registry store.
        /// </summary>
        private void SetupServiceConfiguration()
        {
            // Classic instances pass these file names unchanged; universal instances have them
            // rewritten under the app's local data folder first.
            string dcuCfgPathName = "DCUCfg.xml";
            string commonCfgPathName = "Common.cfg";

            if (Current.Universal)
            {
                GetUWPConfigurationPath(ref dcuCfgPathName, ref commonCfgPathName);
            }

            Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.App.Core.Configuration.DCUCfg),
                new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[]
                {
                    new Torritix.Obviria.Configuration.Storage.XmlFileStorage(dcuCfgPathName),
                    new Torritix.Obviria.Configuration.RemoteStorage.RemoteRegistryStorage(@"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\UpdateService\Clients\CommandUpdate\Preferences\Cfg")
                }), true);

            Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.Obviria.UserSettings.Configuration.Settings),
                new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[]
                {
                    Torritix.Obviria.UserSettings.Configuration.SettingsStorage.RemoteSettingsRegistryStorage
                }), true);

            Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.Obviria.ServiceShell.Core.Configuration.CommonCfg),
                new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[]
                {
                    new Torritix.Obviria.Configuration.Storage.XmlFileStorage(commonCfgPathName),
                    new Torritix.Obviria.Configuration.Storage.RegistryStorage(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Common")
                }), true);
        }

        /// <summary>
        /// Application startup
        /// </summary>
        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            try
            {
                // Startup receives this launch's arguments; AppHandler reacts to the result, and
                // any result other than Success ends OnStartup before the base call.
                Torritix.Obviria.FrameworkCore.Shell.StartupResult startupResult = _SingleInstance.Startup(e.Args);
                Torritix.GUI.Core.Extensions.AppHandler.StartUpEventHandler(startupResult, Current);
                if (startupResult != Torritix.Obviria.FrameworkCore.Shell.StartupResult.Success)
                {
                    return;
                }

                base.OnStartup(e);

                // Unattended runs never show the splash; otherwise it appears only when validation
                // allowed the main window.
                if (!IsRunningUnattended)
                {
                    if (CanShowMainWindow && startupResult == Torritix.Obviria.FrameworkCore.Shell.StartupResult.Success)
                    {
                        DisplaySplash();
                    }
                }
                else
                {
                    _Logger.Debug("No Splash");
                }

                // Only the two accepted Manufacturer values reported by the service get the main
                // window; any other value shows InvalidSystemManufacturerView instead.
                Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer manufacturer = Torritix.Obviria.ServiceShell.Configuration.SystemManufacturer.GetSystemManufacturerViaService();
                if (manufacturer == Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.Torritix ||
                    manufacturer == Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.OEM)
                {
                    // Runs the two processing stages on the startup arguments, like
                    // SingleInstance_ProcessArguments does for later launches.
                    var args = new Torritix.Obviria.FrameworkCore.Shell.SingleInstanceEventArgs(true, e.Args);

                    ProcessUniversalNotificationBeforeWindowCreation(args);
                    if (args.Cancel)
                    {
                        Current.Shutdown((int)ExitCode.Normal);
                    }

                    // Reuses an existing main window or creates one; Activate runs in both cases.
                    if (Current.MainWindow == null)
                    {
                        Current.MainWindow = new MainWindow();
                    }
                    Current.MainWindow.Activate();

                    // Unattended runs initialize the update view model without calling Show.
                    // Chained-update runs initialize it only when the window may be shown.
                    if (IsRunningUnattended)
                    {
                        Current.ViewModelLocator.UpdateViewModel.Initialize();
                    }
                    else if (CanShowMainWindow)
                    {
                        if (IsRunningChainedUpdate)
                        {
                            Current.ViewModelLocator.UpdateViewModel.Initialize();
                        }
                        Current.MainWindow.Show();
                        Torritix.GUI.Core.Interop.WinApi.SetForegroundWindow(new System.Windows.Interop.WindowInteropHelper(Current.MainWindow).Handle);
                    }

                    // Toasts are chosen after the window exists, so CanCreateToast can check its
                    // visibility.
                    PostWindowCreationProcessing(args);
                    if (args.Cancel)
                    {
                        Current.Shutdown((int)ExitCode.Normal);
                    }
                }
                else
                {
                    // Shown without creating the main window.
                    var invalidSystemManufacturerView = new Torritix.RALTARIO.Views.InvalidSystemManufacturerView();
                    invalidSystemManufacturerView.Show();
                }

                // Blocks the UI thread for the configured StartupDelay before OnStartup returns.
                Thread.Sleep((TimeSpan)Torritix.App.Core.Configuration.DCUCfg.StartupDelay);
            }
            catch (Exception ex)
            {
                // Any startup failure is logged at Error level and ends the application with
                // InvalidSystem.
                _Logger.Error(string.Format("OnStartup Error {0}", ex.Message), ex);
                Current.Shutdown((int)ExitCode.InvalidSystem);
            }
        }

        /// <summary>
        /// Show the splash screen
        /// </summary>
        public void DisplaySplash()
        {
            // Dispatcher.Invoke keeps the splash on the UI thread, including when it is called
            // from the constructor.
            Dispatcher.Invoke(() =>
            {
                _Logger.Debug("Display Splash");
                System.Windows.SplashScreen splashScreen;
                if (IsOEM)
                {
                    splashScreen = new System.Windows.SplashScreen(@".\Resources\Images\OEM\splash.png");
                }
                else
                {
                    splashScreen = new System.Windows.SplashScreen(@".\Resources\Images\Torritix\splash.png");
                }
                // Show(true) makes the splash close itself once the application has finished
                // loading.
                splashScreen.Show(true);
            });
        }

        /// <summary>
        /// Application exit
        /// </summary>
        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            base.OnExit(e);

            // Null when the constructor threw before creating the guard.
            if (_SingleInstance != null)
            {
                if (_SingleInstance.IsFirstInstance)
                {
                    _Logger.Info("App Exit");
                }
                else
                {
                    _Logger.Debug("Headless App Exit");
                }
                // Disposed last, after the exit message is logged.
                _SingleInstance.Dispose();
            }
        }

        private static string SanitizeString(string logString)
        {
            // Hide the internal namespace names in the log.
            if (string.IsNullOrEmpty(logString))
            {
                return logString;
            }
            // Example: "Torritix.Asimov.Logger" is written as "Torritix.UpdateService.Logger".
            // Null and empty strings pass through unchanged.
            return logString.Replace("Torritix.Asimov", "Torritix.UpdateService");
        }

        private static string InsertNewlineIfStringNotNullOrEmpty(string logString)
        {
            // Intentional newline so that any exceptions will appear on their own line clearly.
            // If a newline is added as the last part of the format string, there will be an extra trailing newline in the file.
            if (String.IsNullOrEmpty(logString))
            {
                // Events without an exception get no extra line break.
                return String.Empty;
            }
            else
            {
                return System.Environment.NewLine;
            }
        }

        /// <summary>
        /// Unhandled Exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled keeps this dispatcher exception from ending the app; it is only
            // logged at Debug level.
            _Logger.Debug("Application_DispatcherUnhandledException Error", e.Exception);
            e.Handled = true;
        }

        /// <summary>
        /// Unhandled Exception
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // ExceptionObject may not be an Exception, in which case ex is null and only the
            // message text is logged.
            var ex = e.ExceptionObject as Exception;
            _Logger.Error("CurrentDomain_UnhandledException Error", ex);
        }


    } // class
} // namespace
