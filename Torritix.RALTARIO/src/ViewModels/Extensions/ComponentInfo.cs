using System;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// An applicable update as the update view shows it: its catalog data and the urgency and type
    /// read from the catalog codes.
    /// </summary>
    public class ComponentInfo
    {
        public ComponentInfo(SoftwareComponent softwareComponent)
        {
            SoftwareComponent = softwareComponent;
        }

        public SoftwareComponent SoftwareComponent { get; }

        public string Name
        {
            get { return SoftwareComponent.Name?.ToString() ?? string.Empty; }
        }

        public string ReleaseID
        {
            get { return SoftwareComponent.ReleaseID; }
        }

        public long DownloadSize
        {
            get { return SoftwareComponent.Size; }
        }

        /// <summary>
        /// From the criticality's name (Critical, Recommended, Optional); Optional when missing.
        /// </summary>
        public ComponentUrgencyType Urgency
        {
            get
            {
                return Enum.TryParse(SoftwareComponent.Criticality?.ToString(), true, out ComponentUrgencyType urgency)
                    ? urgency
                    : ComponentUrgencyType.Optional;
            }
        }

        /// <summary>
        /// From the component type code (BIOS, DRVR, APAC, FRMW, UTIL); Other for any other code and
        /// Unknown without one.
        /// </summary>
        public ComponentUpdateType UpdateType
        {
            get
            {
                switch (SoftwareComponent.ComponentType?.Value?.ToUpperInvariant())
                {
                    case null:
                    case "":
                        return ComponentUpdateType.Unknown;
                    case "BIOS":
                        return ComponentUpdateType.Bios;
                    case "DRVR":
                        return ComponentUpdateType.Driver;
                    case "APAC":
                        return ComponentUpdateType.Application;
                    case "FRMW":
                        return ComponentUpdateType.Firmware;
                    case "UTIL":
                        return ComponentUpdateType.Utility;
                    default:
                        return ComponentUpdateType.Other;
                }
            }
        }

        public bool IsDockUpdate { get; set; }

        /// <summary>
        /// The machine must restart after this update before the rest can be installed.
        /// </summary>
        public bool RequiresRebootToContinue { get; set; }

        public bool HasDependency { get; set; }

        public bool IsDependency { get; set; }

        /// <summary>
        /// The update is for a component that the inventory found (not a new install).
        /// </summary>
        public bool IsInventoryComponent { get; set; }
    }
}
