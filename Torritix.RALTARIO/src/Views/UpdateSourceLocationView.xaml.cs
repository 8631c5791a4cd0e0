/*
 * Code-behind for choosing a custom update catalog location. It keeps the Add button's enabled
 * state in step with the path text box, clears the view model's custom path whenever the box is
 * emptied, and focuses the box either immediately or once the view loads.
 */
using System;
using System.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for UpdateSourceLocationView.xaml
    /// </summary>
    public partial class UpdateSourceLocationView
    {
        public UpdateSourceLocationView()
        {
            try
            {
                InitializeComponent();
            }
            catch
            {
            }
        }

        private void CatalogPathChanging(object sender, EventArgs e)
        {
            // An empty box also resets the view model's path, so no earlier value stays behind.
            if(string.IsNullOrEmpty(customPath.Text))
            {
                App.Current.ViewModelLocator.SourceLocationSettingsViewModel.CustomCatalogPath = string.Empty;
                CatalogAddButton.IsEnabled = false;
            }
            else
            {
                if(!CatalogAddButton.IsEnabled)
                    CatalogAddButton.IsEnabled = true;
            }
        }

        public void SetFocus()
        {
            // When the online alert settings tab is already selected, focus is set at once.
            // Otherwise focusing waits for the next Loaded event.
            if (App.Current.ViewModelLocator.SettingsViewModel.SelectedTab == GUI.Core.Constants.SettingsTab.OnlineAlertSettingsTab)
            {
                SetFocusEventHandler(null, null);
            }
            else
            {
                Loaded += SetFocusEventHandler;
            }
        }

        private void SetFocusEventHandler(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes each deferred focus run once. On the direct call with null
            // arguments, removing a handler that was never added does nothing.
            Loaded -= SetFocusEventHandler;
            customPath.Focus();
        }
    }
}
