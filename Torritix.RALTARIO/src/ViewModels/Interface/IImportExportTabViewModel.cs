/*
 * A view model contract with export and import commands, an enabled flag, and property-change
 * notification.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IImportExportTabViewModel : IViewModel, INotifyPropertyChanged
	{
		ICommand ExportSettingsCommand { get; }
		ICommand ImportSettingsCommand { get; }
		bool IsImportExportEnabled { get; }
	}
}
