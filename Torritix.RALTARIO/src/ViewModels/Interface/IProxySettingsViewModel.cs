using System.ComponentModel;
using System.Security;
using System.Windows.Input;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IProxySettingsViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Credentials are used only when this is true.
		/// </summary>
		bool UseAuthentication { get; set; }

		/// <summary>
		/// Controls whether UseAuthentication can be changed; kept distinct from
		/// UseAuthenticationEnabled.
		/// </summary>
		bool UseAuthenticationIsEnabled { get; set; }

		bool UseDefaultProxyEnabled { get; }

		bool UseDefaultProxy { get; set; }

		/// <summary>
		/// Held as a SecureString so the password is not kept as a plain string.
		/// </summary>
		SecureString Password { get; set; }

		/// <summary>
		/// Nullable so that an empty or invalid entry can be told apart from a real port number.
		/// </summary>
		int? Port { get; set; }

		string Server { get; set; }

		string UserName { get; set; }

		/// <summary>
		/// Enables editing of Server; paired with PortEnabled.
		/// </summary>
		bool ServerEnabled { get; set; }

		bool PortEnabled { get; set; }

		bool UseAuthenticationEnabled { get; set; }
		/// <summary>
		/// Toggles between the default proxy and manual settings.
		/// </summary>
		ICommand UseDefaultProxyCommand { get; }

		/// <summary>
		/// Gets or sets a value indicating whether [ShowPasswordEnabled].
		/// </summary>
		bool ShowPasswordIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Mandatory Server or IP Address text is visible or not.
		/// </summary>
		bool MandatoryServerTextIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Mandatory User Name text is visible or not.
		/// </summary>
		bool MandatoryUnameTextIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Validate Port is visible or not.
		/// </summary>
		bool ValidatePortIsEnabled { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether Validate Server is visible or not.
		/// </summary>
		bool ValidateServerIsEnabled { get; set; }

		/// <summary>
		/// Enables the show password.
		/// </summary>
		/// <param name="isUserTyping">if set to <c>true</c> [is user typing].</param>
		void EnableShowPassword(bool isUserTyping);

		/// <summary>
		/// Gets the default port indicator.
		/// </summary>
		/// <value>The default port indicator.</value>
		int DefaultPortIndicator { get; }
	}
}
