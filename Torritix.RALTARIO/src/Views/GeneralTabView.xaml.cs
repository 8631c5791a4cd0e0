using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for GeneralTabView.xaml
    /// </summary>
    public partial class GeneralTabView : UserControl
    {
        /// <summary>
        /// Constructor of GeneralTabView
        /// </summary>
        public GeneralTabView()
        {
            // Any failure while loading the XAML is swallowed, leaving the tab partly built or
            // empty instead of failing its parent.
            try
            {
                InitializeComponent();
            }
            catch
            {

            }
        }
    }
}
