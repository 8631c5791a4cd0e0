/*
 * Exports and imports all Settings as an XML file through ConfigManager. Both paths dim the owner
 * window while a file dialog is open and put back the process working directory afterwards. Import
 * asks the user to confirm, resets Settings if an earlier import left traces, and reads each
 * Property element into App.dictionaryImportedKey. It then imports the file into Settings and
 * refreshes the settings, BIOS and proxy view-models. App.dictionaryImportedKey and
 * DCUCfg.ImportedKeyArray are the state shared with the rest of the program.
 */
namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Input;
    using System.IO;
    using System.Xml;
    using Torritix.App.Core.Configuration;    
    using Obviria.Configuration;
    using Obviria.Logger;
    using Obviria.UserSettings.Configuration;
    using Clarity.Controls;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;
    using GUI.Core.Constants;
    using DialogResult = System.Windows.Forms.DialogResult;
    using MessageBox = Clarity.Controls.Torritix_MessageBox;

    /// <summary>
    /// ImportExportTabViewModelBase class
    /// </summary>
    public class ImportExportTabViewModelBase : ViewModel, IImportExportTabViewModel
    {
        /// <summary>
        /// Only read by CanSave and never changed in this class, so the import command's check
        /// always returns true here.
        /// </summary>
        private bool _canSave = true;
        private DelegateCommand<Torritix_Window> _exportSettingsCmd = null;
        private DelegateCommand<Torritix_Window> _importSettingsCmd = null;


        protected readonly ILog _logger = LogManager.GetLogger(typeof(ImportExportTabViewModelBase));

        /// <summary>
        /// Gets and sets a value indicating whether the import export controls are enabled or not.
        /// </summary>
        public bool IsImportExportEnabled
        {
            get
            {
                return Common.IsControlEnabled();
            }
        }

        /// <summary>
        /// To Export user settings
        /// </summary>
        public ICommand ExportSettingsCommand
        {
            get
            {
                if (_exportSettingsCmd == null)
                {
                    // No can-execute check is given, unlike the import command.
                    _exportSettingsCmd = new DelegateCommand<Torritix_Window>(DoExportUserSettings, null);
                }

                return _exportSettingsCmd;
            }
        }

        /// <summary>
        /// To Import user settings
        /// </summary>
        public ICommand ImportSettingsCommand
        {
            get
            {
                if (_importSettingsCmd == null)
                {
                    _importSettingsCmd = new DelegateCommand<Torritix_Window>(DoImportUserSettings, CanSave);
                }

                return _importSettingsCmd;
            }
        }

        /// <summary>
        /// To export user settings to a specified location
        /// </summary>
        private void DoExportUserSettings(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }

            // The window is dimmed before the dialog and brightened at the end. File errors are
            // caught below, so a failed write still reaches ShadeUp.
            owner.ShadeDown();

            // Initial Directory
            string currentDir = Environment.CurrentDirectory;

            // The working directory was saved just before this dialog, because the dialog can
            // change it. It is put back near the end.
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension
            dialog.Title = (string)App.Current.FindResource("localSettingsExportDialogTitle");
            dialog.FileName = (string)App.Current.FindResource("localSettingsDefaultFileName");
            dialog.DefaultExt = (string)App.Current.FindResource("localSettingsDefaultExt");
            dialog.Filter = (string)App.Current.FindResource("localSettingsDefaultFileFilter");
            dialog.FilterIndex = 0;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.CheckPathExists = true;
            dialog.OverwritePrompt = true;

            bool? result = dialog.ShowDialog(owner);
            if (result == true)
            {
                try
                {
                    // FileMode.Create empties an existing file. The dialog already asked before
                    // overwriting, through OverwritePrompt.
                    using (FileStream fs = File.Open(dialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        using (Obviria.Configuration.Transform.XmlExporter xmlExporter = new Obviria.Configuration.Transform.XmlExporter(fs))
                        {
                            // The nested using blocks dispose the exporter before the file stream
                            // it writes to.
                            ConfigManager.Export(typeof(Settings), xmlExporter, true);
                        }
                    }
                    string auditLogMessage = "XML file was exported";
                    _logger.Info(auditLogMessage);
                }
                catch (Exception e)
                {
                    _logger.Error("Exception Occurred.", e);
                }
            }

            Environment.CurrentDirectory = currentDir;
            owner.ShadeUp();
        }


        /// <summary>
        /// To import user settings from a specified location
        /// </summary>
        private void DoImportUserSettings(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }

            string message = (string)App.Current.FindResource("localOverwriteWarningMessage");
            string heading = (string)App.Current.FindResource("localOverwriteWarningHeading");

            // If the user does not answer Yes, nothing else happens: no dimming, no dialog, no
            // change.
            if (MessageBox.Show(owner, heading, message, MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
            {
                owner.ShadeDown();

                // Initial Directory
                string currentDir = Environment.CurrentDirectory;

                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                // Replaced below by a reference to the current App.dictionaryImportedKey, so the
                // catch can put back the dictionary that was there before this import.
                Dictionary<string, string> _dictionay = new Dictionary<string, string>();

                // Set filter for file extension and default file extension
                dialog.Title = (string)App.Current.FindResource("localSettingsImportDialogTitle");
                dialog.FileName = (string)App.Current.FindResource("localSettingsDefaultFileName");
                dialog.DefaultExt = ".xml";
                dialog.Filter = (string)App.Current.FindResource("localSettingsDefaultFileFilter");
                dialog.FilterIndex = 0;
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.CheckPathExists = true;
                dialog.Multiselect = false;

                bool? result = dialog.ShowDialog(owner);
                if (result == true)
                {
                    try
                    {
                        // This stream stays open and unread until XmlImporter uses it.
                        // ReadXmlConfiguration reads the same file separately by path, and the
                        // ReadWrite share lets both opens work.
                        using (Stream stream = File.Open(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            string[] _ValidateKeyArray = DCUCfg.ImportedKeyArray;
                            // If the earlier dictionary had keys, ReadXmlConfiguration swaps in a
                            // new instance and this reference keeps the old one. If it was empty,
                            // both names point to the same object that gets filled.
                            _dictionay = App.dictionaryImportedKey;
                            

                            //If an import is already done
                            if (App.dictionaryImportedKey.Count > 0 || _ValidateKeyArray != null && _ValidateKeyArray.Length > 0)
                            {
                                // Runs when the in-memory dictionary or the stored key array shows
                                // an earlier import (&& binds tighter than ||). All Settings are
                                // reset and pushed to the view-models before the new file is
                                // applied.
                                ConfigManager.ResetAll(typeof(Settings), true);
                                App.Current.ViewModelLocator.SettingsViewModel.AssignViewModelValues();
                            }
                            // A parse failure inside ReadXmlConfiguration is caught there. It
                            // leaves the dictionary empty, and the import below still goes ahead.
                            ReadXmlConfiguration(dialog.FileName);

                            //Populate the imported config into XmlImporter module
                            Obviria.Configuration.Transform.XmlImporter xmlImporter = new Obviria.Configuration.Transform.XmlImporter(stream);
                            // Reads from the stream opened above, which is still at its start.
                            ConfigManager.Import(typeof(Settings), xmlImporter, true);
                        }
                        string auditLogMessage = "Settings Imported from MySettings File";
                        _logger.Info(auditLogMessage);
                    }
                    catch (Exception ex)
                    {
                        // Puts back the dictionary from before this import, tags the exception
                        // with the file path for the log, and reports a GUI error.
                        App.dictionaryImportedKey = _dictionay;
                        //Store the source file name in case of exception, so the logger can log that file name.
                        ex.Data.Add("SourceFile", dialog.FileName);
                        _logger.Error("Error Occurred.", ex);
                        App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.GUIError, true);
                    }

                    //The remaining imports here for UI updates
                    App.Current.ViewModelLocator.SettingsViewModel.AssignViewModelValues();
                    // This refresh runs after a successful or a failed import, so the view-models
                    // show whatever Settings now hold.
                    App.Current.ViewModelLocator.BIOSSettingsViewModel.ShowPasswordIsEnabled = false;
                    
                    // Toggle the proxy settings.
                    App.Current.ViewModelLocator.ProxySettingsViewModel.ShowPasswordIsEnabled = false;
                    // The server, port and authentication controls are enabled only for an admin
                    // with no default proxy. UseAuthenticationIsEnabled also needs
                    // UseAuthentication. For example, an admin with both flags false gets the
                    // first three true and that one false.
                    App.Current.ViewModelLocator.ProxySettingsViewModel.ServerEnabled = ((!App.Current.ViewModelLocator.ProxySettingsViewModel.UseDefaultProxy) && App.IsAdmin);
                    App.Current.ViewModelLocator.ProxySettingsViewModel.PortEnabled = ((!App.Current.ViewModelLocator.ProxySettingsViewModel.UseDefaultProxy) && App.IsAdmin);
                    App.Current.ViewModelLocator.ProxySettingsViewModel.UseAuthenticationEnabled = ((!App.Current.ViewModelLocator.ProxySettingsViewModel.UseDefaultProxy) && App.IsAdmin);
                    App.Current.ViewModelLocator.ProxySettingsViewModel.UseAuthenticationIsEnabled = ((!App.Current.ViewModelLocator.ProxySettingsViewModel.UseDefaultProxy) && App.Current.ViewModelLocator.ProxySettingsViewModel.UseAuthentication && App.IsAdmin);
                }

                // Runs whether or not a file was picked, but only when the user confirmed above.
                Environment.CurrentDirectory = currentDir;
                owner.ShadeUp();
            }
        }

        private bool CanSave(Torritix_Window dialog)
        {
            return _canSave;
        }

        /// <summary>
        /// Fills App.dictionaryImportedKey from every Property element in the file. The key is the
        /// value of its first attribute and the value is its inner text.
        /// </summary>
        private void ReadXmlConfiguration(string filePath)
        {
            try
            {
                // A non-empty dictionary is replaced, not cleared, so a caller holding the old
                // instance keeps its entries.
                if (App.dictionaryImportedKey.Count > 0)
                {
                    App.dictionaryImportedKey = new Dictionary<string, string>();
                }

                System.Xml.XmlDocument file = new System.Xml.XmlDocument();
                // A null resolver stops XmlDocument from fetching external DTDs or entities while
                // it loads.
                file.XmlResolver = null;
                file.Load(filePath);

                XmlNodeList listOfProperties = file.GetElementsByTagName("Property");

                foreach (XmlNode property in listOfProperties)
                {
                    string key = property.Attributes[0].Value;
                    string value = property.InnerText;
                    // A repeated key, or a Property with no attributes, throws here. The catch
                    // then empties the whole dictionary, not just the bad entry.
                    App.dictionaryImportedKey.Add(key, value);
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, so the caller does not learn about it.
                App.dictionaryImportedKey.Clear();
                _logger.Error("Error Occurred.", ex);
            }
        }

    }       
}
