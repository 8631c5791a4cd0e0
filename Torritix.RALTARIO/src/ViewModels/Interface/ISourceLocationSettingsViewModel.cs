/*
 * A view model contract over LocationItem entries, catalog paths, and a custom catalog path with
 * its validation message.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface ISourceLocationSettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Being an ObservableCollection, it lets bound views see added or removed items.
		/// </summary>
		ObservableCollection<LocationItem> Locations { get; }
		string[] CatalogsPath { get; set; }
		bool IsAddNewCatalogEnabled { get; }
		string CatalogPathValidationMessage { get; }
		string CustomCatalogPath { get; set; }
	}
}
