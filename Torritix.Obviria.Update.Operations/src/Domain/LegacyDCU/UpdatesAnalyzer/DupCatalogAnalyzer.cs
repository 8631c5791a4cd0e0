using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    /// <summary>
    /// Matches catalog components to the scanned inventory. A component applies through one of its
    /// devices: the inventory device with its componentID, else one with its PCI IDs, whose
    /// installed application of the component's type has an older version (for an ISV catalog: a
    /// different one). A component that names no device applies to every system it is for
    /// ("catalog" applicability). The components that applicable ones need (their devices'
    /// Dependency elements) form the dependency tree.
    /// </summary>
    public class DupCatalogAnalyzer
    {
        private const string ISV_DRIVER = "ISVDRVR";
        private const string DRIVER = "DRVR";

        private readonly ScanInventory _Inventory;
        private readonly CatalogInfo _CatalogInfo;
        private readonly ClientCatalogType _CatalogType;
        private readonly List<ComponentInfo> _Prerequisites = new List<ComponentInfo>();

        public DupCatalogAnalyzer(ScanInventory inventory, CatalogInfo catalogInfo, ClientCatalogType catalogType)
        {
            _Inventory = inventory;
            _CatalogInfo = catalogInfo;
            _CatalogType = catalogType;
        }

        /// <summary>
        /// The catalog's components (with the green-list ones it lacks) that apply to this system;
        /// with a forced release ID, only that release.
        /// </summary>
        public List<ComponentInfo> GetSystemUpdates(string forceUpdateReleaseId, List<SoftwareComponent> greenListComponents)
        {
            var candidates = _CatalogInfo.GetComponents();
            candidates.AddRange((greenListComponents ?? new List<SoftwareComponent>()).Where(green => candidates.All(component => component.Identifier != green.Identifier)));

            if (!string.IsNullOrEmpty(forceUpdateReleaseId))
            {
                candidates = candidates.Where(component => component.ReleaseID == forceUpdateReleaseId).ToList();
            }

            return GetApplicableComponents(candidates.GetSystemComponents(_Inventory), true, true);
        }

        /// <summary>
        /// The components of the list that apply to this system.
        /// </summary>
        public List<SoftwareComponent> GetApplicableSoftwareComponents(List<SoftwareComponent> components)
        {
            return ApplicableSystemUpdates(components.GetSystemComponents(_Inventory), true, true);
        }

        /// <summary>
        /// The components that an inventory device takes: with isVersionCheckRequired only when
        /// their version is newer than the installed one; with isCatalogApplicabilityAllowed also
        /// those that name no device.
        /// </summary>
        public List<SoftwareComponent> ApplicableSystemUpdates(List<SoftwareComponent> components, bool isVersionCheckRequired, bool isCatalogApplicabilityAllowed)
        {
            return GetApplicableComponents(components, isVersionCheckRequired, isCatalogApplicabilityAllowed).ToSoftwareComponent();
        }

        /// <summary>
        /// Links each update to the updates (or applicable prerequisites) that its devices depend
        /// on. Only components in a dependency relation get a tree node.
        /// </summary>
        public List<ComponentInfo> GetDependencyInformation(List<ComponentInfo> updates)
        {
            var prerequisiteComponents = _CatalogInfo.Manifest?.Prerequisites?.SoftwareComponents ?? new List<SoftwareComponent>();
            var prerequisites = GetApplicableComponents(prerequisiteComponents.GetSystemComponents(_Inventory), true, true);

            var requires = new Dictionary<ComponentInfo, List<ComponentInfo>>();
            var pending = new Queue<ComponentInfo>(updates);
            while (pending.Count > 0)
            {
                var component = pending.Dequeue();
                foreach (var identifier in GetDependencyIdentifiers(component))
                {
                    var required = updates.FirstOrDefault(update => update.SoftwareComponent.Identifier == identifier)
                        ?? _Prerequisites.FirstOrDefault(prerequisite => prerequisite.SoftwareComponent.Identifier == identifier);
                    if (required == null)
                    {
                        required = prerequisites.FirstOrDefault(prerequisite => prerequisite.SoftwareComponent.Identifier == identifier);
                        if (required == null)
                        {
                            continue;
                        }
                        required.PrerequisiteFor = component;
                        _Prerequisites.Add(required);
                        pending.Enqueue(required);
                    }

                    if (required != component)
                    {
                        GetOrAdd(requires, component).Add(required);
                    }
                }
            }

            var related = requires.Keys.Concat(requires.Values.SelectMany(list => list)).Distinct().ToList();
            var nodes = related.ToDictionary(component => component, component => new DependencyTreeNode(component, component.SoftwareComponent.Identifier, new List<DependencyTreeNode>(), new List<DependencyTreeNode>(), new List<DependencyTreeNode>()));
            foreach (var pair in requires)
            {
                foreach (var required in pair.Value.Distinct())
                {
                    nodes[pair.Key].ChildDependencyComponents.Add(nodes[required]);
                    nodes[required].ParentDependencyComponent.Add(nodes[pair.Key]);
                }
            }

            foreach (var node in nodes.Values)
            {
                node.RootComponentNode.AddRange(GetRoots(node, new HashSet<DependencyTreeNode>()).Distinct());
                node.Component.Dependency = node;
                node.Component.HasDependency = node.ChildDependencyComponents.Count > 0;
                node.Component.IsDependency = node.ParentDependencyComponent.Count > 0;
            }

            return updates;
        }

        /// <summary>
        /// The updates followed by the prerequisites that GetDependencyInformation took in.
        /// </summary>
        public List<ComponentInfo> GetPrerequisiteComponents(List<ComponentInfo> updates)
        {
            return updates.Concat(_Prerequisites.Where(prerequisite => !updates.Contains(prerequisite))).ToList();
        }

        /// <summary>
        /// Takes the components with these release IDs out of the others' dependency trees; a
        /// component left without relations loses its tree.
        /// </summary>
        public static void RemoveNodesStartingAtRoot(List<ComponentInfo> components, List<string> releaseIds)
        {
            foreach (var component in components.Where(item => item.Dependency != null))
            {
                var node = component.Dependency;
                Predicate<DependencyTreeNode> isRemoved = item => releaseIds.Contains(item.Component.ReleaseID);
                node.ParentDependencyComponent.RemoveAll(isRemoved);
                node.ChildDependencyComponents.RemoveAll(isRemoved);
                node.RootComponentNode.RemoveAll(isRemoved);

                component.HasDependency = node.ChildDependencyComponents.Count > 0;
                component.IsDependency = node.ParentDependencyComponent.Count > 0;
                if (!component.HasDependency && !component.IsDependency)
                {
                    component.Dependency = null;
                }
            }
        }

        private List<ComponentInfo> GetApplicableComponents(List<SoftwareComponent> components, bool isVersionCheckRequired, bool isCatalogApplicabilityAllowed)
        {
            var applicable = new List<ComponentInfo>();
            foreach (var component in components)
            {
                var devices = component.SupportedDevices?.Devices;
                if (devices == null || devices.Count == 0)
                {
                    if (isCatalogApplicabilityAllowed)
                    {
                        applicable.Add(new ComponentInfo(component) { SystemApplicability = SystemApplicabilityType.Catalog });
                    }
                }
                else if (devices.Any(device => GetDeviceUpdateResult(component, device, isVersionCheckRequired).IsUpdate))
                {
                    applicable.Add(new ComponentInfo(component) { SystemApplicability = SystemApplicabilityType.Inventory });
                }
            }
            return applicable;
        }

        private ComponentDeviceUpdateResult GetDeviceUpdateResult(SoftwareComponent component, ComponentDevice device, bool isVersionCheckRequired)
        {
            var result = new ComponentDeviceUpdateResult
            {
                CatalogName = component.Name?.Display?.Value ?? string.Empty,
                CatalogVersion = component.VendorVersion ?? string.Empty,
                ComponentID = device.ComponentID ?? string.Empty
            };

            // GetDevice reads the inventory's device list, which GetSystemDevices fills.
            _Inventory.GetSystemDevices();
            var inventoryDevice = _Inventory.GetDevice(null, null, null, null, device.ComponentID);
            result.IsComponentIdMatch = inventoryDevice != null;
            if (inventoryDevice == null)
            {
                inventoryDevice = device.PCI.Select(pci => _Inventory.GetDevice(pci.DeviceID, pci.SubDeviceID, pci.SubVendorID, pci.VendorID, null)).FirstOrDefault(match => match != null);
                result.IsPciInfoMatch = inventoryDevice != null;
            }
            if (inventoryDevice == null)
            {
                return result;
            }

            result.CatalogComponentDeviceId = inventoryDevice.ComponentID;
            result.ICDevName = inventoryDevice.Display;

            var componentType = component.ComponentType?.Value == ISV_DRIVER ? DRIVER : component.ComponentType?.Value;
            var application = inventoryDevice.DeviceApplications.FirstOrDefault(item => string.Equals(item.ComponentType, componentType, StringComparison.OrdinalIgnoreCase));
            if (application == null)
            {
                return result;
            }

            result.ICVersion = application.Version;
            var comparison = Versioning.VersionCompare(result.CatalogVersion, application.Version);
            result.IsUpdate = !isVersionCheckRequired
                || (_CatalogType == ClientCatalogType.Isv ? comparison != VersionCompareResult.VersionEqual : comparison == VersionCompareResult.VersionGreater);
            return result;
        }

        private static IEnumerable<string> GetDependencyIdentifiers(ComponentInfo component)
        {
            return (component.SoftwareComponent.SupportedDevices?.Devices ?? new List<ComponentDevice>())
                .SelectMany(device => device.Dependencies)
                .Select(dependency => dependency.Identifier)
                .Distinct();
        }

        /// <summary>
        /// The topmost components above the node; none for a node that nothing requires.
        /// </summary>
        private static IEnumerable<DependencyTreeNode> GetRoots(DependencyTreeNode node, HashSet<DependencyTreeNode> visited)
        {
            foreach (var parent in node.ParentDependencyComponent.Where(visited.Add))
            {
                if (parent.ParentDependencyComponent.Count == 0)
                {
                    yield return parent;
                }
                foreach (var root in GetRoots(parent, visited))
                {
                    yield return root;
                }
            }
        }

        private static List<ComponentInfo> GetOrAdd(Dictionary<ComponentInfo, List<ComponentInfo>> dictionary, ComponentInfo key)
        {
            if (!dictionary.TryGetValue(key, out List<ComponentInfo> value))
            {
                dictionary[key] = value = new List<ComponentInfo>();
            }
            return value;
        }
    }
}
