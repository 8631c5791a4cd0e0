using System.ComponentModel;
using System.Security;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Provides an interface for the BIOS Settings View Model.
	/// </summary>
	public interface IBIOSSettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets or sets the BIOS password.
		/// </summary>
		SecureString BIOSPassword { get; set; }

		/// <summary>
		/// Gets a value indicating whether [BIOS password is enabled].
		/// </summary>
		bool IsBIOSPasswordEnabled { get; }

		/// <summary>
		/// Gets or sets a value indicating whether [bit locker suspend is enabled].
		/// </summary>
		bool SuspendBitLocker { get; set; }

		/// <summary>
		/// Gets a value indicating whether [suspend bit lockerisenabled].
		/// </summary>
		bool IsSuspendBitLockerEnabled { get; }

		/// <summary>
		/// Enables the show password box.
		/// </summary>
		/// <param name="isUserTyping">if set to <c>true</c> [is user typing].</param>
		void EnableShowPassword(bool isUserTyping);

		/// <summary>
		/// Toggles whether the show-password control can be used; compare EnableShowPassword.
		/// </summary>
		bool ShowPasswordIsEnabled { get; set; }
		/// <summary>
		/// Clears BIOSPassword.
		/// </summary>
		ICommand ClearPasswordCommand { get; }
	}
}
