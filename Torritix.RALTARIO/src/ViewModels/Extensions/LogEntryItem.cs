using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// A row of the activity log.
    /// </summary>
    public class LogEntryItem
    {
        public LogEntry Entry { get; set; }

        /// <summary>
        /// The entry has data to show in the details window.
        /// </summary>
        public bool HasMoreInfo { get; set; }

        public bool IsError { get; set; }

        /// <summary>
        /// The entry's data "Type", or empty.
        /// </summary>
        public string DataType { get; set; }
    }
}
