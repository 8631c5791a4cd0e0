/*
 * Window code-behind that loads its markup, closes itself from a click handler, and reruns
 * template setup on its element named list after bound data reaches it.
 */
using System.Windows;
using System.Windows.Data;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for SystemDetailsView.xaml
    /// </summary>
    public partial class SystemDetailsView : Torritix_Window
    {
        public SystemDetailsView()
        {
            InitializeComponent();
        }

        private void Torritix_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void list_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // WPF raises TargetUpdated only for bindings with NotifyOnTargetUpdated set; calling
            // OnApplyTemplate directly reruns the control's template logic without reapplying the
            // template.
            this.list.OnApplyTemplate();
        }
    }
}
