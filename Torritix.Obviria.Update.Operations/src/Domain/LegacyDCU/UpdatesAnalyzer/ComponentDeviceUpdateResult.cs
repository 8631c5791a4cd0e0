using System.Management;
using Torritix.Obviria.Update.XmlModels;

namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer
{
    /// <summary>
    /// Stores all of the information about an Update once we determine whether an update should be applied for an IC device.
    /// </summary>
    class ComponentDeviceUpdateResult
    {
        /// <summary>
        /// Fields are public and mutable; string fields start empty, not null, so callers can
        /// compare or print them without null checks.
        /// </summary>
        public bool IsUpdate;
        public bool IsComponentIdMatch;
        public bool IsPciInfoMatch;
        public string CatalogComponentDeviceId = string.Empty;
        public string ICDevName = string.Empty;
        public string ICVersion = string.Empty;
        public string CatalogName = string.Empty;
        public string CatalogVersion = string.Empty;
        public string ComponentID = string.Empty;
    }
}
