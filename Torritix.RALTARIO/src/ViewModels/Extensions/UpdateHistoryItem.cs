/*
 * Plain data for one update history row: title, type, version, update date and the
 * IsAdvDrvRestoreUpdate flag.
 */
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using System;
using System.Xml.Serialization;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class UpdateHistoryItem
    {
        public string Title { get; set; }
        public string Type { get; set; }
        public DateTime DateUpdated { get; set; }
        public string Version { get; set; }

        public bool IsAdvDrvRestoreUpdate { get; set; }
    }
}
