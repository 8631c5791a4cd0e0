using System.ComponentModel;
using System.Windows;

namespace Torritix.GUI.Core.Windows
{
    /// <summary>
    /// Tells whether the code runs inside the XAML designer.
    /// </summary>
    public static class DesignerMode
    {
        private static readonly bool _IsEnabled = DesignerProperties.GetIsInDesignMode(new DependencyObject());

        public static bool IsEnabled
        {
            get { return _IsEnabled; }
        }
    }
}
