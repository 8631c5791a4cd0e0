using System.Windows;
using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The proxy settings (ProxySettingsViewModel). A PasswordBox cannot be bound, so the typed
    /// password is handed to the view model here.
    /// </summary>
    public partial class ProxyView : UserControl
    {
        public ProxyView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the caret in the server box, where the settings dialog's validation points.
        /// </summary>
        public void SetFocus()
        {
            server.Focus();
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = App.Current.ViewModelLocator.ProxySettingsViewModel;
            viewModel.Password = password.SecurePassword;
            viewModel.EnableShowPassword(true);
        }
    }
}
