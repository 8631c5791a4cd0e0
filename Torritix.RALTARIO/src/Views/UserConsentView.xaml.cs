using System.Windows.Controls;


namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// Interaction logic for UserConsentView.xaml
    /// </summary>
    public partial class UserConsentView : UserControl
    {
        public UserConsentView()
        {
            // Only loads the XAML; all behaviour lives in markup and bindings.
            InitializeComponent();
        }
    }
}
