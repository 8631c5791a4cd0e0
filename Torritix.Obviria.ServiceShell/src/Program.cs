/*
 * Process entry point that prepares the machine and logging before passing a Main instance to
 * ServiceBase.Run. It secures the application data directory tree and creates two registry keys.
 * It then configures configuration, user settings and the log manager in that order. Only after
 * that does it report the directory-tree result, so the report goes through the configured logger.
 * Any exception from these steps or from ServiceBase.Run is logged at Debug level and not
 * rethrown, so Main returns normally.
 */
using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using Torritix.Obviria.ServiceShell.Configuration;

using Torritix.Obviria.Logger;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.ServiceShell.Logger;
using UserSettingsConfigureUserSettings = Torritix.Obviria.UserSettings.Configuration.ConfigureUserSettings;

namespace Torritix.Obviria.ServiceShell
{
    internal static class Program
    {
        #region Private fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Program));
        #endregion // Private fields

        #region Entry Point

        /// <summary>
        /// MultiDomain loader optimisation lets assemblies be shared between this domain and the
        /// module AppDomains the service creates.
        /// </summary>
        [LoaderOptimization(LoaderOptimization.MultiDomain)]
        public static void Main()
        {
            try
            {
                // enforce explicit security on file system path
                SecureFileUtility.SecureDirectoryTree(new DirectoryInfo(ServiceCfg.ApplicationData.FullPath), true);

                // create service and common registry element
                RegistryStorage.CreateServiceRegistryKeys(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Service");
                RegistryStorage.CreateServiceRegistryKeys(@"HKLM\SOFTWARE\TORRITIX\UpdateService\Common");

                // configure configuration
                Configuration.ConfigureConfiguration.Default();

                // configure user settings
                UserSettingsConfigureUserSettings.Default();

                // configure log manager
                ConfigureLogManager.Default();

                // report secure status of directory tree
                SecureFileUtility.ReportSecureDirectoryTreeResults(_Logger, ServiceCfg.ApplicationData.FullPath);

                // wire up to catch exceptions
                AppDomain.CurrentDomain.UnhandledException += MainAppDomain_UnhandledException;

                // Blocks until the service stops.
                ServiceBase.Run(new ServiceBase[] { new Main() });
            }
            catch (Exception e)
            {
                if (Debugger.IsAttached)
                {
                    Debugger.Break();
                }

                _Logger.Debug("Main Error", e);
            }
        }

        /// <summary>
        /// Logs Exception objects at Debug level; other thrown objects are not logged.
        /// </summary>
        private static void MainAppDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            Exception exception = e.ExceptionObject as Exception;
            if (exception != null)
            {
                _Logger.Debug("Main Domain Unhandled Exception", exception);
            }
        }

        #endregion // Entry Point

    }
}
