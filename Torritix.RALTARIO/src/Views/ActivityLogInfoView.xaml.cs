using System.Windows;
using Torritix.Clarity.Controls;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The data of one activity log entry (its DataContext is the row's LogEntryItem).
    /// </summary>
    public partial class ActivityLogInfoView : Torritix_Window
    {
        public ActivityLogInfoView()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
