using System.Collections.Generic;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IActivityLogViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Entries shown for the selected LogDateRangeValue.
		/// </summary>
		List<LogEntryItem> LogDetail { get; set; }

		/// <summary>
		/// Gets the name of the sort column.
		/// </summary>
		string SortColumn { get; }

		/// <summary>
		/// Gets the direction of the sort.
		/// </summary>
		ListSortDirection SortDirection { get; }

		/// <summary>
		/// Gets the log date range options, which are used as a constant source list of combo box items (main entries).
		/// </summary>
		List<LogDateRangeOption> LogDateRangeOptions { get; }

        /// <summary>
        /// Gets or sets the log date range option, which serves as the key to determining the LogDetail for the activity log.
        /// </summary>
        LogDateRangeOption LogDateRangeValue { get; set; }

		/// <summary>
		/// Entries written out on export, kept apart from LogDetail.
		/// </summary>
		List<LogEntryItem> ExportDetail { get; set; }

		/// <summary>
		/// Rebuilds LogDetail, for example after LogDateRangeValue changes.
		/// </summary>
		void RefreshActivityLog();
	}
}
