/*
 * Holds the settings for one legacy DCU run: the inventory, PDK, ISV and precedence catalog file
 * paths, the base location, catalog type and precedence flags, component ids to ignore, one
 * targeted update id, and an install delay in days.
 */
namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    using Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common;
    using System;
    using System.Collections.Generic;

    public class LegacyDcuConfig
    {
        public string InventoryFilePath { get; set; }
        public string PdkCatalogFilePath { get; set; }
        public string IsvCatalogFilePath { get; set; }
        public Uri BaseLocationUri { get; set; }
        public ClientCatalogType CatalogType { get; set; }
        public PrecedenceFlags PrecedenceFlags { get; set; }
        public string PrecedenceCatalogFilePath { get; set; }
        /// <summary>
        /// This list has no initializer, so it is null until a caller assigns it;
        /// IsCustomListsIgnored, by contrast, defaults to false.
        /// </summary>
        public List<string> IgnoredComponentIds { get; set; }
        public string SingleUpdateId { get; set; }

        public int InstallDelayInDays { get; set; }

        public bool IsCustomListsIgnored { get; set; } = false;
    }
}
