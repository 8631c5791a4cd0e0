/*
 * Keeps one main window reachable from anywhere: the constructor stores each new instance in a
 * static field, and Instance returns it, building one on first access. Leaving the window with the
 * mouse refocuses it and clears Topmost.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Torritix.RALTARIO.Views;
using Torritix.Obviria.Logger;

namespace Torritix.RALTARIO
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly ILog _logger;
        private static MainWindow _instance;

        /// <summary>
        /// Returns the MainWindow instance
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                if (_instance == null)
                {
                    // The new window is not kept here because its constructor stores itself in
                    // _instance, which is returned next.
                    new MainWindow();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Constructor of MainWindow
        /// </summary>
        public MainWindow()
        {
            // The logger is created only outside designer mode, so _logger stays null there.
            if (!GUI.Core.Windows.DesignerMode.IsEnabled)
            {
                _logger = LogManager.GetLogger(typeof(MainWindow));
            }

            InitializeComponent();
            WindowStackId = "MainWindow";
            _instance = this;

            this.MouseLeave += MainWindowMouseLeft;
        }

        private void MainWindowMouseLeft(object sender, EventArgs e)
        {
            _logger.Info("Event handler mouse left");
            Focusable = true;
            Focus();
            Topmost = false;
        }
    }
}
