namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System;
    using System.IO;
    using System.Security;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using Torritix.App.Core.Configuration;
    using Obviria.Logger;
    using Obviria.UserSettings.Configuration;
    using Clarity.Controls;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Concrete;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;
    using DialogResult = System.Windows.Forms.DialogResult;
    using MessageBox = Clarity.Controls.Torritix_MessageBox;

    /// <summary>
    /// AdvancedDriverRestoreSettingsViewModelBase class
    /// </summary>
    public class AdvancedDriverRestoreSettingsViewModelBase : ViewModel, IAdvancedDriverRestoreSettingsViewModel
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(AdvancedDriverRestoreSettingsViewModelBase));
        private bool _isAdvancedDriverRestoreEnabled;
        private bool _isCabSourceTorritix;
        private string _cabPath = string.Empty;
        private DelegateCommand<Torritix_Window> _browseCabPath;

        /// <summary>
        /// Gets and sets a value indicating whether Advanced Driver Restore is Enabled or not.
        /// </summary>
        public bool IsAdvancedDriverRestoreEnabled
        {
            get { return _isAdvancedDriverRestoreEnabled; }
            set { SetProperty(ref _isAdvancedDriverRestoreEnabled, value); }
        }

        public bool IsFeatureAvailableEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }
        /// <summary>
        /// Reading this property has a side effect: while Torritix is the CAB source, any read
        /// clears CabPath.
        /// </summary>
        public bool IsCabSourceTorritix
        {
            get
            {
                if (_isCabSourceTorritix)
                {
                    // A local CAB path is meaningless when the source is Torritix, so it is wiped
                    // rather than kept alongside.
                    CabPath = string.Empty;
                }
                return _isCabSourceTorritix;
            }
            set
            {
                SetProperty(ref _isCabSourceTorritix, value);
            }
        }

        public string CabPath
        {
            get
            {
                return _cabPath;
            }
            set
            {
                SetProperty(ref _cabPath, value);
            }
        }

        public bool IsCabSourceTorritixEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }


        /// <summary>
        /// Initializes a new instance of the AdvancedDriverRestoreSettingsViewModelBase class.
        /// </summary>
        public AdvancedDriverRestoreSettingsViewModelBase()
        {
            // Order matters: IsCabSourceTorritix is set before CabPath, so the stored path is kept
            // even if the source flag is on; the clearing happens only when the getter is later
            // read.
            IsAdvancedDriverRestoreEnabled = Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled;
            IsCabSourceTorritix = Settings.AdvancedDriverRestore.IsCabSourceTorritix;
            CabPath = Settings.AdvancedDriverRestore.CabPath;
        }

        public ICommand BrowseCabFilePathCommand
        {
            get
            {
                if (_browseCabPath == null)
                {
                    _browseCabPath = new DelegateCommand<Torritix_Window>(DoBrowseCabFilePath, CanBrowseCabFilePath);
                }
                return _browseCabPath;
            }
        }

        /// <summary>
        /// To Select a Local Cab file path.
        /// </summary>
        private void DoBrowseCabFilePath(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }

            // ShadeDown is matched by ShadeUp at the end; both the accept and cancel paths fall
            // through to it.
            owner.ShadeDown();

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            dialog.Title = (string)App.Current.FindResource("localBrowseCabDialogTitle");
            dialog.FileName = string.Empty;
            dialog.DefaultExt = (string)App.Current.FindResource("localCabDefaultExt");
            dialog.Filter = (string)App.Current.FindResource("localCabDefaultFileFilter");
            dialog.FilterIndex = 0;
            dialog.InitialDirectory = DCUCfg.MyDocumentsPath;
            dialog.CheckPathExists = true;
            dialog.Multiselect = false;
           
            bool? result = dialog.ShowDialog(owner);
            if (result == true)
            {
                try
                {
                    // The filter alone does not stop other files, since the user can type any
                    // name, so the extension is checked again, case-insensitively.
                    if (System.IO.Path.GetExtension(dialog.FileName).ToLower() == ".cab")
                    {
                        CabPath = dialog.FileName;
                    }
                    else
                    {
                        MessageBox.Show("AdvancedDriverRestoreSettings", (string)App.Current.FindResource("localCatalogCabFileValidationMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }

                }
                catch (Exception e)
                {
                    _logger.Error("Exception Occurred.", e);
                }
            }

            owner.ShadeUp();
        }

        /// <summary>
        /// Browsing is tied to the same control-enabled rule as the CAB source option, not to
        /// whether a local source is selected.
        /// </summary>
        private bool CanBrowseCabFilePath(Torritix_Window owner)
        {
            return IsCabSourceTorritixEnabled;
        }
    }
}
