/*
 * Asks the inherited IsSystemIdInIndexCatalog check for a yes-or-no answer and returns it wrapped
 * in an IsTorritixCatalogSupportedResult, after reporting completion.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
    internal class IsTorritixCatalogSupported : UpdateOperation
    {
        public IsTorritixCatalogSupported(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
        : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {

        }

		/// <summary>
		/// Two stages are declared, but Main itself enters neither of them.
		/// </summary>
		protected override StageWeight[] StagesToPerform
		{
			get
			{
				return new[]
				{
					new StageWeight(ProgressStage.StartingUpdateScan, 1),
					new StageWeight(ProgressStage.DownloadingUpdates, 3),
				};
			}
		}

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // Main makes no cancellation check and enters no stage here; the token is only passed
            // on to the check.
            var isTorritixCatalogSupportedResult = new IsTorritixCatalogSupportedResult(IsSystemIdInIndexCatalog(cancellationToken));

            ReportOperationComplete();

            return isTorritixCatalogSupportedResult;
        }
    }
}
