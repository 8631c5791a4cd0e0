using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Update.Operations.Domain;
using JsonSerializer = System.Runtime.Serialization.Json.DataContractJsonSerializer;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Operations;
using System.ServiceModel;
using System.Diagnostics;
using Torritix.Obviria.Logger;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.Xml;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.XmlModels;
using System.ServiceModel.Channels;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.UserSettings.Configuration;
using System.ServiceModel.Description;
using ConfigCollection = Torritix.Obviria.ServiceShell.Configuration.ServiceCfg;

namespace Torritix.Obviria.Update
{
    /// <summary>
    /// A single service instance serves every client, so the operation container and plugin manager
    /// are shared, and the ThrowIf guards are what keep callers from overlapping work.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public sealed class Update : IUpdate, IDisposable
    {
        /// <summary>
        /// Global plugins are loaded once per service instance and handed to the update operations
        /// that need them.
        /// </summary>
        private readonly PluginManager _GlobalPluginManager;
        private readonly Task _GlobalPluginLoadTask;
        private readonly OperationContainer _OperationContainer;
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Update));

        public Update()
        {
            _GlobalPluginManager = new PluginManager(PluginGroup.Global);
            // Loading starts here without being awaited; operations started before it finishes get
            // a manager whose plugins may still be loading.
            _GlobalPluginLoadTask = _GlobalPluginManager.LoadAsync(System.Threading.CancellationToken.None);
            _OperationContainer = new OperationContainer();
        }

        #region IUpdate members

        /// <summary>
        /// This method is called to dispose all loaded global Update plugins prior to the Update module being disposed
        /// </summary>
        public void Dispose()
        {
            // Unloading waits for the load task to finish first, so it never runs against a
            // half-loaded set; Wait blocks disposal until both are done.
            _GlobalPluginLoadTask.ContinueWith(tsk => _GlobalPluginManager.UnloadAsync(ModuleUnloadReason.None, System.Threading.CancellationToken.None)).Unwrap().Wait();
        }

        /// <summary>
        /// This method is used to get the activity log stream for a specific 
        /// application and date range.
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="timeRange">The date range for which to get activity log data</param>
        /// <returns>XML stream representing data used to display activity log window</returns>
        public Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language, LogFormat logFormat = LogFormat.MFormat, PackageType packageType = PackageType.Snapshot)
        {
            // Every client entry point sends the one-time telemetry events before doing its work,
            // so whichever call a client makes first triggers them.
            ThrowIfOperationRunning();
            _Logger.Debug("Getting activity log. " +
                            string.Format("application name = '{0}', time range = '{1} - {2}', ",
                                applicationInfo.Name, timeRange.From, timeRange.To) +
                                string.Format("language = '{0}', log format = '{1}', package type = '{2}'",
                                language.Name, logFormat, packageType));

            _Logger.ActivityNormal(applicationInfo.Name, "Getting activity log...", caller: "GetActivityLog");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            var pathName = ServiceCfg.ApplicationData.ActivityLogPathName;
            var activityLog = new ActivityLog();
            return activityLog.ActivityLogGetStream(pathName, applicationInfo.Name, timeRange, language, logFormat, packageType);
        }

        /// <summary>
        /// This method is used to get the applicable inventory collector output stream.
        /// </summary>
        /// <returns>Data stream for inventory data meeting the specified settings.</returns>
        public Guid GetInventoryData(ApplicationInfo applicationInfo)
        {
            const string CALLER = "GetInventoryData";
            ThrowIfOperationRunning();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug("Getting inventory data...");
            _Logger.ActivityNormal(applicationInfo.Name, "Getting inventory data...", caller: CALLER);
            return _OperationContainer.Start(new GetInventoryDataOperation(applicationInfo, null, CALLER));
        }

        /// <summary>
        /// This method is used by a client to get the update history stream.
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <returns>XML stream representing data used to display update history window</returns>
        public Stream GetUpdateHistory(ApplicationInfo applicationInfo)
        {
            const string CALLER = "GetUpdateHistory";
            ThrowIfOperationRunning();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug($"Getting update history. application name = '{applicationInfo.Name}'");
            _Logger.ActivityNormal(applicationInfo.Name, "Getting update history...", caller: CALLER);

            var pathName = ServiceCfg.ApplicationData.ActivityLogPathName;
            var activityLog = new ActivityLog();
            return activityLog.UpdateHistoryGetStream(pathName, applicationInfo.Name);
        }

        /// <summary>
        /// This method is used to get the date/time of the last update check initiated by the client application
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <returns>The date/time of the last update check initiated by the client application</returns>
        public DateTime GetLastCheck(ApplicationInfo applicationInfo)
        {
            const string CALLER = "GetLastCheck";
            ThrowIfOperationRunning();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo);
            _Logger.Debug($"Checking last update...");
            _Logger.ActivityNormal(applicationInfo.Name, "Checking last update...", caller: CALLER);

            var result = DateTime.MinValue;
            try
            {
                // The log is read with a tolerant reader so a partly written or damaged activity
                // log can still be queried.
                var query =
                    from n in XDocument.Load(TolerantXmlTextReader.Create(ServiceCfg.ApplicationData.ActivityLogPathName)).Descendants("LogEntry")
                    where n.Element("level").Value.Equals("Normal")
                    where n.Element("appname").Value.StartsWith(applicationInfo.Name)
                    where n.Element("message").Value.Equals("Checking for updates")
                    select n.Descendants("timestamp");
               

                // Last().Last() takes the final timestamp of the final matching entry, which is
                // the newest check as long as entries are appended in time order.
                if (query.Any())
                    result = DateTime.Parse(query.Last().Last().Value);
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message);
                _Logger.ActivityNormal(applicationInfo.Name, $"No entry found for Application Name: { applicationInfo.Name }", caller: CALLER);
            }

            _Logger.Debug("Last update check time: " + result.ToString());
            _Logger.ActivityNormal(applicationInfo.Name, $"Last update check time: {result}", caller: CALLER);

            return result;
        }

        /// <summary>
        /// This method is used by a client to get the update packages for all upgradeable software currently installed
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="filter">Update filter expression</param>
        /// <param name="catalogLocation">URL to the catalog XML cab file</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            ThrowIfOperationRunning();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new GetPdkUpdates(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        /// No busy or reboot check is done here, so this call can start while another operation is
        /// running, and the container decides what happens.
        /// </summary>
        public Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new GetPrescribedUpdates(applicationInfo, proxyInfo));
        }

        /// <summary>
        /// This method is used to get the available updates for all upgradeable software installed
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="filter">Update filter expression</param>
        /// <param name="catalogLocation">URL to the catalog XML cab file</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            ThrowIfOperationRunning();
            // Calls with no reboot consent argument always get RebootPendingException while a
            // reboot is pending.
            ThrowIfRebootPending();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new GetUpdatesIncludingIsvIgnore(_GlobalPluginManager, applicationInfo, catalogLocation, filter, proxyInfo));
        }

        /// <summary>
        /// This method is used to get the ISV drivers available to be locked and installed
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending();
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new GetIsvUpdates(applicationInfo, proxyInfo));
        }

        /// <summary>
        /// This method is used to start the process of downloading updates for client app
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="updateComponents">Collection of components to be updated</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid DownloadUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            // Downloads skip the busy check, unlike ApplyUpdates.
            _Logger.ActivityNormal(applicationInfo.Name, "Downloading updates...", caller: "DownloadUpdates");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new DownloadOperation(applicationInfo, updateComponents, proxyInfo));

        }

        /// <summary>
        /// This method is used to start the process of applying updates for client app
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="updateComponents">Collection of components to apply as updates.</param>
        /// <param name="rebootConsent">Whether client is consenting to allow reboot or not</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <param name="extendedParameters">optional parameters for update packages</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid ApplyUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null)
        {
            _Logger.ActivityNormal(applicationInfo.Name, $"Applying updates with reboot consent = {rebootConsent}...", caller: "ApplyUpdates");
            ThrowIfOperationRunning();
            // With consent the caller gets WaitingForRebootException, without it
            // RebootPendingException, so clients can tell the two states apart.
            ThrowIfRebootPending(rebootConsent);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new ApplyUpdateOperation(applicationInfo, updateComponents, _GlobalPluginManager, rebootConsent, proxyInfo, extendedParameters));
        }

        /// <summary>
        /// This method is used to start the process of applying driver restore for client app
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="rebootConsent">Whether client is consenting to allow reboot or not</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, proxyInfo, cabFilePath));
        }

        /// <summary>
        /// This method is used to start the process of applying driver restore for client app
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="rebootConsent">Whether client is consenting to allow reboot or not</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <param name="cabFilePath">Path to local ADR cab file</param>
        /// <param name="extendedParameters">optional parameters for DUPs</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent = false, ProxyInfo proxyInfo = null, Uri cabFilePath = null, Dictionary<string, object> extendedParameters = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new AdrOperation(applicationInfo, rebootConsent, extendedParameters, proxyInfo, cabFilePath));
        }
        /// <summary>
        /// This method is used to start the process of applying updates for client app
        /// </summary>
        /// <param name="applicationInfo">The application info</param>
        /// <param name="updateComponents">Collection of components to apply as updates.</param>
        /// <param name="rebootConsent">Whether client is consenting to allow reboot or not</param>
        /// <param name="proxyInfo">Provider proxy configuration</param>
        /// <returns>Guid to uniquely identify the operation that is processing the request</returns>
        public Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents, bool rebootConsent = false, ProxyInfo proxyInfo = null)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending(rebootConsent);
            _Logger.ActivityNormal(applicationInfo.Name, "Applying and locking ISV updates...", caller: "ApplyAndLockISVUpdates");
            CheckAndSendOneTimeEventsIfNeeded(applicationInfo, proxyInfo);
            return _OperationContainer.Start(new ApplyIsvUpdateOperation(applicationInfo, updateComponents, proxyInfo));
        }

        public PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo)
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending();
            _Logger.ActivityNormal(applicationInfo.Name, "Get pending install updates", caller: "GetPendingInstallUpdates");
            _Logger.Info("Get pending install updates");
            // The persisted list may be null; the count below falls back to 0 in that case, and
            // null is returned unchanged.
            var updates = PersistentPendingInstallUpdate.Get();
            _Logger.ActivityNormal(applicationInfo.Name, $"found [{updates?.PendingInstallUpdates.Count ?? 0}] updates", caller: "GetPendingInstallUpdates");
            _Logger.Info($"found [{updates?.PendingInstallUpdates.Count ?? 0}] updates");

            return updates;
        }

        /// <summary>
        /// This method is used to start the process of Get ISV Locks
        /// </summary>
        /// <returns>List of ISVComponents matching Isv Locks</returns>
        public List<ISVComponent> GetISVLocks()
        {
            ThrowIfOperationRunning();
            ThrowIfRebootPending();
            _Logger.Info($"Get ISV Locks [{IgnoreList.IsvLocks.ToListString(", ")}");
            return IgnoreList.IsvLocks;
        }

        /// <summary>
        /// This method is used to start the process of unlocking a specific Isv Id
        /// </summary>
        public void UnlockISVComponent(ISVComponent isvComponent)
        {
            ThrowIfOperationRunning();
            if (isvComponent == null)
            {
                throw new ArgumentNullException(nameof(isvComponent));
            }
            _Logger.Info($"Unlock ISV Component [{isvComponent.Description}-{isvComponent.Id}]");
            IgnoreList.RemoveIsvLock(isvComponent.Id);
        }

        /// <summary>
        /// This method is used to start the process of unlocking all Isv Ids
        /// </summary>
        public void UnlockAllISVComponents()
        {
            // No busy check is done here, so all locks can be cleared while an operation is
            // running.
            _Logger.Info($"Unlock all ISV Locks");
            IgnoreList.RemoveAllIsvLocks();
        }

        ///<summary>
        ///Check whether Torritix Catalog URL is reachable and valid via Internet onlink.
        ///</summary>
        ///<returns>GUID associated with catalog check</returns>
        public Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo)
        {
            ThrowIfOperationRunning();
            _Logger.Info("Checking for Torritix Catalog Support.");
            return _OperationContainer.Start(new IsTorritixCatalogSupported(applicationInfo, proxyInfo));
        }

        /// <summary>
        /// This method is used by a client to determine the progress of the current update operation
        /// </summary>
        /// <returns>The current operation progress</returns>
        public OperationProgress GetCurrentOperationProgress() => _OperationContainer.GetProgress();

        /// <summary>
        /// This method is used by client to get the request key of any operation that is in progress
        /// </summary>
        /// <returns>The current operation request</returns>
        public OperationRequest GetCurrentOperationRequest() => _OperationContainer.GetRequest();

        /// <summary>
        /// This method is used by a client to check if an update operation has been completed
        /// </summary>
        /// <param name="operationId">Operation Id for waiting</param>
        /// <returns>The final operation result</returns>
        public OperationResult GetOperationResult(Guid operationId) => _OperationContainer.GetResult(operationId);

        /// <summary>
        /// This method is to cancel pending or running operation
        /// </summary>
        public void CancelCurrentOperation(ApplicationInfo applicationInfo)
        {
            _Logger.Info($"Operation cancelled by {applicationInfo.Name}");
            _Logger.ActivityNormal(applicationInfo.Name, "Operation cancelled", caller: "CancelCurrentOperation");
            _OperationContainer.Cancel(applicationInfo.Name);
        }

        #endregion
        #region Private Members

        /// <summary>
        /// CallerMemberName fills in the public method's name, so the message names the API the
        /// client actually called.
        /// </summary>
        private void ThrowIfOperationRunning([CallerMemberName]string methodName = null)
        {
            if (_OperationContainer.IsCompleted == false)
            {
                _Logger.Warn($"Unable to execute method '{methodName}' while an update operation is running");
                throw new ServiceBusyException($"Unable to execute method '{methodName}' while an update operation is running");
            }
        }

        /// <summary>
        /// rebootConsent only chooses which exception is thrown; it never lets the call continue
        /// while a reboot is required.
        /// </summary>
        private void ThrowIfRebootPending(bool rebootConsent = false, [CallerMemberName] string methodName = null)
        {
            if (_OperationContainer.IsRebootRequired == true)
            {
                if (rebootConsent)
                {
                    _Logger.Warn($"Unable to execute method '{methodName}' while waiting for reboot");
                    throw new WaitingForRebootException($"Unable to execute method '{methodName}' while waiting for reboot");
                }
                _Logger.Warn($"Unable to execute method '{methodName}' while there is a pending reboot");
                throw new RebootPendingException($"Unable to execute method '{methodName}' while there is a pending reboot");
            }
        }
        #endregion
        #region Telemetry methods

        private static void CheckAndSendOneTimeEventsIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            // Comparing with true also covers a consent value that is false or unset, and no
            // telemetry is sent in either case.
            if (applicationInfo.TelemetryConsent != true)
                return;

            CheckAndSendApplicationOneTimePingIfNeeded(applicationInfo, proxyInfo);
            CheckAndSendRingIdIfNeeded(applicationInfo, proxyInfo);
        }

        private static void CheckAndSendRingIdIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            var currentRingId = ConfigCollection.Eventing.RingId;
            // A ring id of zero or more means one was already assigned, so the event is sent only
            // once.
            if (currentRingId >= 0)
                return;
            var delay = ConfigCollection.Settings.InstallDelayInDays;
            if (delay < 0)
                return;
            // A zero install delay gives ring 0 and any positive delay gives ring 1; a negative
            // delay leaves the ring unassigned, and it is checked again on the next call.
            currentRingId = delay == 0 ? 0 : 1;
            // The ring id is stored before the event is sent, so if sending fails the event is not
            // retried on later calls.
            ConfigCollection.Eventing.RingId = currentRingId;
            var holdingDirectory = Settings.General.TelemetryHoldingDirectory;
            var uri = new Uri("https://tm-sdk.platinumai.net");
            var autoSelectedWebProxy = ProxySelector.GetAutoSelectedWebProxy(uri, proxyInfo);

            using (var eventing = new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, holdingDirectory, autoSelectedWebProxy, true, 60))
            {
                eventing.SendRingIdAssignedEvent(currentRingId.ToString());
            }
            _Logger.Info($"Ring ID {currentRingId} assigned.");
        }

        private static void CheckAndSendApplicationOneTimePingIfNeeded(ApplicationInfo applicationInfo, ProxyInfo proxyInfo = null)
        {
            var clientAppsJsonString = ConfigCollection.Eventing.ClientApps;

            var appList = new List<ApplicationInfo>();
            if (!string.IsNullOrWhiteSpace(clientAppsJsonString))
            {
                appList = DeserializeApplicationInfoList(clientAppsJsonString);
            }

            // Contains uses ApplicationInfo's equality, so what counts as an already known client
            // depends on how that type defines Equals.
            if (appList.Contains(applicationInfo))
                return;
            appList.Add(applicationInfo);
            // The client is recorded before the ping is sent; a failed send is not retried for the
            // same client.
            ConfigCollection.Eventing.ClientApps = SerializeApplicationInfoList(appList);

                var holdingDirectory = Settings.General.TelemetryHoldingDirectory;
                var uri = new Uri("https://tm-sdk.platinumai.net");
                var autoSelectedWebProxy = ProxySelector.GetAutoSelectedWebProxy(uri, proxyInfo);

            using (var eventing = new PlatinumEventing(applicationInfo.Name, applicationInfo.Version, holdingDirectory, autoSelectedWebProxy, true, 60))
            {
                eventing.SendApplicationOneTimePing();
            }

            _Logger.Info($"New client detected: {applicationInfo.Name} {applicationInfo.Version}");
        }

        private static string SerializeApplicationInfoList(List<ApplicationInfo> applicationInfoList)
        {
            using (var stream = new MemoryStream())
            {
                var serializer = new JsonSerializer(typeof(List<ApplicationInfo>));
                serializer.WriteObject(stream, applicationInfoList);
                var byteArray = stream.ToArray();
                // This writes UTF-8 text, while deserialization encodes the string as UTF-16; the
                // DataContract JSON reader detects the encoding itself.
                return Encoding.UTF8.GetString(byteArray, 0, byteArray.Length);
            }
        }

        private static List<ApplicationInfo> DeserializeApplicationInfoList(string jsonString)
        {
            using (var stream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                var deserializer = new JsonSerializer(typeof(List<ApplicationInfo>));
                return (List<ApplicationInfo>)deserializer.ReadObject(stream);
            }
        }

        #endregion
    }
}
