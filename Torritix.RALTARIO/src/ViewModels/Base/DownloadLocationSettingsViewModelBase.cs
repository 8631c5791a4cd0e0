namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Input;
    using Obviria.UserSettings.Configuration;
    using Clarity.Controls;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;
    using DialogResult = System.Windows.Forms.DialogResult;

    /// <summary>
    /// DownloadLocationSettingsViewModelBase class
    /// </summary>
    public class DownloadLocationSettingsViewModelBase : ViewModel, IDownloadLocationSettingsViewModel
    {
        private DelegateCommand<Torritix_Window> _browseDownloadPath;
        private string _DownloadPath;

        /// <summary>
        /// Gets and sets a value indicating whether the Download Path textfield is enabled or not.
        /// </summary>
        public bool IsDownloadPathEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// Gets and sets the user input for the download location path.
        /// </summary>
        public string DownloadPath
        {
            get
            {
                return _DownloadPath;
            }
            set
            {
                SetProperty(ref _DownloadPath, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of the DownloadLocationSettingsViewModelBase class.
        /// </summary>
        public DownloadLocationSettingsViewModelBase()
        {
            // The initial path comes from settings; an empty value simply opens the folder dialog
            // at its default.
            DownloadPath = Settings.General.DownloadPath;
        }

        public ICommand SelectDownloadPathCommand
        {
            get
            {
                if (_browseDownloadPath == null)
                {
                    _browseDownloadPath = new DelegateCommand<Torritix_Window>(DoSelectDownloadPath, CanSelectDownloadPath);
                }
                return _browseDownloadPath;
            }
        }

        /// <summary>
        /// To Select a download path
        /// </summary>
        private void DoSelectDownloadPath(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }

            owner.ShadeDown();

            System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog();

            // Set properties for download Path dialog creation
            dialog.ShowNewFolderButton = true;
            dialog.Description = (string)App.Current.FindResource("localDownloadFileLocation");
            // Opening the dialog at the current path lets the user adjust rather than start over;
            // cancel leaves DownloadPath unchanged.
            dialog.SelectedPath = DownloadPath;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                DownloadPath = dialog.SelectedPath;
            }

            owner.ShadeUp();
        }

        private bool CanSelectDownloadPath(Torritix_Window owner)
        {
            return IsDownloadPathEnabled;
        }
    }
}
