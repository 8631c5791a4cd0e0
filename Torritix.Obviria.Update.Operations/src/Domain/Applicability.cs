/*
 * Builds lists of update packages from three sources: legacy catalog analysis (PDK, ISV and hidden
 * list), plugins that download their own files and describe request groups, and an ISV device
 * report that matches inventory devices to catalog components. Catalog entries from
 * UpdatesAnalyzer are turned into TorritixUpdatePackageInfo by MapToTorritixUpdateComponentInfos,
 * which the hidden-list and device-report paths also use. GetPdkUpdates and GetIsvUpdates write
 * the static test date and the config's catalog type before GetUpdateComponentInfo runs the
 * analyzer, so concurrent callers share that state. ApplyFilter and RemoveIsvLocks narrow an
 * already mapped list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Serialize.Linq.Extensions;
using Serialize.Linq.Nodes;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.FrameworkCore.ApplicationModel;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer;
using Torritix.Obviria.Transfer;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using System.ComponentModel;
using Torritix.Obviria.Update.XmlModels;
using System.Threading;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Hash;

namespace Torritix.Obviria.Update.Operations.Domain
{
	internal class Applicability
	{
		private static readonly ILog _Logger = LogManager.GetLogger(typeof(Applicability));
        /// <summary>
        /// Written by GetPdkUpdates and GetIsvUpdates on every call and read by
        /// GetUpdateComponentInfo; default(DateTime) means no test date, so the analyzer's
        /// parameterless DetermineUpdates is used.
        /// </summary>
        private static DateTime _testDate = default(DateTime);

		#region Mapping Methods

		/// <summary>
		/// Output keeps input order, but components with no SoftwareComponent are skipped without
		/// logging. A component that throws while being mapped is logged and dropped, so the result
		/// can be shorter than the input. Causes include a non-GUID identifier, an unknown
		/// criticality name, or no usable hash algorithm.
		/// </summary>
		public static List<TorritixUpdatePackageInfo> MapToTorritixUpdateComponentInfos(List<ComponentInfo> catalogComponents, System.Uri baselocationUri)
		{
			var torritixComponents = new List<TorritixUpdatePackageInfo>();
			foreach (var catComp in catalogComponents)
			{
				try
				{
					var softwareComponent = catComp.SoftwareComponent;
					if (softwareComponent == null)
					{
						continue;
					}
					var isvCert = GetIsvCertifications(softwareComponent.ISVCertifications);
					var dependencyInfo = MapToUpdateDependency(catComp.Dependency);
					var componentType = ComponentType.Create(new ComponentTypeValue(softwareComponent.ComponentType.Value),
						softwareComponent.ComponentType.Display.Value);
					var category = Category.Create(new CategoryValue(softwareComponent.Category.Value),
						softwareComponent.Category.Display.Value);
					var isInventoryComponent = MapToIsInventoryComponent(catComp.SystemApplicability);
					// The Guid constructor throws FormatException on a malformed identifier, which
					// the per-component catch handles.
					var identifier = new System.Guid(softwareComponent.Identifier);
					var releaseid = softwareComponent.ReleaseID;
					var name = (string)softwareComponent.Name.Display;
					var vendorVersion = softwareComponent.VendorVersion;
					var torritixVersion = softwareComponent.TorritixVersion;
					var releaseDate = softwareComponent.ReleaseDate;
					var criticality = ParseEnum<Criticality>(softwareComponent.Criticality.Value);
					var isIsvLocked = catComp.IsIsvLocked;
					// ManifestPath is resolved against the base URI with standard Uri rules: if
					// the base lacks a trailing slash, its last segment is replaced rather than
					// extended.
					var location = new System.Uri(baselocationUri, softwareComponent.ManifestPath);
					var path = softwareComponent.ManifestPath;
					var size = softwareComponent.Size;
					// MapHash and MapAlgorithm pick the same entry from Hashes, so the hash string
					// and its algorithm describe one entry.
					string hash = MapHash(softwareComponent);
					HashAlgorithm algorithm = MapAlgorithm(softwareComponent);
					var description = (string)softwareComponent.Description.Display;
					UpdateDependency dependency = dependencyInfo;
					bool hasDependency = catComp.HasDependency;
					bool isDependency = catComp.IsDependency;
					bool isDockUpdate = catComp.IsDockUpdate;
					bool rebootToContinue = catComp.RequiresRebootToContinue;
					// Only an absolute URL is kept; a relative, malformed or missing one becomes
					// null instead of throwing.
					System.Uri infoUrl = System.Uri.TryCreate(catComp.SoftwareComponent?.ImportantInfo?.Url, UriKind.Absolute, out System.Uri url) ? url : null;
					// Null when the component has no SharedModules.
					List<string> modules = softwareComponent?.SharedModules?.SharedModuleList
						.Select(module => module.ModuleID.ToString())
						.ToList();
					var torritixUpdateComponent = new TorritixUpdatePackageInfo(identifier,
						releaseid, name, vendorVersion, torritixVersion, releaseDate, criticality, componentType, category,
						isInventoryComponent,
						isIsvLocked, location, path, size, hash, algorithm, description, dependency, hasDependency,
						isDependency, isDockUpdate, rebootToContinue, infoUrl, null, null, modules, isvCert);
					torritixComponents.Add(torritixUpdateComponent);
				}
				catch (System.Exception ex)
				{
					_Logger.Warn(string.Format("Unable to map ComponentInfo '{0}' to TorritixUpdatePackageInfo", catComp.Name), ex);
				}
			}

			return torritixComponents;
		}

		/// <summary>
		/// Returns an empty list when the inventory cannot be read; cancellation is checked only
		/// once, before the inventory is fetched.
		/// </summary>
		public static List<IsvDevice> MapToIsvReportDevice(List<ComponentInfo> catalogComponents, System.Uri baseLocationUri,
			string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken)
		{
			var isvReportDevices = new List<IsvDevice>();
			Updates.AbortIfCanceled(appName, cancellationToken);
			var inventory = InventoryDomain.GetInventory(appName, proxyInfo, cancellationToken);
			if (inventory == null)
			{
				return isvReportDevices;
			}

			foreach (InventoryDevice invDevice in inventory.DeviceList)
			{
				var torritixUpdatePackageInfoList = new List<TorritixUpdatePackageInfo>();
				var id = (uint)0;

				foreach (ComponentInfo catComp in catalogComponents)
				{
					// When several catalog components match one device, id ends up holding the
					// last nonzero match, and every matching component is listed.
					var deviceComponentId = GetIsvDeviceComponentId(invDevice, catComp);
					if (deviceComponentId != 0)
					{
						id = deviceComponentId;
						var updatePackage = ConvertToTorritixUpdatePackageInfo(baseLocationUri, catComp);
						torritixUpdatePackageInfoList.Add(updatePackage);
					}
				}

				// Devices with no matching catalog component are left out of the report.
				if (id != 0 || torritixUpdatePackageInfoList.Any())
				{
					// The driver version comes from the device's first application entry, or is
					// empty when it has none.
					var app = invDevice.Application.FirstOrDefault();
					var driver = new IsvDriver(invDevice.Description, app == null ? string.Empty : app.Version);
					var isvDevice = new IsvDevice(id, invDevice.Description, driver, torritixUpdatePackageInfoList.ToArray(), "", "");

					isvReportDevices.Add(isvDevice);
				}
			}

			return isvReportDevices;
		}
		#region Parsing Techincal

		/// <summary>
		/// Expects config.CatalogType to be set already, which GetPdkUpdates and GetIsvUpdates do
		/// before calling here.
		/// </summary>
		private static List<ComponentInfo> GetUpdateComponentInfo(LegacyDcuConfig config)
		{
			var updatesFinder = new UpdatesAnalyzer(
													config.InventoryFilePath,
													config.PdkCatalogFilePath,
													config.IsvCatalogFilePath,
													config.PrecedenceCatalogFilePath,
													(PrecedenceFlags)config.PrecedenceFlags,
													config.CatalogType,
													config.IgnoredComponentIds,
													config.SingleUpdateId,
													config.InstallDelayInDays,
													config.IsCustomListsIgnored);
			if (_testDate != default(DateTime))
			{
				return updatesFinder.DetermineUpdates(_testDate);

			}
			else
			{
				return updatesFinder.DetermineUpdates();

			}

		}

		/// <summary>
		/// Returns the matched component id, with 0 meaning no match. Component devices match when
		/// the inventory ComponentId, printed as a number, equals a catalog ComponentID string:
		/// 1234 matches "1234" but not "01234". A device that fails this test is still tried as a
		/// PCI device if it is one.
		/// </summary>
		private static uint GetIsvDeviceComponentId(InventoryDevice inventoryDevice, ComponentInfo catalogComponent)
		{
			var supportedDevices = catalogComponent.SoftwareComponent.SupportedDevices.Devices;

			var inventoryComponent = inventoryDevice as InventoryComponentDevice;
			if (inventoryComponent != null)
			{
				var matchedSupportedDevice =
					supportedDevices.Select(device => device.ComponentID).Contains(inventoryComponent.ComponentId.ToString());

				if (matchedSupportedDevice)
				{
					return inventoryComponent.ComponentId;
				}
			}

			var inventoryPciInfo = inventoryDevice as InventoryPciDevice;
			if (inventoryPciInfo != null)
			{
				var supportedDeviceMatchingPciInfo = GetPciDeviceFromCatalog(catalogComponent, inventoryPciInfo);

				if (supportedDeviceMatchingPciInfo != null)
				{
					// uint.Parse throws on a non-numeric catalog ComponentID; nothing here catches
					// it, so it leaves MapToIsvReportDevice.
					return uint.Parse(supportedDeviceMatchingPciInfo.ComponentID);
				}
			}

			return 0;
		}

		/// <summary>
		/// Returns the first catalog device with a matching PCI entry, or null. Inventory DeviceId
		/// and VendorId must be non-blank and equal the catalog values ignoring case. A blank or
		/// "*" catalog SubDeviceID or SubVendorID matches any inventory value. Example: inventory
		/// "00ab"/"10cd" matches catalog "00AB"/"10CD" with SubDeviceID "*".
		/// </summary>
		private static ComponentDevice GetPciDeviceFromCatalog(ComponentInfo catalogComponent,
			InventoryPciDevice inventoryPciInfo)
		{
			foreach (var device in catalogComponent.SoftwareComponent.SupportedDevices.Devices)
			{
				foreach (var pci in device.PCI)
				{
					if (!string.IsNullOrWhiteSpace(inventoryPciInfo.DeviceId) && string.Equals(inventoryPciInfo.DeviceId, pci.DeviceID, System.StringComparison.CurrentCultureIgnoreCase) &&
						!string.IsNullOrWhiteSpace(inventoryPciInfo.VendorId) && string.Equals(inventoryPciInfo.VendorId, pci.VendorID, System.StringComparison.CurrentCultureIgnoreCase) &&
						(string.IsNullOrWhiteSpace(pci.SubDeviceID) || pci.SubDeviceID == "*" || string.Equals(inventoryPciInfo.SubDeviceId, pci.SubDeviceID, System.StringComparison.CurrentCultureIgnoreCase)) &&
						(string.IsNullOrWhiteSpace(pci.SubVendorID) || pci.SubVendorID == "*" || string.Equals(inventoryPciInfo.SubVendorId, pci.SubVendorID, System.StringComparison.CurrentCultureIgnoreCase)))
					{
						return device;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Absent certifications yield an empty list rather than null.
		/// </summary>
		private static List<ISVCertification> GetIsvCertifications(ComponentISVCertifications componentIsvCertifications)
		{
			if (componentIsvCertifications != null)
			{
				return MapToIsvCertification(componentIsvCertifications.ISVCertificationList);
			}

			return new List<ISVCertification>();
		}

		/// <summary>
		/// Overwrites the static test date on every call, so the default argument clears one left
		/// by an earlier call. Also mutates the caller's config: CatalogType becomes CustomPdk when
		/// ApplicabilityConfig reports a custom PDK catalog, otherwise Pdk.
		/// </summary>
		public static List<ComponentInfo> GetPdkUpdates(LegacyDcuConfig config, DateTime testDate = default(DateTime))
		{
            _testDate = testDate;
            config.CatalogType = ApplicabilityConfig.IsCustomPdkCatalog(ClientCatalogType.Pdk) ? ClientCatalogType.CustomPdk : ClientCatalogType.Pdk;
            return GetUpdateComponentInfo(config);

		}

		/// <summary>
		/// Same pattern as GetPdkUpdates, with the catalog type fixed to Isv.
		/// </summary>
		public static List<ComponentInfo> GetIsvUpdates(LegacyDcuConfig config, DateTime testDate = default(DateTime))
		{
            _testDate = testDate;
            config.CatalogType = ClientCatalogType.Isv;
            return GetUpdateComponentInfo(config);
		}

		/// <summary>
		/// Walks global plugins, then local ones. For each plugin it gets a manifest, downloads
		/// each requested file, reports every item's state back, then hands the responses to
		/// GetFileInfoAsync and maps each returned request group to a package. A failure inside one
		/// plugin is logged and the loop moves on, but cancellation checks sit outside the try and
		/// stop the whole call.
		/// </summary>
		public static List<TorritixUpdatePackageInfo> GetPluginUpdates(PluginManager globalPluginManager, PluginManager localPluginManager, string appName, ProxyInfo proxyInfo, CancellationToken cancellationToken, out Dictionary<System.Guid, ComponentRequestInfo> pluginRequestInfo)
		{
		    if(globalPluginManager == null)
		    {
                throw new System.ArgumentNullException("global plugin manager is null.");
		    }
			// Assigned before any work, so callers get a dictionary even when the result list is
			// empty.
			pluginRequestInfo = new Dictionary<System.Guid, ComponentRequestInfo>();

			var torritixUpdatePackageInfos = new List<TorritixUpdatePackageInfo>();
			Updates.AbortIfCanceled(appName, cancellationToken);
			var pluginHoods = localPluginManager == null
				? globalPluginManager.PluginHoodList
				: globalPluginManager.PluginHoodList.Concat(localPluginManager.PluginHoodList);

			foreach (var pluginHood in pluginHoods)
			{
				Updates.AbortIfCanceled(appName, cancellationToken);

				try
				{
					_Logger.Info($"Getting Manifest Info from {pluginHood.Plugin.DisplayName}");
					var requestProgress = new MarshalProgress<RequestProgressInfo>();
					// Blocking on Result wraps task failures in AggregateException, which the
					// outer catch logs before moving to the next plugin.
					var requestInfo = pluginHood.Plugin.GetManifestInfoAsync(requestProgress, cancellationToken).Result;
					if(requestInfo == null)
					{
						_Logger.Warn($"Unable to get Manifest Info from {pluginHood.Plugin.DisplayName}");
						continue;
					}

					var responseItemInfos = new List<ResponseItemInfo>();
					foreach (var requestItemInfo in requestInfo.RequestItemList)
					{
						try
						{
							// An item stays Failed unless it validates, its path stays canonical
							// under the plugin download path, and the download succeeds;
							// short-circuiting means invalid items are never downloaded.
							var responseState = ResponseState.Failed;

							if (requestItemInfo.IsValid(pluginHood.PluginContext) && Updates.CheckPathIsCanonicalize(Settings.General.PluginDownloadPath,requestItemInfo.FilePathName) &&
								RemoteFile.Download(appName, requestItemInfo.RequestUri, requestItemInfo.FilePathName, proxyInfo, cancellationToken))
							{
								responseState = ResponseState.Success;
							}

							var responseItemInfo = requestItemInfo.ToResponseItemInfoWithValidation(pluginHood.PluginContext, responseState);
							responseItemInfos.Add(responseItemInfo);
							// Failed items are reported and included in the response too, not only
							// successful ones.
							pluginHood.PluginContext.OnStateChanged(new StateChangedEventArgs(HostStage.Preparation, responseItemInfo));
						}
                        catch (RemoteDownloadException)
                        {
                            // Rethrowing abandons this plugin's remaining items; the outer catch
                            // then logs it and continues with the next plugin.
                            throw;
                        }
						catch (System.Exception ex)
						{
							// Any other per-item error is only logged, so that item is missing
							// from the response sent to GetFileInfoAsync.
							_Logger.Error(ex.StackTrace);
						}
					}

					requestProgress = new MarshalProgress<RequestProgressInfo>();
					var responseInfo = new ResponseInfo(responseItemInfos.AsReadOnly());
					var fileInfo = pluginHood.Plugin.GetFileInfoAsync(responseInfo, requestProgress, cancellationToken).Result;
					var requestPackageInfos = fileInfo?.ToComponentRequestInfo();

					if (requestPackageInfos == null)
					{
						_Logger.Warn($"Plugin '{pluginHood.Plugin.DisplayName}' didn't returned any file Information, skipping further processing");
						continue;
					}

                    foreach (var packageItem in requestPackageInfos.RequestGroupList)
                    {
                        var softwareHash = string.Empty;
                        var updateVersion = GetReleaseId(packageItem);
                        // Plugin packages are flagged as inventory components and not ISV-locked,
                        // with no location, path, hash or dependency and algorithm value 0. The
                        // release date is formatted with the current culture's short date pattern.
                        // The plugin UniqueID ties each package to its pluginRequestInfo entry.
                        torritixUpdatePackageInfos.Add(new TorritixUpdatePackageInfo(packageItem.UniqueID,
                            updateVersion, packageItem.Name, packageItem.VendorVersion.ToString(), softwareHash, packageItem.ReleaseDate.ToShortDateString(), packageItem.Criticality,
                            packageItem.ComponentType, packageItem.Category, true, false, null, string.Empty,
                            packageItem.FileSize, string.Empty, 0, packageItem.Description, null, false,
                            false, false, false, packageItem.ImportantInfoUrl, pluginComponentUniqueID: pluginHood.Plugin.UniqueID));
                    }

					// Keyed by plugin UniqueID, so a later plugin with the same id replaces an
					// earlier entry.
					pluginRequestInfo[pluginHood.Plugin.UniqueID] = requestPackageInfos;
				}
				catch (System.Exception ex)
				{
					_Logger.Error($"Error processing '{pluginHood.Plugin.DisplayName}'");
					_Logger.Error(ex.StackTrace);
				}
			}

			return torritixUpdatePackageInfos;
		}

        private static string GetReleaseId(ComponentRequestGroupInfo item)
        {
            if (!string.IsNullOrWhiteSpace(item.ReleaseId))
                return item.ReleaseId;
            else
                return GenerateMockReleaseId(item);
        }

        /// <summary>
        /// Deterministic: hashing the same description and version gives the same id on every run.
        /// Blank values default to "Update Item" and "0.0", so an item with neither hashes the text
        /// "Update Item0.0", then is upper-cased.
        /// </summary>
        private static string GenerateMockReleaseId(ComponentRequestGroupInfo item)
        {
            _Logger.Debug("No update identifier specified.");
            string description = item.Description;
            if (string.IsNullOrWhiteSpace(description))
                description = "Update Item";

            string version = item.VendorVersion?.ToString();

            if (string.IsNullOrWhiteSpace(version))
                version = "0.0";

            _Logger.Debug($"Generating temporary identifier for {description} {version}");
            var tempId = EncryptionUtils.Hash(description + version).ToUpperInvariant();
            _Logger.Debug($"Created temporary identifier: {tempId}");
            return tempId;
        }

        /// <summary>
        /// The analyzer gets empty PDK and ISV catalog paths and only the hidden-list precedence
        /// flag; results go through the same mapping, so unmappable entries are dropped.
        /// </summary>
        public static List<TorritixUpdatePackageInfo> GetHiddenUpdates(LegacyDcuConfig config)
		{
			var updatesFinder = new UpdatesAnalyzer(
													config.InventoryFilePath,
													"", //We don't require any catalogs, as we are only accessing the precedence catalog
													"",
													config.PrecedenceCatalogFilePath,
													PrecedenceFlags.Hiddenlist,
													ClientCatalogType.Pdk,
													null,
													"",
													0,
													false);
			var hiddenList = updatesFinder.GetHiddenApplicableUpdates();
			var hiddenListTorritix = MapToTorritixUpdateComponentInfos(hiddenList, config.BaseLocationUri);
			return hiddenListTorritix;
		}

		/// <summary>
		/// A null filter returns the same list instance unchanged. The filter is deserialized and
		/// compiled, then tested only against updates whose Dependencies is null; updates with
		/// dependencies are always kept. Union puts passing independent updates first, then
		/// dependent ones, and removes duplicates. Example: [A no deps passes, B has deps, C no
		/// deps fails] gives [A, B].
		/// </summary>
		public static List<TorritixUpdatePackageInfo> ApplyFilter(List<TorritixUpdatePackageInfo> systemUpdates, ExpressionNode filterRequest)
		{
			if (systemUpdates == null)
			{
				throw new System.ArgumentNullException(nameof(systemUpdates), "Cannot ApplyFilter to null systemUpdates list");
			}

			if (filterRequest == null)
			{
				return systemUpdates;
			}

			var systemUpdateswithOutDependencies = systemUpdates.Where(update => update.Dependencies == null).ToList();

            // ToExpression throws if the node does not describe a predicate over
            // SoftwareComponentFilter.
            Expression<System.Predicate<SoftwareComponentFilter>> expression = filterRequest.ToExpression<System.Predicate<SoftwareComponentFilter>>();
            var request = expression.Compile();

            var filteredUpdateInfo = systemUpdateswithOutDependencies.Where(update => request.Invoke(new SoftwareComponentFilter(update)));
            var filteredUpdatesWithDependencies = systemUpdates.Where(update => update.Dependencies != null);

			return filteredUpdateInfo.Union(filteredUpdatesWithDependencies).ToList();
		}

		/// <summary>
		/// Keeps updates whose IsIsvLocked is false. Except works on sets, so duplicate entries
		/// among the kept updates also collapse to one.
		/// </summary>
		public static List<TorritixUpdatePackageInfo> RemoveIsvLocks(List<TorritixUpdatePackageInfo> systemUpdates)
		{
            Expression<System.Predicate<SoftwareComponentFilter>> expression = component => component.IsIsvLocked;
            var isvLockedFilter = expression.Compile();

            var removedIsvUpdates = systemUpdates.Where(update => isvLockedFilter.Invoke(new SoftwareComponentFilter(update)));
			return systemUpdates.Except(removedIsvUpdates).ToList();
		}

		#endregion //Parsing Technical


		#endregion

		#region Map Objects Methods

		#region MapToIsvReportDevice

		/// <summary>
		/// Wraps the list mapping for one component; returns null when that component is skipped or
		/// fails to map.
		/// </summary>
		private static TorritixUpdatePackageInfo ConvertToTorritixUpdatePackageInfo(System.Uri baseLocationUri, ComponentInfo catalogComponent)
		{
			return MapToTorritixUpdateComponentInfos(new List<ComponentInfo>{ catalogComponent}, baseLocationUri).FirstOrDefault();
		}

		/// <summary>
		/// One ISVCertification per legacy entry, named from the ISV display name; entries are not
		/// merged, so two certifications with the same name stay separate.
		/// </summary>
		private static List<ISVCertification> MapToIsvCertification(List<Certification> legacyCertifications)
		{

			var certificationsGroupByNames = legacyCertifications.Select(cert => new {cert, name = cert.ISVInfo.Name.Display.Value}).Select(b => new {b, products = MapToIsvProduct(b.cert.ISVInfo.ISVProductList)});

			return certificationsGroupByNames.Select(bb => new ISVCertification(bb.b.name, bb.products)).ToList();
		}
		#endregion

		#region ConvertToTorritixUpdatePackageInfo

		/// <summary>
		/// A null tree gives a null dependency, which ApplyFilter treats as having no dependencies.
		/// Guid.Parse throws on a bad ComponentID, dropping the component in the caller.
		/// </summary>
		private static UpdateDependency MapToUpdateDependency(DependencyTreeNode legacyDependencies)
		{
			if (legacyDependencies == null)
			{
				return null;
			}

			var roots = legacyDependencies.RootComponentNode.Select(root => System.Guid.Parse(root.ComponentID)).ToList();
			var parents = legacyDependencies.ParentDependencyComponent.Select(parent => System.Guid.Parse(parent.ComponentID)).ToList();
			var children = legacyDependencies.ChildDependencyComponents.Select(child => System.Guid.Parse(child.ComponentID)).ToList();

			return new UpdateDependency(children, parents, roots);
		}

		/// <summary>
		/// uint.Parse and bool.Parse throw on malformed ProductID or AllVersions values; bool.Parse
		/// accepts "true" or "false" in any case.
		/// </summary>
		private static List<ISVProduct> MapToIsvProduct(List<Torritix.Obviria.Update.XmlModels.ISVProduct> legacyIsvProduct)
		{
			return legacyIsvProduct.Select(product => new ISVProduct(uint.Parse(product.ProductID), product.Display.Value, bool.Parse(product.AllVersions), product.Version)).ToList();
		}
		/// <summary>
		/// Picks the hash entry whose Algorithm string sorts last under the default string
		/// comparer. Example: with "SHA256" and "MD5" entries, the SHA256 entry wins. With no
		/// entries it falls back to the legacy MD5 value.
		/// </summary>
		private static string MapHash(SoftwareComponent softwareComponent)
		{
			ComponentHash hashObject = softwareComponent?.Cryptography?.Hashes?
										.OrderByDescending(item => item.Algorithm)
										.FirstOrDefault();
			if (hashObject != null)
			{
				return hashObject.Hash;
			}
			else if (softwareComponent != null)
			{
				return softwareComponent.Md5HashValue;
			}

			return null;
		}
		/// <summary>
		/// The algorithm name is parsed ignoring case. When it cannot be parsed and no legacy MD5
		/// value exists, the exception makes MapToTorritixUpdateComponentInfos drop the component.
		/// </summary>
		private static HashAlgorithm MapAlgorithm(SoftwareComponent softwareComponent)
		{
			ComponentHash hashObject = softwareComponent?.Cryptography?.Hashes?
										.OrderByDescending(item => item.Algorithm)
										.FirstOrDefault();

			HashAlgorithm algorithm;
			if (hashObject != null && Enum.TryParse(hashObject.Algorithm, true, out algorithm))
			{
				return algorithm;
			}

			if (!string.IsNullOrWhiteSpace(softwareComponent?.Md5HashValue))
			{
				//The legacy MD5 values didn't have the "Algorithm" attribute,
				//so default here to avoid breaking backcompat
				return HashAlgorithm.Md5;
			}
			throw new InvalidEnumArgumentException();
		}

		/// <summary>
		/// True only for Inventory; every other applicability value maps to false.
		/// </summary>
		private static bool MapToIsInventoryComponent(SystemApplicabilityType catalogComponentSystemApplicability)
		{
			return catalogComponentSystemApplicability == SystemApplicabilityType.Inventory;
		}

		/// <summary>
		/// Case-sensitive; an unknown name throws ArgumentException and null throws
		/// ArgumentNullException.
		/// </summary>
		private static T ParseEnum<T>(string value)
		{
			return (T)System.Enum.Parse(typeof(T), value);
		}

		#endregion

		#endregion Map Objects Methods
	}
}
