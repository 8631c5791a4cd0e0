/*
 * Runs an update scan as a console process and turns its result into Program.ReturnCode. Run sets
 * IsRunning, calls CheckForUpdates, then polls the flag every 1250 ms. CheckForUpdates stops early
 * if a reboot is still pending, waits while the service is busy, checks that the catalog is
 * supported, and then passes three callbacks to GetApplicableUpdates. The completion, failure and
 * cancellation handlers each set a return code and clear IsRunning, which lets Run's wait loop
 * end.
 */
using Torritix.Obviria.Configuration.RemoteStorage;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.CLI.Log;
using Torritix.RALTARIO.CLI.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Torritix.App.Core.Configuration;
using Torritix.App.Core;
using ServiceAccessor = Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.CLI.Operations
{
    /// <summary>
    /// Console check for update provider
    /// </summary>
    public class ScanUpdatesConsole : IConsoleProcess
    {
        #region Private Variables
        /// <summary>
        /// Holds the filter, catalog path and reboot consent from the constructor; CheckForUpdates
        /// uses it to query the service state and to request the applicable updates.
        /// </summary>
        private UpdateCliModel _updateCliModel;
        /// <summary>
        /// The startup value is replaced by the last reboot time in CheckForUpdates before it is
        /// compared.
        /// </summary>
        private DateTime _lastSystemBootUpTime = DateTime.Now.ToUniversalTime();
        private const string MSG_APP_ERROR = "Scan updates action ended due to an unknown error.";
        #endregion

        #region Public Properties
        /// <summary>
        /// Run sets this to true; CheckForUpdates's early exits and every handler set it to false,
        /// and Run keeps sleeping until that happens.
        /// </summary>
        public bool IsRunning { get; private set; }
        /// <summary>
        /// When this is null or empty, the completion handler writes no report.
        /// </summary>
        public string ReportPath { get; set; }
        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="filter"></param>
        /// <param name="catalogPath"></param>
        /// <param name="rebootConsent"></param>
        /// <param name="reportPath"></param>
        public ScanUpdatesConsole(Expression<Predicate<SoftwareComponentFilter>> filter = null, Uri catalogPath = null,
            bool rebootConsent = false, string reportPath = null)
        {
            IsRunning = false;

            _updateCliModel = new UpdateCliModel();

            _updateCliModel.Filter = filter;
            _updateCliModel.CatalogPath = catalogPath;
            _updateCliModel.RebootConsent = rebootConsent;

            ReportPath = reportPath;
        }
        #endregion

        #region IConsoleProcess Members
        /// <summary>
        /// Operation Executor
        /// </summary>
        public void Run()
        {
            // This is set before CheckForUpdates runs, so a handler that finishes synchronously
            // and clears the flag is not overwritten, which would leave the loop below waiting
            // forever.
            IsRunning = true;

            Program.ShowWorkingIndicator();

            try
            {
                // Check for Updates
                CheckForUpdates();

                // If no callback from GetApplicableUpdates ever clears the flag, this loop does
                // not end.
                while (IsRunning)
                {
                    // Because the flag is only checked every 1250 ms, Run can return up to about
                    // 1.25 s after the flag is cleared.
                    Thread.Sleep(1250);
                }
            }
            catch (Exception ex)
            {
                // log error
                CliLog.LogDebug(ex.Message, ex);

                CliLog.LogInfo(MSG_APP_ERROR, true, true);

                // This catch does not clear IsRunning, but Run returns anyway once it has set the
                // fatal code.
                Program.ReturnCode = ReturnCodes.FatalError;
            }
        }
        #endregion


        /// <summary>
        /// is the custom catalog URl set in registry or not
        /// </summary>
        public static bool IsCatalogRegistrySettingCustom
        {
            get
            {
                // FirstOrDefault gives null for an empty array, and null is treated as not custom.
                string catalogUrlString = ((string[])Settings.General.CatalogsPath).FirstOrDefault();
                // A null first entry, or the "$TORRITIX$" marker, counts as not custom. Any other
                // value counts as custom.
                return (catalogUrlString != null && !catalogUrlString.Equals("$TORRITIX$"));
            }
        }

        #region Private Methods
        private void CheckForUpdates()
        {
            try
            {
                // The stored value is compared as text with the boot time's ToString() output, so
                // they match only while the boot time equals that text; a reboot that changes the
                // boot time lets the scan go ahead.
                string requiredRebootPending = DCUCfg.RequiredRebootPending;
                _lastSystemBootUpTime = ServiceAccessor.WindowsManagement.LastRebootTime();
                // See if a reboot is still required before checking for updates
                if (requiredRebootPending == _lastSystemBootUpTime.ToString())
                {
                    CliLog.LogInfo("Previous updates require a reboot to complete. Once the system restarts you can continue checking for more updates.", false, true);

                    Program.ReturnCode = ReturnCodes.RebootPendingError;
                    IsRunning = false;

                    return;
                }

                // Only the first busy check passes true, and the wait message is logged once;
                // later checks pass false.
                bool blockMessage = true;

                // This loop re-queries the service with no delay between calls until it reports
                // not busy.
                while (_updateCliModel.CheckIfServiceBusy(blockMessage))
                {
                    if (blockMessage)
                    {
                        blockMessage = false;
                        CliLog.LogInfo(string.Format("{0} is busy. Waiting for service to be available...", "TorritixClientManagementService"), false, true);
                    }
                }

                // TorritixClientManagement service is not busy at this point
                if (!_updateCliModel.CheckIfServiceBusy(false))
                {
                    CliLog.LogInfo("Checking for updates...", false, true);
                    bool catalogSupported = true;
                    // A caller-supplied catalog or a custom registry catalog skips the model
                    // support check, and catalogSupported stays true.
                    if (_updateCliModel.CatalogPath == null && !IsCatalogRegistrySettingCustom)
                    {
                        catalogSupported = _updateCliModel.IsTorritixCatalogSupported();
                    }

                    if (catalogSupported)
                    {
                        UpdateCliModel.CancelWaitsForService = true;
                        // The result arrives through the three callbacks, so this method returns,
                        // and Run's loop waits for one of them to clear IsRunning.
                        _updateCliModel.GetApplicableUpdates(CheckForUpdates_Complete, CheckForUpdates_Failed, DoScan_Cancellation);
                    }
                    else
                    {
                        CliLog.LogInfo("This application does not currently support your system model.", true, true);

                        // Set global error
                        Program.ReturnCode = ReturnCodes.UnsupportedModelError;

                        IsRunning = false;
                    }
                }
                else
                {
                    // The service is queried again after the wait loop; if it reports busy at this
                    // second check, the scan ends as a fatal error.
                    CliLog.LogInfo(MSG_APP_ERROR, true, true);
                    Program.ReturnCode = ReturnCodes.FatalError;
                    IsRunning = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are routed here so they get the same return codes as asynchronous
                // failures, and IsRunning is cleared.
                CheckForUpdates_Failed(ex);
            }
        }

        /// <summary>
        /// Check For Updates fail handler
        /// </summary>
        /// <param name="ex">Exception</param>
        private void CheckForUpdates_Failed(Exception ex)
        {
            // Check for inner exceptions
            if (ex.InnerException != null)
            {
                string remoteFilePath;
                // Only an exception that has an inner exception is checked for a remote download
                // failure; one without an inner exception goes straight to the fatal branch.
                if (RemoteDownloadException.IsRemoteDownloadException(ex, out remoteFilePath))
                {
                    CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);

                    // Set global error state
                    Program.ReturnCode = ReturnCodes.ScanDownloadError;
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

            // This runs on every path, so Run's loop always ends after a failure.
            IsRunning = false;
        }

        /// <summary>
        /// Check For Updates complete handler
        /// </summary>
        /// <param name="availableUpdates">GetApplicableUpdates Response object</param>
        public void CheckForUpdates_Complete(List<TorritixUpdatePackageInfo> availableUpdates)
        {
            try
            {
                // A cancellation request seen here ends with Normal rather than the cancelled code
                // that DoScan_Cancellation sets.
                if (Program.IsCancellationRequested)
                {
                    Program.ReturnCode = ReturnCodes.Normal;
                    IsRunning = false;
                    return;
                }

                // Null means the updates could not be determined, which is kept separate from an
                // empty list, the no-updates case below.
                if (availableUpdates == null)
                {
                    CliLog.LogInfo("Unable to determine updates.", true, true);

                    // Set global error
                    Program.ReturnCode = ReturnCodes.ScanUnableToDetermineUpdatesError;

                    IsRunning = false;

                    return;
                }
                
                CliLog.LogInfo("Check for updates completed", false, true);

	            if (availableUpdates.Count == 0)
	            {
                    CliLog.LogInfo("No updates available.", false, true);

		            // Set Global Error
                    Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;

                    IsRunning = false;

		            return;
	            }	
            
                // Log all available updates
	            CliLog.LogDebug("Following updates apply for system model");
                foreach (TorritixUpdatePackageInfo update in availableUpdates)
	            {
                    // These entries show the list before the FilterApplicableMode filter.
                    CliLog.LogDebug(string.Format("{0}: {1} - {2}", update.ReleaseId, update.Name, update.ComponentType.Name));
	            }

                CliLog.LogDebug(string.Format("Filter the update based on registry key FilterApplicableMode - {0}", Settings.UpdateFilter.FilterApplicableMode.ToString()));
                // Any mode other than None applies the same filter, which keeps only inventory
                // components; for example, 5 updates of which 2 are inventory leave 2. Because
                // PLINQ is used without AsOrdered, the list order may change.
                if ((Obviria.UserSettings.Configuration.Constants.FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode != Obviria.UserSettings.Configuration.Constants.FilterApplicableModes.None)
                {
                    //Logic to filter the updates based on the applicable Updatetype category registry keys.

                    // Inventory only
                    availableUpdates = availableUpdates.AsParallel().Where(c => c.IsInventoryComponent).ToList();
                }

                // This count is taken after filtering, so it can be lower than the number logged
                // above.
                CliLog.LogInfo(string.Format("Number of applicable updates for the current system configuration: {0}", availableUpdates.Count), false, true);

	            // Log all available updates
                foreach (TorritixUpdatePackageInfo updateInfo in availableUpdates)
	            {
                    CliLog.LogInfo(string.Format("{0}: {1} - {2} -- {3} -- {4}", updateInfo.ReleaseId, updateInfo.Name, updateInfo.ComponentType.Name, updateInfo.Criticality, updateInfo.Category.Value), true, true);
	            }

                // The report covers the filtered list and is written even when filtering left it
                // empty.
                if (!String.IsNullOrEmpty(ReportPath))
                {
                    // Generate HTML 
                    ReportData data = new ReportData();
                    data.GenerateReport(availableUpdates, ReportPath);
                }
              
	            // This second check catches a filter that removed everything; for example, 3
	            // updates with none of them inventory give a count of 0 and the no-updates code.
	            if (availableUpdates.Count() == 0)
	            {
		            // Set Global Error
                    CliLog.LogInfo("No updates available.", false, true);
                    Program.ReturnCode = ReturnCodes.ScanNoAvailableUpdatesError;

                    IsRunning = false;

		            return;
	            }	

                // Normal is reached only when at least one update remains after filtering.
                Program.ReturnCode = ReturnCodes.Normal;

	            }
            catch (Exception ex)
            {
                // log error
                CliLog.LogDebug(ex.Message, ex);

                // This path does not return early, so execution falls through to the flag reset
                // below.
                CliLog.LogInfo(MSG_APP_ERROR, false, true);

	            // Set Global Error 
                Program.ReturnCode = ReturnCodes.FatalError;
            }

            // Every path that reaches the end clears the flag; the early returns clear it
            // themselves.
            IsRunning = false;
        }

        #region Cancellation
        /// <summary>
        /// This is passed to GetApplicableUpdates as the cancellation callback; cancelEx is not
        /// read here.
        /// </summary>
        void DoScan_Cancellation(Exception cancelEx)
        {
            CliLog.LogInfo("The scan for updates operation was canceled.", false, true);

            Program.ReturnCode = ReturnCodes.ScanCheckForUpdatesCancelledError;

            IsRunning = false;
        }
        #endregion

        #endregion
    }
}
