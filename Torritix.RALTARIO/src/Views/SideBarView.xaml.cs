using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The main window's side bar (SideBarViewModel).
    /// </summary>
    public partial class SideBarView : UserControl
    {
        public SideBarView()
        {
            InitializeComponent();
        }
    }
}
