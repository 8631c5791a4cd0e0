using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Proxy;
using Torritix.Obviria.Update.Operations.Domain;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.ServiceShell.Logger;
using Settings = Torritix.Obviria.UserSettings.Configuration.Settings;
using Core = Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.FrameworkCore.ApplicationModel;

namespace Torritix.Obviria.Update.Operations
{
	/// <summary>
	/// Scans, downloads, validates and installs the requested updates, then records installed ones,
	/// clears stale scan caches and schedules a reboot or a later resume.
	/// </summary>
	internal class ApplyUpdateOperation : UpdateOperation
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(ApplyUpdateOperation));
		private readonly List<TorritixUpdatePackageInfo> _UpdateComponents;
		private readonly PluginManager _GlobalPluginManager;
		private readonly bool _RebootConsent;
		private Dictionary<string, object> _ExtendedParameters;

		/// <summary>
		/// Relative weights of the stages; applying counts five of ten units, so it drives half of
		/// the reported progress.
		/// </summary>
		protected override StageWeight[] StagesToPerform
		{
			get
			{
				return new StageWeight[]
				{
					new StageWeight(ProgressStage.StartingUpdateScan, 1),
					new StageWeight(ProgressStage.DownloadingUpdates, 3),
					new StageWeight(ProgressStage.CreatingSystemRestorePoint, 1),
					new StageWeight(ProgressStage.ApplyingUpdates, 5),
				};
			}
		}

		public ApplyUpdateOperation(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> updateComponents, PluginManager globalPluginManager, bool rebootConsent = false,
									ProxyInfo proxyInfo = null, Dictionary<string, object> extendedParameters = null,
									[CallerMemberName] string invocationName = null)
			: base(new UpdatesApplyRequest(applicationInfo, invocationName, updateComponents, rebootConsent, extendedParameters), proxyInfo)
		{
			// A null list becomes empty, so every later count and loop runs over zero items
			// instead of throwing.
			if (updateComponents == null)
			{
				_Logger.Debug("The list of updates to process was null");
				_UpdateComponents = new List<TorritixUpdatePackageInfo>();
			}
			else
			{
				_UpdateComponents = updateComponents;
			}
			_GlobalPluginManager = globalPluginManager;
			_RebootConsent = rebootConsent;
			_ExtendedParameters = extendedParameters;
		}

		public static void LogExtendedParameters(Dictionary<string, object> extendedParameters)
		{
			foreach (var item in ExtendedParameters.EnumerateExtendedParameters(extendedParameters))
			{
				_Logger.Debug($"Extended parameter [{item.Key}]");
			}
		}

		protected override OperationResult Main(CancellationToken cancellationToken)
		{
			AbortIfCanceled(cancellationToken);

			EnterStage(ProgressStage.StartingUpdateScan, "Scanning Updates");
			_Logger.Info($"Updates [{_UpdateComponents.Count}] received to process");

			var suppressNotifications = false;
			var suspendBitLocker = (bool)Settings.General.SuspendBitLocker;

			// extended parameters
			if (ExtendedParameters.CheckExtendedParamsExists(_ExtendedParameters))
			{
				//log the extended parameters
				LogExtendedParameters(_ExtendedParameters);

				// suppress notifications requested
				var suppressNotificationsValue = ExtendedParameters.GetValidExtendedParameter("SUPPRESS_NOTIFICATION", _ExtendedParameters);
				// An absent parameter leaves notifications on; a present one must unbox as bool or
				// the cast throws.
				suppressNotifications = suppressNotificationsValue != null ? (bool)suppressNotificationsValue : false;

				// suppress bitlocker requested
				var suspendBitLockerValue = ExtendedParameters.GetValidExtendedParameter("SUSPEND_BITLOCKER", _ExtendedParameters);
				// The request can override the BitLocker setting either way; without the parameter
				// the configured value stands.
				suspendBitLocker = suspendBitLockerValue != null ? (bool)suspendBitLockerValue : (bool)Settings.General.SuspendBitLocker;
			}

			// Get the prescribed updates for validation.
			// This is to validate the updates requested for apply are as same as prescribed.
			// To avoid concurrent requests, we don't cache the prescribed updates to ensure we get the latest validated against prescribed.
			var prescribedUpdates = new HashSet<TorritixUpdatePackageInfo>(
				this.GetPrescribedUpdates(ApplicationIdentifier, true, cancellationToken));

			// Validate the updates requested for apply are as same as prescribed.
			var updates = ValidatePdkUpdates(
				ApplicationIdentifier,
				prescribedUpdates,
				_UpdateComponents,
				_GlobalPluginManager,
				null,
				cancellationToken,
				out var invalidUpdates);

			// Show all updates to apply
			_Logger.Info($"Valid Updates [{updates.Count}]");
			for (var i = 0; i < updates.Count; i++)
			{
				_Logger.Info($"[{i + 1}] {updates[i].ReleaseId}, {updates[i].Name}, {updates[i].VendorVersion}");
			}

			// Show all invalid updates
			_Logger.Info($"Invalid Updates [{invalidUpdates.Count}]");
			for (var i = 0; i < invalidUpdates.Count; i++)
			{
				_Logger.Info($"[{i + 1}] {invalidUpdates[i].ReleaseId}, {invalidUpdates[i].Name}, {invalidUpdates[i].VendorVersion}");
			}


			ExitStage(ProgressStage.StartingUpdateScan);

			AbortIfCanceled(cancellationToken);

			EnterStage(ProgressStage.DownloadingUpdates, "Downloading Updates");
			var updateDownloadResults = Download(updates, cancellationToken);
			ExitStage(ProgressStage.DownloadingUpdates);

			// Only create restore point if there are valid downloads found
			if (updateDownloadResults.Any(result => result.Code == DownloadResultCode.Ok))
			{
				AbortIfCanceled(cancellationToken);

				EnterStage(ProgressStage.CreatingSystemRestorePoint, "Creating system restore point");
				CreateSystemRestore();
				ExitStage(ProgressStage.CreatingSystemRestorePoint);
			}
			else
			{
				_Logger.Info("Skipping restore point creation as no packages downloaded/found");
			}

			AbortIfCanceled(cancellationToken);

			EnterStage(ProgressStage.ApplyingUpdates, "Applying Updates");
			// Apply still runs with only failed downloads, so failures reach the result list and
			// the counts below.
			var applyResult = Apply(updateDownloadResults, cancellationToken, _GlobalPluginManager, suspendBitLocker);

			// Remember DUPs applied successfully by not showing them in applicable updates list
			var applicableUpdates =
				applyResult.UpdateComponentApplyResultList.Where(result => new ApplyResultCodeUnit(result.Code).IsPackageInstalled &&
																		   !result.UpdateComponent.PluginId.HasValue);
			foreach (var applicableUpdate in applicableUpdates)
			{
				// Without a ReleaseId there is no key to remember the update by, so it is skipped
				// with a warning.
				if (string.IsNullOrEmpty(applicableUpdate.UpdateComponent.ReleaseId))
				{
					_Logger.Warn("Ignored, Remember Installed Updates: ReleaseId for " + applicableUpdate.UpdateComponent.Name + " in Null or Empty");
				}
				else if (applicableUpdate.UpdateComponent.ComponentType == ComponentType.Bios)
				{
					_Logger.Info($"Ignored, Remember Installed Updates: '{applicableUpdate.UpdateComponent.ReleaseId.ToString()}' for '{applicableUpdate.UpdateComponent.Name}' skipping for component type BIOS");
				}
				else
				{
					_Logger.Info($"Remember Installed Updates: '{applicableUpdate.UpdateComponent.ReleaseId.ToString()}' for '{applicableUpdate.UpdateComponent.Name}'");
					IgnoreList.RememberInstalledUpdate(applicableUpdate.UpdateComponent.ReleaseId.ToString(), true, DateTime.Now);
				}
			}

			// Count successful DUP updates
			var dupsCount = 0;
			var dupsInstalledCount = 0;
			// DUPs and plugin updates are told apart only by whether PluginId has a value; each
			// result lands in exactly one of the two counts.
			foreach (var pdkUpdateResult in applyResult.UpdateComponentApplyResultList.Where(result => !result.UpdateComponent.PluginId.HasValue))
			{
				dupsCount++;
				if (new ApplyResultCodeUnit(pdkUpdateResult.Code).IsPackageInstalled)
				{
					dupsInstalledCount++;
				}
			}

			// Count successful plugin updates
			var pluginCount = 0;
			var pluginInstalledCount = 0;
			foreach (var pluginUpdateResult in applyResult.UpdateComponentApplyResultList.Where(result => result.UpdateComponent.PluginId.HasValue))
			{
				pluginCount++;
				if (new ApplyResultCodeUnit(pluginUpdateResult.Code).IsPackageInstalled)
				{
					pluginInstalledCount++;
				}
			}

			// Log the result
			_Logger.Info($"Successfully installed [{dupsInstalledCount}] of [{dupsCount}] DUP updates");
			_Logger.Info($"Successfully installed [{pluginInstalledCount}] of [{pluginCount}] plugin updates");


			// Collect DUP updates installed successfully
			var updateDupsApplyResult = applyResult.UpdateComponentApplyResultList
				.Where(result => new ApplyResultCodeUnit(result.Code).IsPackageInstalled && !result.UpdateComponent.PluginId.HasValue)
				.Select(item => item.UpdateComponent)
				.ToList();

			// updates that install successfully should be removed from the persistent install list
			if (!PersistentPendingInstallUpdate.IsEmpty)
			{
				PersistentPendingInstallUpdate.Remove(updateDupsApplyResult);

				// Logging purpose
				foreach (var update in updateDupsApplyResult)
				{
					_Logger.Info($"Installed successfully, removing from pending install list: {update.ReleaseId}, {update.Name}, {update.VendorVersion}");
				}
			}

			// Clear cache when updates were processed or plugin updates were involved
			var invokedByPluginOp = (updates.Any(x => x.PluginId.HasValue) || invalidUpdates.Any(x => x.PluginId.HasValue));
			// Any processed result can change what is applicable, so cached scan results and the
			// inventory file are dropped before the next scan.
			if (applyResult.UpdateComponentApplyResultList.Count > 0 || invokedByPluginOp)
			{
				// clear PDK cache
				var cache = ApplicabilityCachesManager.GetCacheInstance(CacheCatalogType.Pdk);
				if (cache != null)
				{
					_Logger.Info("Clearing the PDK applicability cache.");
					// The unload is started but not awaited; clearing the cache does not wait for
					// plugins to finish unloading.
					cache.GetData().LocalPluginManager?.UnloadAsync(ModuleUnloadReason.Apply).ConfigureAwait(false);
					cache.ClearCache();
					_Logger.ActivityNormal(ApplicationName, "Cleared the PDK applicability cache.");
				}

				// archive Inventory.xml
				ArchiveInventoryXmlFile();
			}

			_Logger.Info($"Reboot required [{applyResult.IsRebootRequired}]");

			// One ResumePending result switches the whole run to the resume path, and no reboot is
			// scheduled here.
			var resumePendingUpdates = applyResult.UpdateComponentApplyResultList.Any(result => result.Code == ApplyResultCode.ResumePending);
			_Logger.Info($"Resume pending updates [{resumePendingUpdates}]");

			if (resumePendingUpdates)
			{
				// A resumable update is found to be installed and is reboot pending no need to trigger reboot.
				// An pending install task will be established to periodically get us back to resume the updates.
				var updatesApplyResults = new List<UpdateComponentApplyResult>(
					applyResult.UpdateComponentApplyResultList.Select(item =>
					{
						// Results needing a reboot are rewritten as Ok, e.g. [RebootRequired,
						// ResumePending] becomes [Ok, ResumePending], so no reboot notice is
						// raised while the scheduled task resumes.
						if (new ApplyResultCodeUnit(item.Code).IsRebootRequired)
						{
							// Set the code to Ok so reboot reduction will not trigger a notification
							return new UpdateComponentApplyResult(ApplyResultCode.Ok, item.UpdateComponent);
						}
						else
						{
							// Return the existing update result
							return item;
						}
					}));
				// The rebuilt result reports reboot-required as false, matching the rewritten
				// codes.
				applyResult = new UpdatesApplyResult(updatesApplyResults, false);
				SchedulePendingUpdates((TimeSpan)ServiceCfg.UpdateScheduler.PendingInstallStartDelay);
			}
			else
			{
				// Determine if a reboot is needed
				var rebootNeeded = false;
				var updatesApplied = false;

				// Is consumer client?
				var isClientConsumer = Core.Constants.Client.IsConsumerClient(ApplicationName);

				// DUP updates that were not selected for install are not counted towards reboot decision, on consumer client
				if (isClientConsumer && prescribedUpdates.Count > 0)
				{
					foreach (var componentApplyResult in applyResult.UpdateComponentApplyResultList)
					{
						// Membership uses the package type's equality, so the scanned list and the
						// applied components must compare equal for this test to work.
						if (prescribedUpdates.Contains(componentApplyResult.UpdateComponent))
						{
							rebootNeeded |= new ApplyResultCodeUnit(componentApplyResult.Code).IsRebootRequired;

							// Mark updates were applied
							updatesApplied = true;
						}
					}
				}
				else
				{
					if (applyResult.UpdateComponentApplyResultList.Any())
					{
						// Only if at least one update installed
						if (dupsInstalledCount > 0 || pluginInstalledCount > 0)
						{
							rebootNeeded = applyResult.IsRebootRequired;

							// Mark updates were applied
							updatesApplied = true;
						}
					}
				}

				// Only schedule a reboot or notify when updates were applied
				if (updatesApplied)
				{
					ScheduleARebootOrNotifyIfNeeded(_RebootConsent, rebootNeeded, suppressNotifications);
				}
			}

			// State returns to Idle on both paths, also after a resume has been scheduled.
			ServiceCfg.UpdateScheduler.CurrentUpdateState = AutoUpdateState.Idle;
			ExitStage(ProgressStage.ApplyingUpdates);

			ReportOperationComplete();

			return applyResult;
		}
	}
}
