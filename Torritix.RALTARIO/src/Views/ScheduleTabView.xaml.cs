using System.Windows.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// A tab of the settings dialog; its bindings do the work.
    /// </summary>
    public partial class ScheduleTabView : UserControl
    {
        public ScheduleTabView()
        {
            InitializeComponent();
        }
    }
}
