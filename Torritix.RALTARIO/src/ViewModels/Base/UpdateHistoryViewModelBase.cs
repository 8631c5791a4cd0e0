/*
 * GetHistory asks the service, through InstanceHandler, for the last year of the activity log and
 * reads the stream as UTF-16 XML. It turns each LogEntry element into a LogEntry and keeps only
 * those whose data Type is Install. The list and the sort state are kept for the view, which shows
 * the newest entries first by default. Initialize is empty here and left for derived classes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Converters;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The update history: the activity log's install entries (data Type "Install", as the
    /// service's own update history selects them).
    /// </summary>
    public class UpdateHistoryViewModelBase : ViewModel, IUpdateHistoryViewModel
    {
        protected readonly ILog _logger = LogManager.GetLogger(typeof(UpdateHistoryViewModelBase));

        /// <summary>
        /// How far back the history goes.
        /// </summary>
        private static readonly TimeSpan HISTORY_RANGE = TimeSpan.FromDays(365);

        /// <summary>
        /// This is compared with ==, so only the exact case "Install" matches.
        /// </summary>
        private const string INSTALL = "Install";

        private List<UpdateHistoryItem> _historyDetail;
        private string _sortColumn = nameof(UpdateHistoryItem.DateUpdated);
        /// <summary>
        /// The view shows the newest entries first, although GetHistory returns them oldest first.
        /// </summary>
        private ListSortDirection _sortDirection = ListSortDirection.Descending;

        public List<UpdateHistoryItem> HistoryDetail
        {
            get { return _historyDetail; }
            set { SetProperty(ref _historyDetail, value); }
        }

        public string SortColumn
        {
            get { return _sortColumn; }
            set { SetProperty(ref _sortColumn, value); }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set { SetProperty(ref _sortDirection, value); }
        }

        public virtual void Initialize()
        {
        }

        /// <summary>
        /// The installed updates of the last year from the service's activity log, oldest first.
        /// </summary>
        public List<LogEntry> GetHistory()
        {
            // If the client call never runs the lambda, the text stays empty and an empty list is
            // returned.
            string xml = string.Empty;
            new InstanceHandler(App.ApplicationInfo).ExecuteClient(T =>
            {
                // The nested using blocks dispose both the reader and the stream after the text is
                // read.
                using (Stream stream = T.GetActivityLog(TimeRange.Last(HISTORY_RANGE), Language.English, LogFormat.Unknown, PackageType.Unknown))
                using (var reader = new StreamReader(stream, Encoding.Unicode))
                {
                    xml = reader.ReadToEnd();
                }
            }, 3);

            // Empty service output gives an empty list instead of a parse error.
            if (string.IsNullOrEmpty(xml))
            {
                return new List<LogEntry>();
            }

            // A missing message becomes "" and a missing source stays null, but every entry must
            // have a timestamp; Convert.ToDateTime parses it with the current culture. Entries
            // whose data has no Type key are dropped.
            return XDocument.Parse(xml).Element("LogEntries").Elements("LogEntry")
                .Select(entry => new LogEntry
                {
                    Message = entry.Element("message")?.Value ?? string.Empty,
                    Source = entry.Element("source")?.Value,
                    Timestamp = Convert.ToDateTime(entry.Element("timestamp").Value),
                    Data = XmlToDictionaryConverter.XElementToDictionaryString(entry.Element("data"))
                })
                .Where(entry => entry.Data.TryGetValue("Type", out string type) && type == INSTALL)
                .OrderBy(entry => entry.Timestamp)
                .ToList();
        }
    }
}
