using System;
using System.Windows;
using Torritix.App.Core.Configuration;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The first-run setup (SetupViewModel); its OK saves the schedule through the settings
    /// dialog's command. It is shown once: closing it clears DCUCfg.ShowSetupPopup.
    /// </summary>
    public partial class SetupView : Torritix_Window
    {
        public SetupView()
        {
            InitializeComponent();
            Owner = App.Current.MainWindow;
            Closed += SetupView_Closed;
        }

        private void SetupView_Closed(object sender, EventArgs e)
        {
            DCUCfg.ShowSetupPopup = false;
        }

        /// <summary>
        /// Whether OK, not Cancel, ran SaveOrCancelUserChangesCommand last, however it was pressed
        /// (mouse, Enter, Escape, Space or access key): a button raises Click before its command.
        /// </summary>
        public bool IsOkClicked { get; private set; }

        private void OkOrCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOkClicked = sender == ok;
        }
    }
}
