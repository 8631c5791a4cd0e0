using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Torritix.RALTARIO.TrayElements
{
    /// <summary>
    /// The notification that the program shows as a tray balloon when it is started by the
    /// service with a notification argument (App.StateOperationNotification). Its buttons run the
    /// matching ToastResultViewModel command; when that ends the notification, so does the program
    /// unless its main window is shown.
    /// </summary>
    public partial class ToasterUpdatesReady : UserControl
    {
        private string _balloonIcon;

        public ToasterUpdatesReady()
        {
            InitializeComponent();
        }

        public string Message
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }

        /// <summary>
        /// The icon's pack path, e.g. "/ObveLia;component/Resources/Images/drivers_and_downloads_32.png".
        /// </summary>
        public string BalloonIcon
        {
            get { return _balloonIcon; }
            set
            {
                _balloonIcon = value;
                balloonImage.Source = new BitmapImage(new Uri("pack://application:,,," + value));
            }
        }

        private void ViewDetails_Click(object sender, RoutedEventArgs e)
        {
            Run("ViewDetail");
        }

        /// <summary>
        /// The main button downloads, installs or restarts, after the argument that the program was
        /// started with.
        /// </summary>
        private void InstallNow_Click(object sender, RoutedEventArgs e)
        {
            var app = App.Current;
            if (app.NewUpdatesToDownload || app.MeteredConnection)
            {
                Run("Download");
            }
            else if (app.SystemRebootScheduled || app.UpdatesAppliedRequiresReboot || app.BiosUpdatesRequiresReboot)
            {
                Run("Restart");
            }
            else
            {
                Run("Install");
            }
        }

        /// <summary>
        /// Postpones an update notification; any other notification is only dismissed.
        /// </summary>
        private void RemindLater_Click(object sender, RoutedEventArgs e)
        {
            Run(ViewDetails.Visibility == Visibility.Visible ? "RemindLater" : "Close");
        }

        private static void Run(string commandId)
        {
            var toast = App.Current.ViewModelLocator.ToastResultViewModel;
            toast.CommandId = commandId;
            App.Current.SystemTrayIcon?.CloseBalloon();
            if (toast.ToastResult && !(App.Current.MainWindow?.IsVisible ?? false))
            {
                App.Current.Shutdown();
            }
        }
    }
}
