using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.Obviria.Logger;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Windows;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        private readonly ILog _logger = null;
        bool _isLoaded = false;

        public UpdateView()
        {
            if (!DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof(UpdateView));
            }

            InitializeComponent();
            Loaded += UpdateView_Loaded;
        }

        private void UpdateView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;

                // Loaded can fire again when the control re-enters the visual tree; this flag
                // makes Initialize run only once per instance.
                if (_isLoaded)
                {
                    return;
                }
                _isLoaded = true;
                App.Current.ViewModelLocator.UpdateViewModel.Initialize();

                _logger.Info("UpdateView Loaded");

            }
            catch (Exception ex)
            {
                _logger.Error("Exception Occurred.", ex);
            }
        }
        /// <summary>
        /// Display the Downloaded result details window when Download or Update is complete.
        /// </summary>
        private void ShowDownloadedUpdates(object sender, RoutedEventArgs e)
        {
            var readyForInstallView = new ReadyForInstallView();
            // The sender must be a Torritix_Button whose DataContext is an UpdateViewModelBase;
            // otherwise the cast throws, and nothing here catches it.
            var readyForInstallViewModel = new ReadyForInstallViewModelBase(((UpdateViewModelBase)((Torritix_Button)sender).DataContext).DownloadedUpdates);
            readyForInstallView.DataContext = readyForInstallViewModel;
            // Modal: returns only after the window closes.
            readyForInstallView.ShowDialog();
        }
    }
}
