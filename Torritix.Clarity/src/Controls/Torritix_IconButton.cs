using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// A button that shows an icon as its content (the "more information" button of a list row).
    /// </summary>
    public class Torritix_IconButton : Button
    {
    }
}
