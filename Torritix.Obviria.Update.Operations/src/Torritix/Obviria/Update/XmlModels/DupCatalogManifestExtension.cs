/*
 * Narrows a DUP catalog's software components to those that fit a scanned system, and maps ISV
 * product entries read from XML. The filters run as a chain: a path check (manifest overload
 * only), removal of the Linux package type, a match of the inventory system ID against each
 * supported model, then a match on CPU architecture, vendor and OS version. The ID and OS filters
 * use Parallel.ForEach and add to a shared list under a lock, so the returned order need not
 * follow the catalog order. In this chain, components that declare no models or no operating
 * systems pass the respective filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common.ICObjects;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.XmlModels
{
    public static class DupCatalogManifestExtensions
    {
        #region Variables

        /// <summary>
        /// Space-separated package type codes treated as Linux; RemoveLinuxComponents drops
        /// components whose type equals the code here.
        /// </summary>
        private const string LinuxPkgcode = "LLXP";
        /// <summary>
        /// Passed as includeUndefined, so components listing no supported models always survive the
        /// system ID filter in both GetSystemComponents overloads.
        /// </summary>
        private const bool IncludeUndefinedComponents = true;

        #endregion

        #region Methods (Public)

        public static List<SoftwareComponent> GetSystemComponents(this DupCatalogManifest manifest, ScanInventory inventory)
        {
            // Components whose ManifestPath contains ".." are dropped before any other filter; the
            // list overload below has no such check.
            var filteredComponentsByPath = new List<SoftwareComponent>(
                from component in manifest.SoftwareComponents
                where (!component.ManifestPath.Contains(@"..")) // Do not allow ".." to appear in a component path.
                select component);
            // The innermost call runs first: Linux removal, then the system ID match, and that
            // result feeds the OS filter.
            var osComponents = GetInventoryOsComponents(
                GetInventorySystemIdComponents(
                    listComponents: RemoveLinuxComponents(filteredComponentsByPath),
                    includeUndefined: IncludeUndefinedComponents,
                    systemId: inventory.GetSystemID()),
                inventory.GetOperatingSystemInfo());

            return osComponents;
        }

        /// <summary>
        /// Same chain as the manifest overload, applied to an existing list; reassigning components
        /// changes only the local reference, not the caller's list.
        /// </summary>
        public static List<SoftwareComponent> GetSystemComponents(this List<SoftwareComponent> components, ScanInventory inventory)
        {
            components = RemoveLinuxComponents(components);
            // Get all components matching the on-system Platform BIOS ID
            string platformBiosId = inventory.GetSystemID();
            var systemIdOnlyCatalog = GetInventorySystemIdComponents(components, IncludeUndefinedComponents, platformBiosId);
               
            // Get all components matching the on-system operating system.
            var operatingSystem = inventory.GetOperatingSystemInfo();
            var osComponents = GetInventoryOsComponents(systemIdOnlyCatalog, operatingSystem);

            return osComponents;
        }

        public static List<SoftwareComponent> GetInventorySystemIdComponents(List<SoftwareComponent> listComponents,
                                                                             bool includeUndefined,
                                                                             string systemId)
        {
            var meshedList = new List<SoftwareComponent>();
            var sync = new object();
            try
            {
                // List<T> is not thread-safe, so every Add is taken under the shared sync lock;
                // the order of meshedList depends on thread scheduling.
                Parallel.ForEach(listComponents, component =>
                {
                    var invId = systemId;
                    var models = new List<ComponentModel>();
                    // Models of all brands are flattened, so a match under any brand qualifies the
                    // component.
                    if (component.SupportedSystems != null)
                    {
                        foreach (var brand in component.SupportedSystems.Brands)
                        {
                            models.AddRange(brand.Models);
                        }
                    }

                    if (models.Count > 0)
                    {
                        foreach (var model in models)
                        {
                            if (SystemIDsAreSame(model.SystemID, invId))
                            {
                                // Do not allow concurrent access
                                lock (sync)
                                {
                                    meshedList.Add(component);
                                }
                                // Stops at the first matching model, so a component is added once
                                // even when several models share the ID.
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (includeUndefined) // Components without supported models are added when undefined ones are included
                        {
                            // Do not allow concurrent access
                            lock (sync)
                            {
                                meshedList.Add(component);
                            }
                        }
                    }
                });
            }
            catch (Exception ex1)
            {
                // Parallel.ForEach reports body exceptions as an AggregateException, which is
                // traced and rethrown unchanged.
                System.Diagnostics.Trace.WriteLine(ex1);
                throw;
            }
            return meshedList;
        }

        public static List<SoftwareComponent> GetInventoryOsComponents(List<SoftwareComponent> catalog, InvColOperatingSystem invOs)
        {
            var result = new List<SoftwareComponent>();
            var sync = new object();
            Parallel.ForEach(catalog, comp =>
            {
                // A component with a null or empty OS list is kept; otherwise it is kept when at
                // least one listed OS is not a mismatch, and the break prevents adding it twice.
                if (comp.SupportedOperatingSystems != null && comp.SupportedOperatingSystems.OSs.Count > 0)
                {
                    foreach (var os in comp.SupportedOperatingSystems.OSs)
                    {
                        if (!IsOsMismatch(os, invOs))
                        {
                            // Do not allow concurrent access
                            lock (sync)
                            {
                                result.Add(comp);
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Do not allow concurrent access
                    lock (sync)
                    {
                        result.Add(comp);
                    }
                }
            });

            return result;
        }

        #endregion Methods (Public)

        #region Methods (Private)

        /// <summary>
        /// Returns true when vendor or version differ (case-insensitive, current culture), or when
        /// the architecture differs and the component's architecture is not "all". Example: an
        /// empty component Arch becomes "x86", which mismatches an inventory Arch of "x64"; a
        /// component Arch of "All" accepts any inventory architecture.
        /// </summary>
        private static bool IsOsMismatch(ComponentOS componentOs, InvColOperatingSystem inventoryOs)
        {
            string compOsArch;

            compOsArch = componentOs.CpuArchitecture;
            if (string.IsNullOrEmpty(compOsArch)) // Pre Lx Preview 2 Catalog's don't have the Arch attribute.  Lx Comps are 32-bit
            {
                compOsArch = "x86";
            }

            bool archDoesNotMatch = !string.Equals(compOsArch, inventoryOs.Arch, StringComparison.CurrentCultureIgnoreCase);
            // True when the component architecture is anything other than "all"; only then does an
            // architecture difference count.
            bool allArch = compOsArch.ToLower() != "all";
            bool vendorDoesNotMatch = !string.Equals(componentOs.Vendor, inventoryOs.Vendor, StringComparison.CurrentCultureIgnoreCase);
            bool osVerDoesNotMatch = !string.Equals(componentOs.Version, inventoryOs.Version, StringComparison.CurrentCultureIgnoreCase);
            return (allArch && archDoesNotMatch ||
                    vendorDoesNotMatch ||
                    osVerDoesNotMatch);
        }


        private static List<SoftwareComponent> RemoveLinuxComponents(List<SoftwareComponent> listComponents)
        {
            var legancyCodes = LinuxPkgcode.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var componentsWithoutLinux = new List<SoftwareComponent>();
            for (int i = 0; i < legancyCodes.Length; i++)
            {
                string packageTypeCode = legancyCodes[i];
                componentsWithoutLinux = listComponents.FindAll(component => // This call already implicitly handles being called properly.  Case insensitive.
                                                     {
                                                         // PackageType is upper-cased before comparing, so
                                                         // "llxp" is removed as well as "LLXP".
                                                         return component.PackageType.ToUpper() != packageTypeCode;
                                                     });
            }
            return componentsWithoutLinux;
        }

        /// <summary>
        /// The parameter named platformBiosId receives the model's SystemID, while systemId is the
        /// inventory ID turned into the pattern. Leading zeros are ignored on both sides, but the
        /// match is case-sensitive.
        /// </summary>
        private static bool SystemIDsAreSame(string platformBiosId, string systemId)
        {
            bool found = false;
            Regex reg = new Regex(GetSystemIdRegEx(systemId), RegexOptions.CultureInvariant);
            if (reg.IsMatch(platformBiosId))
            {
                found = true;
            }
            return found;
        }

        private static string GetSystemIdRegEx(string id)
        {
            // Example: "0A1B" trims to "A1B", giving "^0*A1B$", which matches "A1B" and "00A1B"
            // but not "a1b".
            return string.Format("^0*{0}$", id.TrimStart('0'));
        }
        #endregion Methods (Private)
    }


    /// <summary>
    /// An ISV product read by XmlSerializer from the productID, allVersions and version attributes;
    /// the fields start empty, so an absent attribute leaves an empty string rather than null.
    /// </summary>
    public class ISVProduct : DisplayString
    {
        [XmlAttribute("productID")]
        public string ProductID = string.Empty;

        [XmlAttribute("allVersions")]
        public string AllVersions = string.Empty;

        [XmlAttribute("version")]
        public string Version = string.Empty;

        /// <summary>
        /// Shows only the inherited Display value, not the product ID or version.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}", Display.Value);
        }
    }
}
