using System;
using System.Collections.Generic;
using System.ComponentModel;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IScheduleTabViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Source list for the schedule mode selector.
		/// </summary>
		List<ScheduleModeOption> ScheduleModeOptions { get; }

		/// <summary>
		/// Only the time of day is used; the date part is ignored.
		/// </summary>
		DateTime Time { get; set; }

		/// <summary>
		/// Gets or sets the day of week.
		/// </summary>
		DayOfWeek DayOfWeek { get; set; }

		/// <summary>
		/// Gets or sets the day of month.
		/// </summary>
		string DayOfMonth { get; set; }

		/// <summary>
		/// Decides whether DayOfWeek or DayOfMonth applies.
		/// </summary>
		ScheduleModeOption ScheduleMode { get; set; }

		/// <summary>
		/// When false, schedule settings are read-only.
		/// </summary>
		bool IsScheduleModeEnabled { get; }

		/// <summary>
		/// Gets IsRebootWaitEnabled
		/// </summary>        
		bool IsRebootWaitEnabled { get; }

		/// <summary>
		/// Gets IsAutomationModeEnabled
		/// </summary>        
		bool IsAutomationModeEnabled { get; }

		/// <summary>
		/// Gets or sets AutomationMode
		/// </summary>        
		AutomationModes AutomationMode { get; set; }

		/// <summary>
		/// Gets or sets RebootWait
		/// </summary>        
		RebootWaitOption RebootWait { get; set; }
	}
}
