/*
 * Immutable set of inputs for building a legacy DCU configuration. Only the inventory file path is
 * required. A missing catalog URI stays null, the forced release id defaults to an empty string,
 * and custom lists are honoured unless the flag is passed as true.
 */
using System;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    public class LegacyDcuConfigParameters
    {
        public string InventoryFilePath { get; }
        public Uri ClientCatalogUri { get; }
        public string ForceUpdateReleaseId { get; }
        public bool IsCustomListsIgnored { get; }

        public LegacyDcuConfigParameters(string inventoryFilePath, Uri clientCatalogUri = null, string forceUpdateReleaseId = "", bool isCustomListsIgnored = false)
        {
            InventoryFilePath = inventoryFilePath;
            ClientCatalogUri = clientCatalogUri;
            ForceUpdateReleaseId = forceUpdateReleaseId;
            IsCustomListsIgnored = isCustomListsIgnored;
        }
    }
}
