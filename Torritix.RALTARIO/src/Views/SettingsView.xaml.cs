using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Torritix.Clarity.Controls;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.Views
{
    /// <summary>
    /// The settings dialog (SettingsViewModel). OK and Cancel both run SaveOrCancelUserChangesCommand,
    /// which tells them apart by IsOkClicked.
    /// </summary>
    public partial class SettingsView : Torritix_Window
    {
        /// <summary>
        /// SettingsTab General and UpdateFilter to their tabs (the first and the third).
        /// </summary>
        public static readonly IValueConverter TabIndexConverter = new SettingsTabToIndexConverter();

        public SettingsView()
        {
            InitializeComponent();
            Owner = App.Current.MainWindow;
        }

        /// <summary>
        /// Whether OK, not Cancel, ran SaveOrCancelUserChangesCommand last, however it was pressed
        /// (mouse, Enter, Escape, Space or access key): a button raises Click before its command.
        /// </summary>
        public bool IsOkClicked { get; private set; }

        private void OkOrCancel_Click(object sender, RoutedEventArgs e)
        {
            IsOkClicked = sender == ok;
        }

        private sealed class SettingsTabToIndexConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (SettingsTab)value == SettingsTab.UpdateFilter ? 2 : 0;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return (int)value == 2 ? SettingsTab.UpdateFilter : SettingsTab.General;
            }
        }
    }
}
