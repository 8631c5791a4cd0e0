using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The header line at the top of a window: shows the title of the window it stands in.
    /// </summary>
    public class Torritix_WindowHeader : Label
    {
        public Torritix_WindowHeader()
        {
            FontWeight = FontWeights.Bold;
            SetBinding(ContentProperty, new Binding(nameof(Window.Title))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(Window), 1)
            });
        }
    }
}
