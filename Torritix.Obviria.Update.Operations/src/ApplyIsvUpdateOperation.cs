/*
 * Installs a caller-chosen list of ISV component updates as a four-stage, cancellable operation.
 * The caller's components are validated, the first update of each remaining component is
 * downloaded, a restore point is attempted, and the downloads are applied. The component of each
 * installed package is added to the ISV ignore list. When any results come back, the ISV and PDK
 * applicability caches are cleared and the inventory is archived. The returned result holds one
 * entry per apply result and is flagged for reboot if any result code asks for one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update.Operations.Domain;

namespace Torritix.Obviria.Update.Operations
{
    internal class ApplyIsvUpdateOperation : UpdateOperation
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyIsvUpdateOperation));
        private readonly List<IsvDevice> _UpdateComponents;

        public ApplyIsvUpdateOperation(ApplicationInfo applicationInfo, List<IsvDevice> updateComponents, ProxyInfo proxyInfo = null, [CallerMemberName] string invocationName = null)
            : base(new OperationRequest(applicationInfo, invocationName), proxyInfo)
        {
            _UpdateComponents = updateComponents;
        }

        /// <summary>
        /// Weights total 10; applying carries half of them.
        /// </summary>
        protected override StageWeight[] StagesToPerform => new[]
        {
            new StageWeight(ProgressStage.ScanningDependencies, 1),
            new StageWeight(ProgressStage.DownloadingRequestedUpdates, 2),
            new StageWeight(ProgressStage.CreatingSystemRestorePoint, 2),
            new StageWeight(ProgressStage.ApplyingUpdates, 5)
        };

        protected override OperationResult Main(CancellationToken cancellationToken)
        {
            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.ScanningDependencies, "Scanning Isv Updates");
            var updateComponents = ValidateIsvUpdates(ApplicationIdentifier, _UpdateComponents, cancellationToken, out List<IsvDevice> deviceWithPkgsToInstall);
            // Only the first entry of each component's Updates list is downloaded; an empty list
            // makes First throw.
            var packageForIsvComponents = updateComponents.Select(isvComponent => isvComponent.Updates.First()).ToList();
            ExitStage(ProgressStage.ScanningDependencies);

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.DownloadingRequestedUpdates, "Downloading Isv Updates");
            var downloadResult = Download(packageForIsvComponents, cancellationToken);
            ExitStage(ProgressStage.DownloadingRequestedUpdates);

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.CreatingSystemRestorePoint, "Creating system restore point");
            CreateSystemRestore();
            ExitStage(ProgressStage.CreatingSystemRestorePoint);

            AbortIfCanceled(cancellationToken);

            EnterStage(ProgressStage.ApplyingUpdates, "Applying Isv Updates");
            var applyResult = Apply(downloadResult, cancellationToken);
            var result = new List<ISVUpdateComponentApplyResult>();
            int installedPackagesCount = 0;

            foreach (var item in applyResult.UpdateComponentApplyResultList)
            {
                result.Add(new ISVUpdateComponentApplyResult(item.Code, item.UpdateComponent));

                // The raw result code is decoded by ApplyResultCodeUnit into installed and reboot
                // flags.
                var resultCodeUnit = new ApplyResultCodeUnit(item.Code);
                if (resultCodeUnit.IsPackageInstalled)
                {
                    // The result is matched back to its component by the ReleaseId of the first
                    // update, the same choice made for the download list.
                    var deviceToIgnore = updateComponents.Find(device => device.Updates[0].ReleaseId == item.UpdateComponent.ReleaseId);
                    if (deviceToIgnore != null)
                    {
                        IgnoreList.AddIsvLock(deviceToIgnore.ComponentId.ToString(), deviceToIgnore.Name);
                        _Logger.Info($"Id: {deviceToIgnore.ComponentId} Description: '{deviceToIgnore.Name}', added to ISV ignore list.");
                    }

                    installedPackagesCount++;
                }
            }

            _Logger.Info($"Successfully installed [{installedPackagesCount}] of [{result.Count}] ISV updates");

            // The count includes failed results, so the caches are cleared whenever there is at
            // least one result, even if nothing was installed.
            if (result.Count > 0)
            {
                ApplicabilityCache cacheInstance = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Isv);
                if (cacheInstance != null)
                {
                    _Logger.Info("Clearing the ISV applicability cache.");
                    cacheInstance.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the ISV applicability cache.");
                }

                cacheInstance = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
                if (cacheInstance != null)
                {
                    _Logger.Info("Clearing the PDK applicability cache.");
                    cacheInstance.ClearCache();
                    _Logger.ActivityNormal(ApplicationName, "Cleared the PDK applicability cache.");
                }

                ArchiveInventoryXmlFile();
            }

            ExitStage(ProgressStage.ApplyingUpdates);

            ReportOperationComplete();
            // The reboot flag is true as soon as any single result code requires a reboot.
            return new ISVUpdatesApplyResult(result, result.Any(item => new ApplyResultCodeUnit(item.Code).IsRebootRequired));
        }
    }
}
