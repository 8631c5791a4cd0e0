/*
 * Builds the list of applicable updates for the requesting application. It runs a cached scan
 * against the catalog and then narrows the result in a fixed order: downloaded files of updates no
 * longer in the list are deleted, Applicability.RemoveIsvLocks is applied, and the caller's filter
 * expression is applied last. The list is logged after each step and returned as
 * ApplicableUpdatesData after completion is reported.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Serialize.Linq.Nodes;

namespace Torritix.Obviria.Update.Operations
{
    /// <summary>
    /// Get the list of applicable updates.
    /// </summary>
    internal class GetPdkUpdates : UpdateOperation
    {
        #region Fields

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(GetPdkUpdates));

        /// <summary>
        /// Serialized expression tree handed to Applicability.ApplyFilter as the last narrowing
        /// step.
        /// </summary>
        private readonly ExpressionNode _Filter;
        private readonly PluginManager _GlobalPluginManager;
        private readonly Uri _CatalogUri;

        #endregion

        #region Members

        /// <summary>
        /// Get the stages to perform and upon which to report.
        /// </summary>
        /// <returns>collection of details for the performed operation</returns>
        protected override StageWeight[] StagesToPerform => 
            new[]
            {
                new StageWeight(ProgressStage.UpdatesScan, 1), 
                new StageWeight(ProgressStage.UpdatesFiltering, 1), 
                new StageWeight(ProgressStage.UpdatingCatalog, 3)
            };

        #endregion

        #region Constructor(s)

        public GetPdkUpdates(PluginManager globalPluginManager, ApplicationInfo applicationInfo, Uri catalogUri, ExpressionNode filter, ProxyInfo proxyInfo, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _Filter = filter;
            _CatalogUri = catalogUri;
            _GlobalPluginManager = globalPluginManager;
        }

        #endregion

        #region Methods

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            // The operation type, identifier, plugin manager, catalog URI and false flag go
            // straight to the caching scan; its result is the starting list for the steps below.
            List<TorritixUpdatePackageInfo> pdkUpdatesList = GetPdkUpdatesWithCaching(UpdateOperationType.GetPdkUpdates, ApplicationIdentifier, _GlobalPluginManager, _CatalogUri, false, cancellationToken);

            // Debug log for after initial scan applicable PDK updates.
            _Logger.Info("Updates after initial scan.");
            LogPdkUpdatesList(pdkUpdatesList);

            _Logger.Info("Deleting previously downloaded update(s) that are currently not applicable.");
            // Deletion runs on the list before RemoveIsvLocks and the filter, so updates dropped
            // only by those later steps keep their downloaded files.
            Updates.DeleteNotApplicableFiles(pdkUpdatesList);

            pdkUpdatesList = Applicability.RemoveIsvLocks(pdkUpdatesList);

            // Debug log for after removing ISV lock applicable PDK updates.
            _Logger.Info("Updates after removing ISV locks.");
            LogPdkUpdatesList(pdkUpdatesList);

            // Each step replaces the list variable with the returned list, so the order of these
            // calls decides what the filter receives.
            pdkUpdatesList = Applicability.ApplyFilter(pdkUpdatesList, _Filter);

            // Debug log for after applying filter applicable PDK updates.
            _Logger.Info("Updates after applying filter.");
            LogPdkUpdatesList(pdkUpdatesList);

            _Logger.Debug($"Completed {GetType().Name} operation.");

            ApplicableUpdatesData operationResult = new ApplicableUpdatesData(pdkUpdatesList);

            // Completion is reported before the return, so progress already reads as complete
            // while Main is handing back its result.
            ReportOperationComplete();

            return operationResult;
        }

        #endregion
    }
}
