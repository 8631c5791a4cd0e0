/*
 * Builds the update history list held by the base class. It loads once on construction and again
 * on each Initialize call, reading log entries from GetHistory, reversing their order and mapping
 * each one to an UpdateHistoryItem stored in HistoryDetail.
 */
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class UpdateHistoryViewModel : UpdateHistoryViewModelBase
    {
        public UpdateHistoryViewModel()
        {
            LoadHistoryData();
        }

        public override void Initialize()
        {
            LoadHistoryData();
        }

        private void LoadHistoryData()
        {
            List<UpdateHistoryItem> updateHistoryItem = new List<UpdateHistoryItem>();
            try
            {
                List<LogEntry> historyEntry = GetHistory();
                // Reverse works in place, so the entries GetHistory returns last are shown first.
                historyEntry.Reverse();
                historyEntry.ForEach(entry =>
                {
                    updateHistoryItem.Add(MakeHistoryItem(entry));
                });
            }
            catch (Exception ex)
            {
                _logger.Error("Error Occurred.", ex);
                // On any failure HistoryDetail becomes null instead of a partly built list.
                updateHistoryItem = null;
            }
            HistoryDetail = updateHistoryItem;
        }

        private UpdateHistoryItem MakeHistoryItem(LogEntry entry)
        {
            UpdateHistoryItem item = new UpdateHistoryItem();
            try
            {
                // If a key is missing, TryGetValue leaves the out variable null, so Title, Type or
                // Version are null instead of throwing.
                entry.Data.TryGetValue("Name", out string updName);
                item.Title = updName;

                entry.Data.TryGetValue("UpdateType", out string updType);
                item.Type = updType;

                item.DateUpdated = entry.Timestamp;

                entry.Data.TryGetValue("VendorVersion", out string updVersion);
                item.Version = updVersion;

                if (entry.Data.ContainsKey("Process"))
                {
                    // This is true only when the "Process" value exactly equals the name of
                    // LogDataProcess.AdvDrvRestore.
                    item.IsAdvDrvRestoreUpdate = entry.Data["Process"].Equals(LogDataProcess.AdvDrvRestore.ToString());
                }
                else
                {
                    item.IsAdvDrvRestoreUpdate = false;
                }
            }
            catch (Exception ex)
            {
                // A failed field is logged and the partly filled item is still returned, so one
                // bad entry does not drop the row.
                _logger.Error("Error Occurred.", ex);
            }
            return item;
        }
    }
}
