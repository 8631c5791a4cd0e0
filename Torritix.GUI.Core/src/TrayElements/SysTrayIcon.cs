using System;
using System.Windows.Media.Imaging;
using H.NotifyIcon;

namespace Torritix.GUI.Core.TrayElements
{
    /// <summary>
    /// The program's icon in the notification area, which shows the update notifications as
    /// custom balloons (ShowCustomBalloon, CloseBalloon come from TaskbarIcon).
    /// </summary>
    public class SysTrayIcon : TaskbarIcon
    {
        private const string ICON = "pack://application:,,,/ObveLia;component/Resources/Images/drivers_and_downloads_32.png";

        public SysTrayIcon()
        {
            IconSource = new BitmapImage(new Uri(ICON));
            // An icon made in code (not in XAML) is only added to the notification area here.
            ForceCreate(false);
        }

        /// <summary>
        /// Removes the icon from the notification area.
        /// </summary>
        public void Close()
        {
            Dispose();
        }
    }
}
