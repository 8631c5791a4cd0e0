/*
 * Looks up the applicable ISV updates for the application, logs them and returns them wrapped in
 * ApplicableIsvUpdatesData. The constructor keeps no state of its own. Main runs the inherited
 * cached lookup, logs the list and the completion, and calls ReportOperationComplete before
 * returning the result.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Gets the ISV updates 
    /// </summary>
    internal class GetIsvUpdates : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetIsvUpdates));


        protected override StageWeight[] StagesToPerform
        {
            get
            {
                // Three stages are declared, but Main itself calls no EnterStage or ExitStage.
                return new[]
                {
                    new StageWeight(ProgressStage.GatheringSystemData, 1),
                    new StageWeight(ProgressStage.StartingUpdateScan, 1),
                    new StageWeight(ProgressStage.ExecutingUpdateScan, 3),
                };
            }
        }

        public GetIsvUpdates(ApplicationInfo applicationInfo, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {

        }

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // No cancellation check runs before this lookup; the token is passed in instead.
            var applicableIsvUpdates = GetIsvUpdatesWithCaching(ApplicationIdentifier, false, cancellationToken);
            LogIsvUpdatesList(applicableIsvUpdates);
            _Logger.Debug($"Completed {GetType().Name} operation");

            ReportOperationComplete();

            return new ApplicableIsvUpdatesData(applicableIsvUpdates);
        }
    }
}
