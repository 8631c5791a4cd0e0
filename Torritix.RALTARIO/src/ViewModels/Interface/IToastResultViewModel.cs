using System.ComponentModel;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IToastResultViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Set the name before calling CanCreateToast.
		/// </summary>
		string ToastName { get; set; }

		string CommandId { get; set; }

		/// <summary>
		/// Number of updates given in the toast.
		/// </summary>
		int UpdateCount { get; }

		/// <summary>
		/// Determines whether this instance can create a toast with the specified toast name.
		/// </summary>
		/// <param name="toastName">Name of the toast.</param>
		/// <returns>Boolean indicating whether the toast can be created or not</returns>
		bool CanCreateToast(string toastName);

		/// <summary>
		/// Puts the toast off without taking any action.
		/// </summary>
		void RemindLater();

		void Download();

		void Install();

		/// <summary>
		/// Outcome of the user's choice from the toast.
		/// </summary>
		bool ToastResult { get; }
	}
}
