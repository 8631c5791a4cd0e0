/*
 * Wraps one channel to the service's update module for one application, and sends that
 * application's info with each call that takes it. Each operation method asks the service to start
 * the operation and gets back its id. It then polls the service's current progress every 250 ms
 * until that operation ends, hands each snapshot to the caller's progress, and finally fetches the
 * stored result. Canceling the token does not abandon the wait: the service is asked to cancel and
 * the task ends only once the service reports the end. An instance owns its channel and must be
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Serialize.Linq.Extensions;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.UpdateClient
{
    /// <summary>
    /// Client of the service's update module ("Update.Principal") for one application. Each
    /// *Async method starts an operation on the service, reports its progress until it ends, and
    /// returns its result. A canceled operation ends in UpdateOperationCancellationException; a
    /// service fault reaches the caller as the FaultException&lt;ExceptionDetail&gt; WCF raises.
    /// </summary>
    public sealed class UpdateClient : IDisposable
    {
        private const string MODULE_NAME = "Update.Principal";
        /// <summary>
        /// Each pass of the poll loop reports a snapshot and then waits this long, so an operation
        /// lasting 2 s is reported about eight or nine times.
        /// </summary>
        private static readonly TimeSpan _PollInterval = TimeSpan.FromMilliseconds(250);

        private readonly ApplicationInfo _ApplicationInfo;
        private readonly IUpdate _Update;
        /// <summary>
        /// Create returns this together with the proxy it places in _Update, and it is the only
        /// thing Dispose releases.
        /// </summary>
        private readonly IDisposable _Channel;

        public UpdateClient(ApplicationInfo applicationInfo)
        {
            _ApplicationInfo = applicationInfo;
            // The factory for the module comes from the shared pool, and the proxy comes back
            // through the out parameter.
            _Channel = ServiceFactoryPool.Get(MODULE_NAME).Create(out _Update);
        }

        public void Dispose()
        {
            _Channel.Dispose();
        }

        public DateTime GetLastCheck()
        {
            return _Update.GetLastCheck(_ApplicationInfo);
        }

        public Stream GetActivityLog(TimeRange timeRange, Language language, LogFormat logFormat, PackageType packageType)
        {
            return _Update.GetActivityLog(_ApplicationInfo, timeRange, language, logFormat, packageType);
        }

        /// <summary>
        /// The current (or last) operation's progress; null when the service has run none.
        /// </summary>
        public OperationProgress GetCurrentOperationProgress()
        {
            return _Update.GetCurrentOperationProgress();
        }

        /// <summary>
        /// These three calls do not send the application's info, so they see the service's current
        /// or stored operation whoever started it.
        /// </summary>
        public OperationRequest GetCurrentOperationRequest()
        {
            return _Update.GetCurrentOperationRequest();
        }

        public OperationResult GetOperationResult(Guid operationId)
        {
            return _Update.GetOperationResult(operationId);
        }

        public void CancelCurrentOperation()
        {
            _Update.CancelCurrentOperation(_ApplicationInfo);
        }

        /// <summary>
        /// The predicate is turned into a serializable expression node (Serialize.Linq) so it can
        /// be sent to the service; a null filter is sent as null.
        /// </summary>
        public Task<ApplicableUpdatesData> GetApplicableUpdatesDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress,
            Expression<Predicate<SoftwareComponentFilter>> filter = null, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            return RunAsync<ApplicableUpdatesData>(() => _Update.GetApplicableUpdatesData(_ApplicationInfo, filter?.ToExpressionNode(), proxyInfo, catalogLocation),
                progress, cancellationToken);
        }

        public Task<UpdatesDownloadResult> DownloadUpdatesAsync(List<TorritixUpdatePackageInfo> updateComponents, CancellationToken cancellationToken,
            IProgress<OperationProgress> progress, ProxyInfo proxyInfo = null, Uri catalogLocation = null)
        {
            return RunAsync<UpdatesDownloadResult>(() => _Update.DownloadUpdates(_ApplicationInfo, updateComponents, proxyInfo, catalogLocation),
                progress, cancellationToken);
        }

        public Task<UpdatesApplyResult> ApplyUpdatesAsync(List<TorritixUpdatePackageInfo> updateComponents, CancellationToken cancellationToken, bool rebootConsent,
            IProgress<OperationProgress> progress, ProxyInfo proxyInfo = null, Uri catalogLocation = null, Dictionary<string, object> extendedParameters = null)
        {
            return RunAsync<UpdatesApplyResult>(() => _Update.ApplyUpdates(_ApplicationInfo, updateComponents, rebootConsent, proxyInfo, catalogLocation, extendedParameters),
                progress, cancellationToken);
        }

        public Task<DriverRestoreApplyResult> ApplyDriverRestoreAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress, bool rebootConsent,
            ProxyInfo proxyInfo = null, Uri cabFilePath = null)
        {
            return RunAsync<DriverRestoreApplyResult>(() => _Update.ApplyDriverRestore(_ApplicationInfo, rebootConsent, proxyInfo, cabFilePath),
                progress, cancellationToken);
        }

        public Task<DriverRestoreApplyResult> ApplyDriverRestoreExtParamsAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress, bool rebootConsent,
            ProxyInfo proxyInfo, Uri cabFilePath, Dictionary<string, object> extendedParameters)
        {
            return RunAsync<DriverRestoreApplyResult>(() => _Update.ApplyDriverRestoreExtParams(_ApplicationInfo, rebootConsent, proxyInfo, cabFilePath, extendedParameters),
                progress, cancellationToken);
        }

        public Task<InventoryData> GetInventoryDataAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress)
        {
            return RunAsync<InventoryData>(() => _Update.GetInventoryData(_ApplicationInfo), progress, cancellationToken);
        }

        public Task<IsTorritixCatalogSupportedResult> IsTorritixCatalogSupportedAsync(CancellationToken cancellationToken, IProgress<OperationProgress> progress)
        {
            return RunAsync<IsTorritixCatalogSupportedResult>(() => _Update.IsTorritixCatalogSupported(_ApplicationInfo, null), progress, cancellationToken);
        }

        /// <summary>
        /// Follows the operation that is running now, whoever started it, and returns its result;
        /// null when the service has run none.
        /// </summary>
        public async Task<T> MonitorCurrentOperationProgressAsync<T>(IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where T : OperationResult
        {
            OperationProgress current = _Update.GetCurrentOperationProgress();
            // Progress is read once here, and a null snapshot returns null without polling. T must
            // match the running operation's result type, or the final cast in MonitorAsync throws
            // InvalidCastException.
            return current == null ? null : await MonitorAsync<T>(current.OperationId, progress, cancellationToken).ConfigureAwait(false);
        }

        private async Task<T> RunAsync<T>(Func<Guid> start, IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where T : OperationResult
        {
            // start() runs inside this async method, so a fault raised while starting the
            // operation reaches the caller when the task is awaited, not when the *Async method is
            // called.
            return await MonitorAsync<T>(start(), progress, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Polls the operation's progress until it ends. When the token is canceled, the service is
        /// asked once to cancel and the operation is followed until the service reports its end.
        /// </summary>
        private async Task<T> MonitorAsync<T>(Guid operationId, IProgress<OperationProgress> progress, CancellationToken cancellationToken)
            where T : OperationResult
        {
            // The loop keeps polling after the token is canceled, and this flag keeps the cancel
            // request from being sent again on each later pass.
            bool isCancelSent = false;
            OperationProgress current;
            while (true)
            {
                // The token is checked only here, and the delay below does not observe it. A
                // cancel is therefore acted on at the next pass, at most one interval later.
                if (cancellationToken.IsCancellationRequested && !isCancelSent)
                {
                    isCancelSent = true;
                    // The request names the application, not operationId. The loop then goes on
                    // polling until the service reports that the operation ended.
                    _Update.CancelCurrentOperation(_ApplicationInfo);
                }

                current = _Update.GetCurrentOperationProgress();
                // A null or foreign snapshot means this operation is no longer current. Clearing
                // current makes both checks after the loop skip, so the stored result alone
                // decides the outcome.
                if (current == null || current.OperationId != operationId)
                {
                    // Another operation has started, so this one has ended.
                    current = null;
                    break;
                }

                // Progress is optional. The final, completed snapshot is still reported before the
                // loop exits.
                progress?.Report(current);
                if (current.IsCompleted)
                {
                    break;
                }

                await Task.Delay(_PollInterval).ConfigureAwait(false);
            }

            // A fault that ends an operation whose cancellation was requested counts as a cancel.
            // For example, IsFaulted and IsCancellationRequested both true raise
            // UpdateOperationCancellationException, not the fault's message. This applies only
            // when the operation was seen to end while still current.
            if (current != null && (current.IsCanceled || (current.IsFaulted && current.IsCancellationRequested)))
            {
                throw new UpdateOperationCancellationException($"The '{current.InvocationName}' operation was canceled");
            }

            // The result of a faulted operation is its fault, which the service raises here.
            OperationResult result = _Update.GetOperationResult(operationId);
            // A faulted operation that left no result becomes an UpdateOperationException carrying
            // the message from the last snapshot.
            if (result == null && current != null && current.IsFaulted)
            {
                throw new UpdateOperationException(current.ExceptionMessage);
            }

            // A null result is returned as null. A result of another type makes this cast throw
            // InvalidCastException.
            return (T)result;
        }
    }
}
