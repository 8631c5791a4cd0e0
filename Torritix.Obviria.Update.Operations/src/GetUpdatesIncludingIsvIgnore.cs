/*
 * Gets the applicable PDK updates for a given catalog through the inherited cached lookup, narrows
 * them with a serialized expression filter, and returns the rest as ApplicableUpdatesData. The
 * constructor only stores the plugin manager, the catalog URI and the filter. Main uses all three
 * in one pass: it runs the cached lookup, applies the filter, logs the count before and after
 * filtering and the final list, then reports completion.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.ServiceShell.Proxy;

namespace Torritix.Obviria.Update.Operations
{
	internal class GetUpdatesIncludingIsvIgnore : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetUpdatesIncludingIsvIgnore));
		private readonly PluginManager _GlobalPluginManager;
        private readonly Uri _CatalogUri;
		/// <summary>
		/// A Serialize.Linq ExpressionNode, which Main hands to Applicability.ApplyFilter.
		/// </summary>
		private readonly ExpressionNode _Filter;

		protected override StageWeight[] StagesToPerform
        {
            get
            {
                return new[]
                {
                    new StageWeight(ProgressStage.GatheringSystemData, 1),
                    new StageWeight(ProgressStage.StartingUpdateScan, 1),
                    new StageWeight(ProgressStage.ExecutingUpdateScan, 3),
                };
            }
        }

		public GetUpdatesIncludingIsvIgnore(PluginManager globalPluginManager, ApplicationInfo applicationInfo, Uri catalogUri, ExpressionNode filter, ProxyInfo proxyInfo,
											[CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _CatalogUri = catalogUri;
			_Filter = filter;
			_GlobalPluginManager = globalPluginManager;
		}

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The lookup is requested as UpdateOperationType.GetPdkUpdatesIgnoreCustomLists and
            // uses the stored plugin manager and catalog URI.
            var applicableUpdates = GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdatesIgnoreCustomLists, ApplicationIdentifier, _GlobalPluginManager, _CatalogUri, false, cancellationToken);
            _Logger.Info($"Applicable updates: [{applicableUpdates.Count}]");

            // applicableUpdates is replaced by the filtered list, so both the logged list and the
            // returned data hold only updates that passed _Filter. The counts logged before and
            // after show how many were dropped: for example, 12 and then 9 means the filter
            // removed 3.
            applicableUpdates = Applicability.ApplyFilter(applicableUpdates, _Filter);
            _Logger.Info($"Updates after applying filter: [{applicableUpdates.Count}]");

            LogPdkUpdatesList(applicableUpdates);
            _Logger.Debug($"Completed {GetType().Name} operation");

            ReportOperationComplete();

            return new ApplicableUpdatesData(applicableUpdates);
        }
	}
}
