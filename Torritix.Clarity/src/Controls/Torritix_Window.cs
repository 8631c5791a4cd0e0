using System.Windows;

namespace Torritix.Clarity.Controls
{
    /// <summary>
    /// The program's window. ShadeDown dims it while a child dialog (file or folder picker) is
    /// open; ShadeUp restores it.
    /// </summary>
    public class Torritix_Window : Window
    {
        private const double ShadedOpacity = 0.5;

        /// <summary>
        /// Names the window among the program's open windows.
        /// </summary>
        public string WindowStackId { get; set; }

        /// <summary>
        /// Dims the window's content and blocks its input.
        /// </summary>
        public void ShadeDown()
        {
            SetShade(ShadedOpacity, false);
        }

        /// <summary>
        /// Undoes ShadeDown.
        /// </summary>
        public void ShadeUp()
        {
            SetShade(1.0, true);
        }

        private void SetShade(double opacity, bool enabled)
        {
            if (Content is UIElement content)
            {
                content.Opacity = opacity;
                content.IsEnabled = enabled;
            }
        }
    }
}
