using System.Windows.Controls;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The program's check box.
    /// </summary>
    public class Torritix_CheckBox : CheckBox
    {
    }
}
