/*
 * A view model contract exposing a single read-only license text string.
 */
using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IThirdPartyLicensesTabViewModel : IViewModel, INotifyPropertyChanged
	{
		string LicenseText { get; }
	}
}
