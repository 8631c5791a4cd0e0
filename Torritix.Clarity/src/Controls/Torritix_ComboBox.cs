using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The program's drop-down list.
    /// </summary>
    public class Torritix_ComboBox : ComboBox
    {
    }
}
