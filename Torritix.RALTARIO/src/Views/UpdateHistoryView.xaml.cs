/*
 * Hosts the update-history window. It creates a logger outside designer mode and, once the window
 * is loaded, asks the shared update-history view model to initialize before logging the load.
 */
using System;
using System.Windows;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for UpdateHistoryView.xaml
    /// </summary>
    public partial class UpdateHistoryView : Torritix_Window
    {
        private readonly ILog _logger = null;

        public UpdateHistoryView()
        {
            try
            {
                if (!DesignerMode.IsEnabled)
                {
                    // The logger is typed as UpdateView. In designer mode no logger is created and
                    // _logger stays null.
                    _logger = LogManager.GetLogger(typeof(UpdateView));
                }

                InitializeComponent();
                Loaded += UpdateHistoryView_Loaded;
            }
            catch
            {
            }
        }

        private void UpdateHistoryView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                // This runs on every Loaded event, since there is no guard against repeated
                // initialization.
                App.Current.ViewModelLocator.UpdateHistoryViewModel.Initialize();

               _logger.Info("UpdatHistoryView Loaded");
            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
