/*
 * Code-behind for the activity log window. On load it asks ActivityLogViewModel, taken from the
 * application's view model locator, to refresh. A button opens a details dialog bound to that
 * button's data, a source-update handler re-sorts the list by the list's own sort settings, and
 * another button closes the window. Exceptions in the load and details handlers are logged and not
 * rethrown.
 */
using System;
using System.ComponentModel;
using System.Security.Principal;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO;
using Torritix.RALTARIO.Views;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ActivityLogView.xaml
    /// </summary>
    public partial class ActivityLogView
    {
        private readonly ILog _logger;

        public ActivityLogView()
        {
            if (!GUI.Core.Windows.DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof(ActivityLogView));
            }

            InitializeComponent();
            Loaded += ActivityLogView_Loaded;
        }

        private void ActivityLogView_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Set before the refresh, so the event stays marked handled even if the refresh
                // throws.
                e.Handled = true;
                App.Current.ViewModelLocator.ActivityLogViewModel.RefreshActivityLog();
                _logger.Info("ActivityLogView Loaded");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                return;
            }
        }

        private void btnShowMoreInformation_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var windowLogMoreInfo = new ActivityLogInfoView();
                // The dialog takes the clicked button's DataContext, so it shows whatever item
                // that button is bound to. If sender is not a Torritix_IconButton, the cast throws
                // and the catch logs it.
                windowLogMoreInfo.DataContext = ((Torritix_IconButton)sender).DataContext;
                // ShowDialog blocks until the details dialog is closed.
                windowLogMoreInfo.ShowDialog();
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
                return;
            }
        }

        private void OnSourceUpdate(object sender, RoutedEventArgs e)
        {
            var dataView = CollectionViewSource.GetDefaultView(ActivityListView.ItemsSource);

            // Clearing first leaves a single sort key. SortDirection is cast to ListSortDirection,
            // where 0 means Ascending and 1 means Descending.
            dataView.SortDescriptions.Clear();
            dataView.SortDescriptions.Add(new SortDescription(ActivityListView.SortBy, (ListSortDirection)ActivityListView.SortDirection));

        }

        /// <summary>
        /// Closes the window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Torritix_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
