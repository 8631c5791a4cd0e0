using System.ComponentModel;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IDownloadLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets or sets the download path.
		/// </summary>
		string DownloadPath { get; set; }

		/// <summary>
		/// Opens a folder picker that sets DownloadPath.
		/// </summary>
		ICommand SelectDownloadPathCommand { get; }
		/// <summary>
		/// When false, the path cannot be edited.
		/// </summary>
		bool IsDownloadPathEnabled { get; }
	}
}
