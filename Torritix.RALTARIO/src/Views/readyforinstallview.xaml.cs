/*
 * Window code-behind that loads its markup when constructed and closes itself from a click
 * handler.
 */
using System.Linq.Expressions;
using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for ReadyForInstallView.xaml
    /// </summary>
    public partial class ReadyForInstallView : Torritix_Window
    {
        public ReadyForInstallView()
        {
            // The markup must load first so the elements and handlers it declares exist.
            InitializeComponent();
        }

        private void TorritixCloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
   
    }
}
