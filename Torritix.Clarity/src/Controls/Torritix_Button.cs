using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The program's push button.
    /// </summary>
    public class Torritix_Button : Button
    {
    }
}
