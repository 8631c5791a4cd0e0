/*
 * UpdatesAnalyzer stores its paths and options at construction and uses them to build the list of
 * applicable updates for one system. DetermineUpdates reads the inventory and catalogs into a
 * DupCatalogAnalyzer and, except for ISV catalogs, loads a PrecedenceCatalog. It then runs a fixed
 * pipeline: green list candidates, system updates, locked removal, ISV lock flags, the ISV-only
 * filter, the black list, the delay filter, dependency data and prerequisites.
 * GetHiddenApplicableUpdates instead starts from the precedence catalog's hidden list with an
 * empty CatalogInfo. Both methods return an empty list when the inventory file is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;
using ComponentUrgencyType = Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects.ComponentUrgencyType;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    public class UpdatesAnalyzer
    {
        /// <summary>
        /// Selects which precedence steps run. Greenlist and Blacklist enable those lists, and
        /// Ignore skips the delay filter.
        /// </summary>
        private readonly PrecedenceFlags _capabilities;
        private readonly string _forceSingleUpdateId;
        private readonly string _catalogPath;
        private readonly string _isvCatalogPath;
        private readonly string _precedenceCatalogPath;
        private readonly string _inventoryFilePath;
        /// <summary>
        /// Number of days passed to PrecedenceCatalog.RemoveDelayedComponents together with the
        /// test date.
        /// </summary>
        private readonly int _installDelayInDays;
        private readonly ClientCatalogType _catalogType;
        /// <summary>
        /// Device component IDs checked by FlagAsIsvLocked. Null or empty means nothing is
        /// ISV-locked.
        /// </summary>
        private readonly List<string> _ignoredComponentIds;
        /// <summary>
        /// When true, RemovedLockedComponents and FlagAsIsvLocked return their input without
        /// checking locks.
        /// </summary>
        private readonly bool _isCustomListsIgnored;

        public UpdatesAnalyzer(
            string inventoryFilePath,
            string catalogPath,
            string isvCatalogPath,
            string precedenceCatalogPath,
            PrecedenceFlags capabilities,
            ClientCatalogType catalogType,
            List<string> ignoreComponentIdList = null,
            string forceSingleUpdate = "",
            int installDelayInDays = 0,
            bool isCustomListIgnored = false)
        {
            _inventoryFilePath = inventoryFilePath;
            _catalogPath = catalogPath;
            _isvCatalogPath = isvCatalogPath;
            _precedenceCatalogPath = precedenceCatalogPath;
            _catalogType = catalogType;
            _ignoredComponentIds = ignoreComponentIdList;
            _capabilities = capabilities;
            _forceSingleUpdateId = forceSingleUpdate;
            _installDelayInDays = installDelayInDays;
            _isCustomListsIgnored = isCustomListIgnored;
        }

        /// <summary>
        ///     Compares the contents of the catalog file to the inventory
        ///     file and produces a list of ComponentInfo objects
        ///     for updates that are applicable to the system.
        /// </summary>
        public List<ComponentInfo> DetermineUpdates(DateTime testDate = default(DateTime))
        {
            // A missing inventory gives an empty result and no exception, although
            // Utils.GetInventoryData would throw for the same path.
            if (string.IsNullOrWhiteSpace(_inventoryFilePath) || !System.IO.File.Exists(_inventoryFilePath))
            {
                return new List<ComponentInfo>();
            }

            // A caller can pass a fixed date so that delay evaluation gives the same result on
            // every run.
            if (testDate == default(DateTime))
            {
                testDate = DateTime.Now;
            }
            try
            {
                //Gets Catalog and Inventory Information.
                var dupAnalyzer = new DupCatalogAnalyzer(Utils.GetInventoryData(_inventoryFilePath), GetCatalogData(), _catalogType);

                //set up precedence catalog. No Precedence catalog for ISV catalogs.
                var precedenceCatalog = _catalogType != ClientCatalogType.Isv ? new PrecedenceCatalog(_precedenceCatalogPath) : null;
                
                
                // Stays empty unless the Greenlist flag is set and a green list exists, so
                // GetSystemUpdates then receives no green list candidates.
                var greenListUpdates = new List<SoftwareComponent>();
                if (_capabilities.HasFlag(PrecedenceFlags.Greenlist))
                {
                    if (precedenceCatalog?.GreenList != null)
                    {
                        greenListUpdates = dupAnalyzer.GetApplicableSoftwareComponents(precedenceCatalog.GreenList);
                        // The green list is narrowed to entries that apply to this system before
                        // it is logged.
                        precedenceCatalog.GreenList = greenListUpdates;
                        precedenceCatalog.LogGreenListItems();
                    }
                }

                //Get Updates Information
                //We are no longer getting greenlist system updates here, because unconditionally adding greenlist items to the finalized list of updates bypasses a lot of important logic about component validation.
                //Instead, we move the candidate greenlist components to the catalog and then let the analyzer find system updates from the catalog with updated greenlist capability.
                List<ComponentInfo> updates = dupAnalyzer.GetSystemUpdates(_forceSingleUpdateId, greenListUpdates);
                // Locked components are removed first. FlagAsIsvLocked then resets and recomputes
                // IsIsvLocked on what remains.
                updates = RemovedLockedComponents(updates);
                updates = FlagAsIsvLocked(updates);

                if (_catalogType == ClientCatalogType.Isv)
                {
                    // For ISV catalogs, components with no certification entries are dropped after
                    // locking has been applied.
                    updates = RemoveNonIsvComponents(updates);
                }

                //Evaluate Blacklist
                //Don't "evaluate" if Blacklist not enabled; do "evaluate" if list is empty due to fails to read or no items configured yet.
                if (_capabilities.HasFlag(PrecedenceFlags.Blacklist))
                {
                    // ISV catalogs have no precedence catalog, so both the black list and the
                    // delay step are skipped for them.
                    if (precedenceCatalog?.BlackList != null)
                    {
                        var applicableBlackListUpdates = dupAnalyzer.GetApplicableSoftwareComponents(precedenceCatalog.BlackList);
                        precedenceCatalog.BlackList = applicableBlackListUpdates;

                        var blacklistedUpdates = precedenceCatalog.RemoveBlackListComponents(updates);
                        // A null result from RemoveBlackListComponents keeps the current list
                        // unchanged, and the same fallback applies to the delay step below.
                        updates = blacklistedUpdates ?? updates;
                    }
                }

                //Evaluate Delay Preferences
                //Don't "evaluate" if Delay List not enabled; do "evaluate" if list is empty due to fails to read or no items configured yet.
                if (!_capabilities.HasFlag(PrecedenceFlags.Ignore) && precedenceCatalog != null)
                {
                    // Whether the green list is enabled is passed along, so the delay evaluation
                    // can treat green list items differently.
                    var delayedUpdates = precedenceCatalog.RemoveDelayedComponents(_installDelayInDays, updates, testDate, _capabilities.HasFlag((PrecedenceFlags.Greenlist)));
                    updates = delayedUpdates ?? updates;
                }

                //Add dependency Information (datawise)
                if (updates?.Count > 0)
                {
                    // Dependency data is added only to a non-empty list. GetPrerequisiteComponents
                    // still runs on any list, including an empty one.
                    updates = dupAnalyzer.GetDependencyInformation(updates);
                }

                //Produce final list of components
                updates = dupAnalyzer.GetPrerequisiteComponents(updates);

                return updates;
            }
            catch (Exception ex)
            {
                // Logs both paths and the exception, then rethrows with throw;, which keeps the
                // original stack trace for the caller.
                System.Diagnostics.Trace.WriteLine($"CatalogPath {this._catalogPath}");
                System.Diagnostics.Trace.WriteLine($"InventoryPath {this._inventoryFilePath}");
                System.Diagnostics.Trace.WriteLine(ex);
                System.Diagnostics.Trace.WriteLine($"Error :{ex.GetType()}");
                throw;
            }
        }

        /// <summary>
        /// Here the precedence catalog is created for every catalog type, and the
        /// DupCatalogAnalyzer gets an empty CatalogInfo because all candidates come from the hidden
        /// list.
        /// </summary>
        public List<ComponentInfo> GetHiddenApplicableUpdates()
        {
            var updates = new List<ComponentInfo>();

            // detect updates only if inventory file exists
            if (string.IsNullOrWhiteSpace(_inventoryFilePath) || !System.IO.File.Exists(_inventoryFilePath))
            {
                return new List<ComponentInfo>();
            }

            var scanInventory = Utils.GetInventoryData(_inventoryFilePath);
            var catalogInfo = new CatalogInfo();

            var dupAnalyzer = new DupCatalogAnalyzer(scanInventory, catalogInfo, _catalogType);

            //set up precedence catalog.
            var precedenceCatalog = new PrecedenceCatalog(_precedenceCatalogPath);

            var solutionUpdates = new List<SoftwareComponent>();
            {
                if (precedenceCatalog.HiddenList != null)
                {
                    solutionUpdates = precedenceCatalog.HiddenList;
                }
            }

            // Narrows the hidden list to the components that match this system's scan inventory.
            var inventorySystemUpdates =  solutionUpdates.GetSystemComponents(scanInventory);

            //validate HiddenComponents
            if (inventorySystemUpdates?.Count <= 0)
            {
                // No hidden updates for this system.
                return updates;
            }

            // Keeps a component only if every supported device has no dependencies. A component
            // whose device list is empty passes, because All is true on an empty sequence.
            var dependencyLessUpdates = inventorySystemUpdates.Where((update) => update.SupportedDevices.Devices.All((x) => x.Dependencies.Count == 0) ).ToList();

            if (dependencyLessUpdates.Count <= 0)
            {
                // Update/Driverpack not compatible with software
                return updates;
            }

            // Get detials of applicable updates

            updates = dupAnalyzer.ApplicableSystemUpdates(dependencyLessUpdates, true, false).ToComponentInfo();

            // Locked components are removed. No ISV lock flags, black list or delay filter are
            // applied on this path.
            updates = RemovedLockedComponents(updates);

            return updates;
        }
        /// <summary>
        /// Logs the count and release IDs of components with a null or empty certification list,
        /// then returns only those with at least one entry. For example, three components of which
        /// one lacks certifications log "1 ISV updates…" and return two.
        /// </summary>
        private static List<ComponentInfo> RemoveNonIsvComponents(List<ComponentInfo> components)
        {
            var nonIsvComponents = components.Where(component => component.ISVCertifications?.ISVCertificationList == null
                                                                 || component.ISVCertifications.ISVCertificationList.Count < 1);

            // Materializes the query once, so Any and Count do not each run the filter again.
            IList<ComponentInfo> removedComponents = nonIsvComponents as IList<ComponentInfo> ?? nonIsvComponents.ToList();
            if (removedComponents.Any())
            {
                string ids = string.Join(", ", removedComponents.Select(component => component.ReleaseID).ToArray());

                System.Diagnostics.Trace.WriteLine($"{removedComponents.Count} ISV updates found in ISV " +
                                                   "catalog with no certification data. ReleaseIDs: " +
                                                   $"{ids}");
            }

            components = components.Where(component => component.ISVCertifications?.ISVCertificationList != null &&
                                                       component.ISVCertifications.ISVCertificationList.Any()).ToList();
            return components;
        }

        /// <summary>
        /// Each component's ReleaseID is checked with IgnoreList.CheckIfUpdateLocked. The list is
        /// rebuilt only when at least one is locked.
        /// </summary>
        private List<ComponentInfo> RemovedLockedComponents(List<ComponentInfo> components)
        {
            if (this._isCustomListsIgnored)
            {
                // There are no locked components.
                return components;
            }

            //Get all locked components
            var lockedComponents = components.Where(component => IgnoreList.CheckIfUpdateLocked(component.ReleaseID)).ToList();

            if (lockedComponents.Count >= 1)
            {
                // Remove locked components from the updates list
                components = RemoveInstalledComponents(components, lockedComponents);
            }
            return components;
        }


        /// <summary>
        /// Except uses ComponentInfo's default reference equality, so only the same instances are
        /// removed. Their release IDs then go to DupCatalogAnalyzer.RemoveNodesStartingAtRoot
        /// together with the remaining list.
        /// </summary>
        private static List<ComponentInfo> RemoveInstalledComponents(IEnumerable<ComponentInfo> components, List<ComponentInfo> installedComponents)
        {
            var installedComponentIds = installedComponents.Select(component => component.SoftwareComponent.ReleaseID).ToList();

            var finalUpdates = components.Except(installedComponents).ToList();

            DupCatalogAnalyzer.RemoveNodesStartingAtRoot(finalUpdates, installedComponentIds);
            return finalUpdates;
        }

        /// <summary>
        /// Clears every IsIsvLocked flag and then sets it for components of raw type "ISVDRVR" or
        /// "DRVR" that have a supported device whose ComponentID is in the ignored list. For
        /// example, a DRVR component supporting device "1234", with "1234" ignored, becomes locked.
        /// </summary>
        private List<ComponentInfo> FlagAsIsvLocked(List<ComponentInfo> components)
        {
            if (components == null)
            {
                return null;
            }

            // In the base case, no component is ISV-locked.
            components.ForEach((x) => { x.IsIsvLocked = false; });

            if (this._isCustomListsIgnored)
            {
                // There are no ISV-locked components.
                return components;
            }

            if (this._ignoredComponentIds == null || !this._ignoredComponentIds.Any())
            {
                // no ignored components were found.
                return components;
            }

            foreach (ComponentInfo component in components)
            {
                foreach (string ignoredComponentId in this._ignoredComponentIds)
                {
                    // Compares the raw ComponentType value and not the display text that
                    // UpdateType uses.
                    string componentType = component.SoftwareComponent.ComponentType.Value;

                    if (component.HasSupportedDeviceComponentId  (ignoredComponentId))
                    {
                        // This component is subject to ISV-lock.
                        if (componentType == "ISVDRVR" || componentType == "DRVR")
                        {
                            component.IsIsvLocked = true;
                        }
                    }
                }
            }
            return components;
        }

        /// <summary>
        ///     Reads both the base catalog and the ISV catalog into a CatalogInfo object.
        /// </summary>
        private CatalogInfo GetCatalogData()
        {
            var path = _catalogPath;
            Uri result;
            if (Uri.TryCreate(path, UriKind.Absolute, out result))
                path = result.LocalPath;
            // The base and ISV catalogs are loaded together according to the catalog type, and the
            // result becomes the Manifest of a new CatalogInfo.
            var dul = CatalogInfo.LoadCatalogFile(path, _isvCatalogPath, _catalogType);      

            var catalogInfo = new CatalogInfo
            { Manifest = dul };

            return catalogInfo;
        }

        /// <summary>
        /// Filters components first by this system's ID and then by the inventory's operating
        /// system. It returns an empty list when either step yields nothing, so null is never
        /// returned.
        /// </summary>
        private List<SoftwareComponent> GetSystemAndOSSpecificUpdates(List<SoftwareComponent> components, ScanInventory icData)
        {
            List<SoftwareComponent> osSpecificUpdates = new List<SoftwareComponent>();

            string systemId = icData.GetSystemID();

            List<SoftwareComponent> systemIdspecificUpdates = DupCatalogManifestExtensions.GetInventorySystemIdComponents(components, true, systemId);
            if (systemIdspecificUpdates != null && systemIdspecificUpdates.Count > 0)
            {
                InvColOperatingSystem osData = icData.GetOperatingSystemInfo();
                List<SoftwareComponent> osSpecificLessUpdates = DupCatalogManifestExtensions.GetInventoryOsComponents(systemIdspecificUpdates, osData);
                if (osSpecificLessUpdates != null && osSpecificLessUpdates.Count > 0)
                {
                    osSpecificUpdates = osSpecificLessUpdates;
                }
            }

            return osSpecificUpdates;
        }
    }
}
