using System.ComponentModel;
using System.Windows.Input;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Interface for filtering updates based on update type, device category, recommendation level
	/// Keep alphabetical order in mind for properties and for the methods between
	/// </summary>
	public interface IUpdateFilterTabViewModel : IUpdateFilterRecommendationLevel, IUpdateFilterUpdateType, IUpdateFilterDeviceCategory, IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Whether the filters apply, with the command to switch them.
		/// </summary>
		FilterApplicableModes FilterApplicableMode { get; set; }
		ICommand FilterApplicableModeCommand { get; }
		bool IsFilterApplicableModeEnabled { get; }
		/// <summary>
		/// Shown when the filter choices need attention before saving.
		/// </summary>
		bool MandatoryFilterTextIsVisible { get; set; }
	}
}
