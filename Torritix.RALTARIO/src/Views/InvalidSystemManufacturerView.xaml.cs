using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Shown instead of the main window on a machine that is not a Torritix (or OEM) one; closing
    /// it ends the program.
    /// </summary>
    public partial class InvalidSystemManufacturerView : Torritix_Window
    {
        public InvalidSystemManufacturerView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
