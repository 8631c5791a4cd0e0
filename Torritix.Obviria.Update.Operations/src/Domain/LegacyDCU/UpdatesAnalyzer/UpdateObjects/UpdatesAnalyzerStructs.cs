/*
 * ComponentInfo wraps one catalog SoftwareComponent and derives display strings and enum
 * classifications from its raw fields. The analyzer sets flags on it such as the dependency
 * markers, the ISV lock and the prerequisite link. The two extension classes convert whole lists
 * between SoftwareComponent and ComponentInfo, so the analyzer can move between catalog data and
 * this view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Torritix.Obviria.Update.Operations.Domain.Models;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public class ComponentInfo
    {
        private SoftwareComponent _component;
        public DependencyTreeNode Dependency { get; set; }

        public bool HasDependency { get; set; }

        public bool IsDependency { get; set; }

        public bool RequiresRebootToContinue { get; set; }

        /// <summary>
        /// A dock dependency counts as a dock update. Otherwise the category value must equal "DK"
        /// in any letter case. A null component or category gives an empty string, which is not a
        /// dock update.
        /// </summary>
        public bool IsDockUpdate
        {
            get
            {
                if (IsDockDependency())
                {
                    return true;
                }

                return ((_component?.Category?.Value) ?? "").ToUpperInvariant() == "DK";
            }
        }

        /// <summary>
        /// Worked cases: a BIOS update with dependencies is a dock dependency only when none of its
        /// dependency children is also BIOS. A BIOS update without dependencies falls through to
        /// IsDependency. Any other type qualifies if it has dependencies or is one.
        /// </summary>
        private bool IsDockDependency()
        {
            if (UpdateType == ComponentUpdateType.BIOS)
            {
                if (HasDependency)
                {
                    // When HasDependency is true on a BIOS component, Dependency and its
                    // ChildDependencyComponents must be set, and each child must carry a
                    // Component.
                    return !Dependency.ChildDependencyComponents.Any(child => {
                        return child.Component.UpdateType == ComponentUpdateType.BIOS;
                    });
                }
            }
            else
            {
                // && binds tighter than ||, and UpdateType is already non-BIOS in this branch, so
                // this reduces to HasDependency || IsDependency.
                return (UpdateType != ComponentUpdateType.BIOS) && HasDependency || IsDependency;
            }
            return IsDependency;
        }

        public SystemApplicabilityType SystemApplicability { get; set; }
        public bool IsIsvLocked { get; set; }
        public ComponentInfo PrerequisiteFor { get; set; }

        public string ReleaseID => _component.ReleaseID ?? string.Empty;


        /// <summary>
        /// An empty display name falls back to the manifest file name without its extension.
        /// Otherwise version suffixes are stripped, for example "Audio Driver, v2.1" with
        /// VendorVersion "2.1" becomes "Audio Driver".
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(_component.Name.Display.Value))
                    return Path.GetFileNameWithoutExtension(_component.ManifestPath);

                var name = _component.Name.Display.Value;
                // The version strings are inserted into the pattern without escaping, so a dot in
                // a version matches any character.
                name = Regex.Replace(name, $",\\s*{_component.TorritixVersion}", string.Empty);
                name = Regex.Replace(name, $",\\s*(v|v.){_component.VendorVersion}", string.Empty,
                    RegexOptions.IgnoreCase);
                name = Regex.Replace(name, $",\\s*{_component.VendorVersion}", string.Empty);
                name = name.Trim();

                return name;
            }
        }


        public string Date => _component.ReleaseDate ?? string.Empty;

        public string Version => _component.VendorVersion ?? string.Empty;

        public ComponentISVCertifications ISVCertifications { get; set; }

        public bool HasSupportedDeviceComponentId(string componentId)
        {
            if (_component?.SupportedDevices?.Devices == null)
            {
                return false;
            }
            // True when any supported device's ComponentID equals the given id exactly, using
            // case-sensitive string equality.
            return _component.SupportedDevices.Devices.Any((device) => device.ComponentID == componentId);
        }

        /// <summary>
        /// Worked cases: Torritix "1.2.0" and vendor "A05" give "1.2.0 (A05)". Equal versions give
        /// the vendor version. Only one present gives that one. Both empty give "NA".
        /// </summary>
        public string DisplayVersion
        {
            get
            {
                var torritixVersion = string.IsNullOrEmpty(_component.TorritixVersion) ? string.Empty : _component.TorritixVersion;
                var vendorVersion = string.IsNullOrEmpty(_component.VendorVersion) ? string.Empty : _component.VendorVersion;
                string displayVersion;

                if (torritixVersion != vendorVersion && torritixVersion.Length > 0 && vendorVersion.Length > 0)
                {
                    displayVersion = $"{torritixVersion} ({vendorVersion})";
                }
                else
                {
                    if (torritixVersion.Length == 0 && vendorVersion.Length == 0)
                    {
                        displayVersion = "NA";
                    }
                    else
                    {
                        displayVersion = vendorVersion.Length == 0 ? torritixVersion : vendorVersion;
                    }
                }
                return displayVersion;
            }
        }

        public string DisplayUpdateType => _component.ComponentType.Display.Value ?? string.Empty;

        /// <summary>
        /// Classifies by the upper-cased display type text, so "Driver" and "DRIVER" both map to
        /// Driver. Any unlisted text, including an empty string, maps to Unknown.
        /// </summary>
        public ComponentUpdateType UpdateType
        {
            get
            {
                string componentType = DisplayUpdateType.ToUpper();
                switch (componentType)
                {
                    case "APPLICATION":
                        return ComponentUpdateType.Application;
                    case "DRIVER":
                        return ComponentUpdateType.Driver;
                    case "FIRMWARE":
                        return ComponentUpdateType.Firmware;
                    case "BIOS":
                        return ComponentUpdateType.BIOS;
                    case "PATCH/UPGRADE":
                        return ComponentUpdateType.Patch;
                    case "UTILITY":
                        return ComponentUpdateType.Utility;
                    default:
                        return ComponentUpdateType.Unknown;
                }
            }
        }

        public string DisplayUrgency => Urgency.ToString();

        /// <summary>
        /// The criticality codes map as "2" to Urgent, "1" to Recommended and "3" to Optional. An
        /// empty value or any other code also yields Optional.
        /// </summary>
        public ComponentUrgencyType Urgency
        {
            get
            {
                if (!string.IsNullOrEmpty(_component.Criticality.Value))
                {
                    switch (_component.Criticality.Value)
                    {
                        case "2":
                            return ComponentUrgencyType.Urgent;
                        case "1":
                            return ComponentUrgencyType.Recommended;
                        case "3":
                            return ComponentUrgencyType.Optional;
                    }
                }

                return ComponentUrgencyType.Optional;
            }
        }

        public string Description => _component.Description.Display.Value ?? string.Empty;

        public string Category => _component.Category.Display ?? string.Empty;

        public string FilePath => _component.FilePath ?? string.Empty;


        public string FileSize => DownloadSize.ToString();

        public long DownloadSize => _component.Size;

        public SoftwareComponent SoftwareComponent => _component;

        /// <summary>
        /// Starts as an empty list, and the constructor replaces it with the component's own list
        /// when a component is given.
        /// </summary>
        public List<ISVDataReport> ISVDataReports = new List<ISVDataReport>();

        /// <summary>
        /// A null component is accepted here and leaves ISVCertifications unset and ISVDataReports
        /// empty.
        /// </summary>
        public ComponentInfo(SoftwareComponent component)
        {
            _component = component;
            if (component != null)
            {
                ISVCertifications = component.ISVCertifications;
                ISVDataReports = component.ISVDataReports;
            }
        }

        public override string ToString()
        {
            // Formats as release ID, name and display version, for example "ABC12 Audio Driver
            // (1.2.0 (A05))".
            return $"{ReleaseID} {Name} ({DisplayVersion})";
        }
    }

    public static class ComponentInfoExtentions
    {
        /// <summary>
        /// Unwraps each ComponentInfo back to its SoftwareComponent, keeping the order.
        /// </summary>
        public static List<SoftwareComponent> ToSoftwareComponent(this List<ComponentInfo> componentInfos)
        {
            return componentInfos.Select(info => info.SoftwareComponent).ToList();
        }
    }

    public static class SoftwareComponentExtentions
    {
        /// <summary>
        /// Wraps each component in a new ComponentInfo, keeping the order, so flags set on earlier
        /// wrappers are not carried over.
        /// </summary>
        public static List<ComponentInfo> ToComponentInfo(this List<SoftwareComponent> components)
        {
            var result = new List<ComponentInfo>();
            components.ForEach(component =>
                                   {
                                       result.Add(new ComponentInfo (component));
                                   }
            );
            return result;
        }
    }
}
