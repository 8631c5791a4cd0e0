/*
 * Downloads a caller-supplied list of update packages and wraps the per-package download results
 * in an UpdatesDownloadResult. The constructor only stores the list. Main checks for cancellation,
 * runs the inherited Download call between EnterStage and ExitStage for the one declared stage,
 * then reports completion before returning.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;

namespace Torritix.Obviria.Update.Operations
{
    internal class DownloadOperation : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(DownloadOperation));
        private readonly List<TorritixUpdatePackageInfo> _UpdateComponents;

        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // Only one stage is declared, so the DownloadingUpdates stage that Main enters
                // carries the whole weight.
                return new[]
                {
                    new StageWeight(ProgressStage.DownloadingUpdates, 100),
                };
            }
        }

        public DownloadOperation(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, ProxyInfo proxyInfo = null, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            // The list is stored as given, with no null check, so a null list reaches Download
            // unchanged.
            _UpdateComponents = updateComponents;
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // Cancellation is checked here, before the stage starts; after that the token is only
            // handed to Download.
            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.DownloadingUpdates, "Downloading Updates");
            var updateDownloadResults = Download(_UpdateComponents, cancellationToken);
            ExitStage(ProgressStage.DownloadingUpdates);

            var downloadResult = new UpdatesDownloadResult(updateDownloadResults);

            ReportOperationComplete();

            return downloadResult;
        }
    }
}
