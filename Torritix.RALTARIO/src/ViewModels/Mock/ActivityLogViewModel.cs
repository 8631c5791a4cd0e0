/*
 * Builds an in-memory activity log and writes it to an XML file the user picks. LoadData fills
 * LogDetail with one generated entry per day of the selected range. It also copies that list to
 * ExportDetail, but only when loading for an export. DoExport shades the owner window, asks for a
 * path and passes it to ExportDiagnostics, which serializes ExportDetail. An export therefore
 * relies on an earlier LoadData call with isExport set; otherwise ExportDetail keeps its earlier
 * value.
 */
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Extensions;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        public ActivityLogViewModel()
        {
        }

        /// <summary>
        /// Loads the log
        /// </summary>
        /// <param name="logDateRange">selected index on the days time frame combox</param>
        protected override void LoadData(LogDateRangeOption logDateRange, bool isExport = false)
        {
            List<LogEntryItem> items = new List<LogEntryItem>();
            // The option's underlying integer is the entry count. A value of 3 gives entries
            // stamped now, one day ago and two days ago; zero or a negative value leaves the list
            // empty.
            for (int i = 0; i < Convert.ToInt32(logDateRange); i++)
            {
                LogEntry entry = new LogEntry()
                {
                    Source = "DCU.Classic",
                    Data = new Dictionary<string, string>() { { "Data", "Mock Log Info Data" }, { "Version", "Mock Version" } },
                    Level = LogLevel.Information,
                    Timestamp = DateTime.Now.AddDays(-i),
                    Message = "Test message for Activity Log view " + i
                };

                items.Add(new LogEntryItem()
                {
                    Entry = entry,
                    HasMoreInfo = true,
                    DataType = string.Empty,
                    IsError = false
                });
            }

            // LogDetail is replaced on every load, while ExportDetail changes only on an export
            // load, so a normal load keeps the last exported set.
            LogDetail = items;
            if (isExport)
            {
                ExportDetail = items;
            }
        }

        /// <summary>
        /// Exports the local diagnostics.
        /// </summary>
        /// <param name="owner">The owning window.</param>
        protected override void DoExport(Torritix_Window owner)
        {          
            // Returning here skips ShadeDown, so the shade calls below stay paired only for a
            // non-null owner.
            if (null == owner)
            {
                return; // only possible if logic is flawed, for PreSharp
            }

            // Shade background
            owner.ShadeDown();

            // Save the current working directory.
            string currentDirectory = Environment.CurrentDirectory;

            // Create a save dialog.
            SaveFileDialog saveFileDialog = new SaveFileDialog();

            // Configure dialog.
            saveFileDialog.Title = (string)App.Current.FindResource("localDiagnosticsExportDialogTitle");
            // The title, file name, extension and filter all come from application resources;
            // FindResource throws for a missing key and the cast throws if a resource is not a
            // string.
            saveFileDialog.FileName = (string)App.Current.FindResource("localDiagnosticsExportDefaultFileName");
            saveFileDialog.DefaultExt = (string)App.Current.FindResource("localDiagnosticsExportDefaultExtension");
            saveFileDialog.Filter = (string)App.Current.FindResource("localDiagnosticsExportDefaultFilter");
            saveFileDialog.FilterIndex = 0;
            saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            saveFileDialog.CheckPathExists = true;
            // The user confirms before an existing file is replaced, so xml.Save below writes over
            // it without another check.
            saveFileDialog.OverwritePrompt = true;

            // Show dialog.
            bool? fileResult = saveFileDialog.ShowDialog(owner);

            // Respond to save file dialog number if it was completed.
            if (true == fileResult)
            {
                // Only an explicit true result exports; a cancelled dialog falls through to
                // restoring the directory and unshading.
                ExportDiagnostics(saveFileDialog.FileName);
            }

            // Restore current working directory after save file dialog.
            Environment.CurrentDirectory = currentDirectory;

            // Un-Shade background
            owner.ShadeUp();
        }
        private void ExportDiagnostics(string exportPath)
        {
            try
            {
                // Each ExportDetail item becomes a LogEntry element, and each Data pair becomes a
                // child element named by its key. A key that is not a valid XML name throws, as
                // does a null ExportDetail, and both land in the catch below.
                XDocument xml =
                    new XDocument(
                        new XElement("LogEntries",
                            new XAttribute("version", "1.0"),
                            new XAttribute("appname", "Torritix Command | Update"),
                            new XAttribute("appversion", "3.0.0"),
                            (from item in ExportDetail
                             select new XElement("LogEntry",
                                 new XElement("Message", item.Entry.Message),
                                 new XElement("Level", item.Entry.Level),
                                 new XElement("Timestamp", item.Entry.Timestamp),
                                 new XElement("Source", item.Entry.Source),
                                 new XElement("Data", (from x in item.Entry.Data select new XElement(Convert.ToString(x.Key), x.Value)))
                             )
                            )
                        )
                    );

                xml.Save(exportPath);

                // A file still missing after Save is reported to the main view model as an unknown
                // error, while exceptions are only logged.
                if (File.Exists(exportPath))
                {
                    _logger.Info("Activity log Successfully exported.");
                }
                else
                {
                    _logger.Info("Activity log Export failed.");
                    App.Current.ViewModelLocator.MainViewModel.ApplicationError(ApplicationErrorType.UnknownError);
                }
            }
            catch (Exception ex)
            {
                // unsuccessful write/export
                _logger.Error("Exception occurred", ex);
            }
        }
    }
}
