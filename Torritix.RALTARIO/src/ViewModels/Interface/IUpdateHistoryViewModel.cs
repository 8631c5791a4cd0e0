/*
 * An update history view model contract: an Initialize operation, settable HistoryDetail items
 * with sort column and direction, and GetHistory returning LogEntry records.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{	public interface IUpdateHistoryViewModel : IViewModel, INotifyPropertyChanged
	{
		void Initialize();
		List<UpdateHistoryItem> HistoryDetail { get; set; }
		string SortColumn { get; set; }
		ListSortDirection SortDirection { get; set; }

		List<LogEntry> GetHistory();
	}
}
