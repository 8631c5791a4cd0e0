using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// A list whose rows sort by one property. A click on a column header sorts by that column's
    /// bound property (a second click reverses the direction); SortBy and SortDirection bind two
    /// ways, so a view model can keep the user's choice.
    /// </summary>
    public class Torritix_ListView : ListView
    {
        public static readonly DependencyProperty SortByProperty = DependencyProperty.Register(
            nameof(SortBy), typeof(string), typeof(Torritix_ListView),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SortDirectionProperty = DependencyProperty.Register(
            nameof(SortDirection), typeof(ListSortDirection), typeof(Torritix_ListView),
            new FrameworkPropertyMetadata(ListSortDirection.Ascending, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public Torritix_ListView()
        {
            AddHandler(GridViewColumnHeader.ClickEvent, new RoutedEventHandler(OnColumnHeaderClick));
        }

        /// <summary>
        /// The name of the item property the rows sort by.
        /// </summary>
        public string SortBy
        {
            get { return (string)GetValue(SortByProperty); }
            set { SetValue(SortByProperty, value); }
        }

        public ListSortDirection SortDirection
        {
            get { return (ListSortDirection)GetValue(SortDirectionProperty); }
            set { SetValue(SortDirectionProperty, value); }
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            // The padding header right of the last column has no column.
            GridViewColumn column = (e.OriginalSource as GridViewColumnHeader)?.Column;
            string property = (column?.DisplayMemberBinding as Binding)?.Path?.Path ?? column?.Header as string;
            if (string.IsNullOrEmpty(property))
            {
                return;
            }

            SortDirection = property == SortBy && SortDirection == ListSortDirection.Ascending
                ? ListSortDirection.Descending
                : ListSortDirection.Ascending;
            SortBy = property;

            Items.SortDescriptions.Clear();
            Items.SortDescriptions.Add(new SortDescription(SortBy, SortDirection));
        }
    }
}
