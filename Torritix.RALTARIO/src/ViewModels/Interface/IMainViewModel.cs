using System.ComponentModel;
using Torritix.GUI.Core.Constants;


namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IMainViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Application version shown in the UI.
		/// </summary>
		string Version { get; }

		/// <summary>
		/// Handles a system inventory change event
		/// </summary>
		/// <param name="sender">The event sender.</param>
		void SystemInventoryChanged(object sender);

		/// <summary>
		/// Both arguments are optional, so a bare call raises an alert with type None.
		/// </summary>
		void ApplicationError(ApplicationErrorType type = ApplicationErrorType.None, bool alert = true);
	}
}
