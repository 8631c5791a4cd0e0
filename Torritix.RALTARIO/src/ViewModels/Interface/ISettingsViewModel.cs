/*
 * A settings view model contract: a settable selected tab, a save-or-cancel command, a
 * restore-default flag, and two operations for callers.
 */
using System.ComponentModel;
using System.Windows.Input;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface ISettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		SettingsTab SelectedTab { get; set; }

		ICommand SaveOrCancelUserChangesCommand { get; }

		bool IsRestoreDefaultEnabled { get; set; }

		void AssignViewModelValues();

		void ValidatePort();
	}
}
