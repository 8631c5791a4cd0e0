/*
 * A setup view model contract exposing two settable boolean flags with change notification.
 */
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface ISetupViewModel : IViewModel, INotifyPropertyChanged
	{
		bool UseReccomendedScheduleDefaults { get; set; }

		bool SchedulerOff { get; set; }
	}
}
