/*
 * Code-behind for a BIOS settings tab that passes password input to BIOSSettingsViewModel. On
 * first focus, the text box is emptied and the password box resets the view model's SecureString.
 * Each of those handlers then removes itself, so focusing again keeps what was typed, and every
 * password change pushes SecurePassword to the view model.
 */
using System.Security;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for BIOSTabView.xaml
    /// </summary>
    public partial class BIOSTabView : UserControl
    {
        public BIOSTabView()
        {
            InitializeComponent();
        }

        private void TextBox_MouseDown(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.Text = string.Empty;
            textBox.GotFocus -= TextBox_MouseDown;
            App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableShowPassword(true);
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            App.Current.ViewModelLocator.BIOSSettingsViewModel.BIOSPassword = new System.Security.SecureString();
            App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableShowPassword(true);
            pwdBox.GotFocus -= PasswordBox_GotFocus;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // A PasswordBox cannot be bound, so the typed password is handed over here.
            App.Current.ViewModelLocator.BIOSSettingsViewModel.BIOSPassword = pwdBox.SecurePassword;
        }
    }
}
