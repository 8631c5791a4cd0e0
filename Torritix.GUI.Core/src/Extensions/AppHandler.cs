using Torritix.Obviria.FrameworkCore.Shell;
using Torritix.Obviria.Logger;
using System;
using System.Windows;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// This class handles the main application start up event handler
    /// </summary>
    public class AppHandler
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppHandler));

        #region Public Enums
        /// <summary>
        /// Application exit codes
        /// </summary>
        private enum ExitCode
        {
            /// <summary>
            /// Normal exit code (Success)
            /// </summary>
            Normal = 0,

            /// <summary>
            /// Return code set by CCTK in case of a reboot is necessary to finish the configuration
            /// </summary>
            RebootRequired = 1,

            /// <summary>
            /// Return code for second application run
            /// </summary>
            AlreadyRunning = 2,

            /// <summary>
            /// Due to an invalid Torritix system
            /// </summary>
            InvalidSystem = 3,

            /// <summary>
            /// Return code for invalid arguments
            /// </summary>
            InvalidArguments = 4,
        }
        #endregion Public Enums

        #region Public Methods
        /// <summary>
        /// Main entry point startup method for the application
        /// </summary>
        /// <param name="startupResult">Startup result</param>
        /// <param name="application">Application object</param>
        public static void StartUpEventHandler(StartupResult startupResult, Application application)
        {
            try
            {
                switch (startupResult)
                {
                    case StartupResult.CCTKReboot:
                        // A CCTKReboot result exits with the RebootRequired code.
                        application.Shutdown((int)AppHandler.ExitCode.RebootRequired);
                        break;

                    case StartupResult.AlreadyActive:
                        // Application is Already Active
                        application.Shutdown((int)AppHandler.ExitCode.AlreadyRunning);
                        break;

                    case StartupResult.InvalidSystem:
                        ShowWindowAlert("localInvalidSystemManufacturer", application);
                        application.Shutdown((int)AppHandler.ExitCode.InvalidSystem);
                        break;

                    case StartupResult.Success:
                        // New application started so nothing todo
                        break;
                    default:
                        // Any other result throws here and is then caught below, so it is only
                        // logged and the application keeps running.
                        throw new ArgumentOutOfRangeException("startupResult");
                }
            }
            catch (Exception e)
            {
                // Every failure is swallowed after logging; startup never rethrows from this
                // handler.
                _Logger.Error("Error Occurred.", e);
            }
        }

        /// <summary>
        /// Displays a message box dialog with the text as specified
        /// </summary>
        /// <param name="text">The text to display</param>
        /// <param name="application">The executing application instance</param>
        /// <param name="msgBoxType">Type of message box to display</param>
        public static void ShowWindowAlertText(string text, Application application, MessageBoxImage msgBoxType = MessageBoxImage.Warning)
        {
            // Stays empty for icon types not listed below, giving an untitled box; a missing
            // resource makes the title null.
            var level = string.Empty;
            if (msgBoxType == MessageBoxImage.Error)
            {
                level = application.TryFindResource("localError") as string;
            }
            else
            {
                if (msgBoxType == MessageBoxImage.Information)
                {
                    level = application.TryFindResource("localInformation") as string;
                }
                else
                {
                    if (msgBoxType == MessageBoxImage.Warning || msgBoxType == MessageBoxImage.Question)
                    {
                        level = application.TryFindResource("localWarning") as string;
                    }
                }
            }
            // The icon is always Warning; msgBoxType only selects the caption text.
            MessageBox.Show(text, level, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Shows the warning message box.
        /// </summary>
        /// <param name="resourceKey">The resource key.</param>
        /// <param name="application">The application.</param>
        /// <param name="msgBoxType">Type of message box </param>
        public static void ShowWindowAlert(string resourceKey, Application application, MessageBoxImage msgBoxType = MessageBoxImage.Warning)
        {
            // A missing key or a non-string resource gives null, and then nothing is shown.
            var text = application.TryFindResource(resourceKey) as string;

            if (string.IsNullOrEmpty(text) == false)
            {
                ShowWindowAlertText(text, application, msgBoxType);
            }
        }
        #endregion Public Methods
    }
}
