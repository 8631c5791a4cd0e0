/*
 * Declares the WCF contract that clients call on the update service. Each OperationContract member
 * is one service operation, and its parameter and return types must be serializable by WCF. Calls
 * that return a Guid have their outcome fetched later by that id. The rest hand back their answer,
 * a Stream or nothing directly.
 */
namespace Torritix.Obviria.Update
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.ServiceModel;

    using Serialize.Linq.Nodes;

    /// <summary>
    /// The update service ("Update.Principal" module). A method that returns a Guid starts an
    /// operation: its progress is read with GetCurrentOperationProgress, its result with
    /// GetOperationResult, and CancelCurrentOperation cancels it. Only one operation runs at a
    /// time; the others fault with ServiceBusyException (or RebootPendingException,
    /// WaitingForRebootException) in the ExceptionDetail.
    /// </summary>
    [ServiceContract]
    public interface IUpdate
    {
        [OperationContract]
        Stream GetActivityLog(ApplicationInfo applicationInfo, TimeRange timeRange, Language language, LogFormat logFormat, PackageType packageType);

        [OperationContract]
        Guid GetInventoryData(ApplicationInfo applicationInfo);

        [OperationContract]
        Stream GetUpdateHistory(ApplicationInfo applicationInfo);

        [OperationContract]
        DateTime GetLastCheck(ApplicationInfo applicationInfo);

        /// <summary>
        /// filter is a Serialize.Linq ExpressionNode, an expression tree in serializable form,
        /// which lets a client send a filter over WCF where a delegate could not travel.
        /// </summary>
        [OperationContract]
        Guid GetApplicableUpdatesData(ApplicationInfo applicationInfo, ExpressionNode filter, ProxyInfo proxyInfo, Uri catalogLocation);

        [OperationContract]
        Guid GetMandatoryUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);

        [OperationContract]
        Guid GetApplicableUpdatesIncludeIsvIgnoreData(ApplicationInfo applicationInfo, ExpressionNode filter, ProxyInfo proxyInfo, Uri catalogLocation);

        [OperationContract]
        Guid GetApplicableISVUpdatesData(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);

        [OperationContract]
        Guid DownloadUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyInfo, Uri catalogLocation);

        /// <summary>
        /// extendedParameters holds values typed object, so each value's runtime type must be one
        /// the contract's serializer knows, or the call fails to serialize.
        /// </summary>
        [OperationContract]
        Guid ApplyUpdates(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, bool rebootConsent, ProxyInfo proxyInfo, Uri catalogLocation, Dictionary<string, object> extendedParameters);

        [OperationContract]
        Guid ApplyDriverRestore(ApplicationInfo applicationInfo, bool rebootConsent, ProxyInfo proxyInfo, Uri cabFilePath);

        /// <summary>
        /// Matches ApplyDriverRestore plus extendedParameters; WCF contracts do not accept two
        /// operations of one name without an explicit Name.
        /// </summary>
        [OperationContract]
        Guid ApplyDriverRestoreExtParams(ApplicationInfo applicationInfo, bool rebootConsent, ProxyInfo proxyInfo, Uri cabFilePath, Dictionary<string, object> extendedParameters);

        [OperationContract]
        Guid ApplyAndLockISVUpdates(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents, bool rebootConsent, ProxyInfo proxyInfo);

        /// <summary>
        /// Returns its data directly instead of an id, so it starts no tracked operation.
        /// </summary>
        [OperationContract]
        PendingInstallUpdatesData GetPendingInstallUpdates(ApplicationInfo applicationInfo);

        [OperationContract]
        List<ISVComponent> GetISVLocks();

        [OperationContract]
        void UnlockISVComponent(ISVComponent isvComponent);

        [OperationContract]
        void UnlockAllISVComponents();

        /// <summary>
        /// This check also returns an operation id, so its answer comes from GetOperationResult
        /// rather than from the call.
        /// </summary>
        [OperationContract]
        Guid IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo);

        /// <summary>
        /// The current (or last) operation's progress; null when none was started.
        /// </summary>
        [OperationContract]
        OperationProgress GetCurrentOperationProgress();

        [OperationContract]
        OperationRequest GetCurrentOperationRequest();

        /// <summary>
        /// operationId is a Guid returned by one of the starting calls above.
        /// </summary>
        [OperationContract]
        OperationResult GetOperationResult(Guid operationId);

        /// <summary>
        /// Takes no operation id, so it can only target the operation currently running.
        /// </summary>
        [OperationContract]
        void CancelCurrentOperation(ApplicationInfo applicationInfo);
    }
}
