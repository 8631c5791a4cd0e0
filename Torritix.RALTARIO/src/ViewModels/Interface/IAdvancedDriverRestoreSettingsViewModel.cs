using System.ComponentModel;
using System.Security;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// The locator registers a class for it because the class implements IViewModel through this
	/// interface.
	/// </summary>
	public interface IAdvancedDriverRestoreSettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Whether the advanced driver restore option is switched on.
		/// </summary>
		bool IsAdvancedDriverRestoreEnabled { get; set; }

		/// <summary>
		/// Gets a value indicating whether this instance is feature available enabled.
		/// </summary>
		bool IsFeatureAvailableEnabled { get; }

		/// <summary>
		/// When false, CabPath gives the source location instead.
		/// </summary>
		bool IsCabSourceTorritix { get; set; }

		string CabPath { get; set; }

		bool IsCabSourceTorritixEnabled { get; }
		/// <summary>
		/// Opens a picker that sets CabPath.
		/// </summary>
		ICommand BrowseCabFilePathCommand { get; }
	}
}
