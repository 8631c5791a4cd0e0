/*
 * Fetches the prescribed update list for the application, logs it and returns it wrapped in
 * ApplicableUpdatesData. Main makes one lookup, logs the list and the completion, then calls
 * ReportOperationComplete before returning the wrapped list.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Determines the prescribed updates list.
    /// </summary>
    internal class GetPrescribedUpdates : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPrescribedUpdates));

        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // Two stages are weighted 1 and 3, but Main itself enters neither of them.
                return new[]
                {
                    new StageWeight(ProgressStage.StartingUpdateScan, 1),
                    new StageWeight(ProgressStage.ExecutingUpdateScan, 3),
                };
            }
        }

        public GetPrescribedUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // ApplyUpdateOperation calls this same inherited method with true as the second
            // argument, but this call passes false.
            var applicableUpdates = this.GetPrescribedUpdates(ApplicationIdentifier, false, cancellationToken);
            LogPdkUpdatesList(applicableUpdates);
            _Logger.Debug($"Completed {GetType().Name} operation");
            var updateData = new ApplicableUpdatesData(applicableUpdates);

            ReportOperationComplete();

            return updateData;
        }
    }
}
