using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Lets the user pick the updates to install (UpdateViewModel.AvailableUpdates).
    /// </summary>
    public partial class CustomizeView : Torritix_Window
    {
        public CustomizeView()
        {
            InitializeComponent();
            Owner = App.Current.MainWindow;
        }
    }
}
