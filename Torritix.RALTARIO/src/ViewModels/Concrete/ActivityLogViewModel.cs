/*
 * Loads the activity log from the update client as Unicode XML, keeps only Normal-level entries
 * inside the selected day range, and turns them into LogEntryItem rows that it publishes through
 * LogDetail. RefreshActivityLog reruns that load with the current LogDateRangeValue. DoExport asks
 * the client for the same log and writes the raw text to a file the user picks. Both paths reach
 * the client through InstanceHandler.ExecuteClient and report exceptions only to _logger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Torritix.Clarity.Controls;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.Update;
using Torritix.Obviria.Logger;
using System.Xml.Linq;
using Torritix.GUI.Core.Extensions;
using Torritix.GUI.Core.Constants;
using Microsoft.Win32;
using Torritix.GUI.Core.Converters;
using Constants = Torritix.GUI.Core.Constants;
using LogLevel = Torritix.GUI.Core.Constants.LogLevel;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ActivityLogViewModel : ActivityLogViewModelBase
    {
        public override void RefreshActivityLog()
        { 
            LoadData(LogDateRangeValue, false);
        }

        protected override void LoadData(LogDateRangeOption logDateRange, bool isExport = false)
        {
            // LogDetail is cleared before anything can throw, so when a load fails the view shows
            // an empty list instead of entries left over from an earlier load.
            LogDetail = new List<LogEntryItem>();

            List<LogEntryItem> logEntries = new List<LogEntryItem>();
            string xmlContent = string.Empty;

            // The option's numeric value is used as a count of days. For example, an option whose
            // value is 30 asks for the last 30 days.
            TimeRange timeRange = TimeRange.Last(TimeSpan.FromDays((int)logDateRange));

            try
            {
                InstanceHandler instanceHandler = new InstanceHandler(App.ApplicationInfo);
                // The callback stores its text in the captured xmlContent. If the callback never
                // runs, xmlContent stays empty and the parsing below is skipped.
                instanceHandler.ExecuteClient(T =>
                {
                    using (Stream stream = T.GetActivityLog(timeRange, Language.English, LogFormat.Unknown, PackageType.Unknown))
                    using (StreamReader sr = new StreamReader(stream, Encoding.Unicode))
                    {
                        xmlContent = sr.ReadToEnd();
                    }
                }, 3);

                if (!string.IsNullOrEmpty(xmlContent))
                {
                    // The XML needs a LogEntries root whose LogEntry children each have message,
                    // source, level, timestamp and data elements. A missing element or a level
                    // name that Enum.Parse does not know throws, and the catch below then leaves
                    // LogDetail empty.
                    logEntries = XDocument.Parse(xmlContent)
                        .Element("LogEntries")
                        .Elements("LogEntry")
                        .Where(xml => searchFilter(xml, (int)logDateRange))
                        .Select(xml => new LogEntryItem()
                        {
                            Entry = new LogEntry()
                            {
                                Message = xml.Element("message").Value,
                                Source = xml.Element("source").Value,
                                Level = (LogLevel)Enum.Parse(typeof(LogLevel), xml.Element("level").Value),
                                Timestamp = Convert.ToDateTime(xml.Element("timestamp").Value),
                                Data = XmlToDictionaryConverter.XElementToDictionaryString(xml.Element("data"))
                            }
                        })
                    .ToList();

                    // HasMoreInfo is true when Data has any key. Because && binds tighter than ||,
                    // IsError is true when Type is "Error" or Status is "Failed". For example,
                    // Data {Status: Failed} gives IsError true and an empty DataType.
                    foreach (LogEntryItem tmpEntry in logEntries)
                    {
                        tmpEntry.HasMoreInfo = tmpEntry.Entry.Data.Count > 0;
                        tmpEntry.DataType = tmpEntry.Entry.Data.ContainsKey("Type") ? tmpEntry.Entry.Data["Type"] : string.Empty;
                        tmpEntry.IsError = tmpEntry.Entry.Data.ContainsKey("Type") && tmpEntry.Entry.Data["Type"] == "Error" || tmpEntry.Entry.Data.ContainsKey("Status") && tmpEntry.Entry.Data["Status"] == "Failed";
                    }
                }

                LogDetail = logEntries;
            }
            catch (Exception ex)
            {
                _logger.Error("Error occurred", ex);
            }
        }

        /// <summary>
        /// Keeps an entry only if its level text equals the name of LogLevel.Normal and its
        /// timestamp parses to a time later than now minus filterTime days. For example, with
        /// filterTime 7 at noon, the cutoff is noon seven days earlier. An entry whose timestamp
        /// cannot be parsed is dropped.
        /// </summary>
        private bool searchFilter(XElement logEntry, int filterTime)
        {
            bool ret = false;
            DateTime time;

            if ((logEntry.Element("level").Value == Torritix.GUI.Core.Constants.LogLevel.Normal.ToString()) && DateTime.TryParse((string)logEntry.Element("timestamp"), out time))
            {
                DateTime filterdate = DateTime.Now - new TimeSpan(filterTime, 0, 0, 0);
                if (time > filterdate)
                    ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Does nothing without an owner window. Otherwise it shades the owner and shows a save
        /// dialog whose title, file name, extension and filter come from application resources. On
        /// confirmation it writes the client's activity log text to the chosen path in Unicode.
        /// </summary>
        protected override void DoExport(Torritix_Window owner)
        {
            if (owner == null)
            {
                return;
            }

            owner.ShadeDown();
            // The working directory is saved here and restored at the end, since the save dialog
            // can change the process's current directory.
            string currentDirectory = Environment.CurrentDirectory;

            var dialog = new SaveFileDialog();
            dialog.Title = (string)App.Current.FindResource("localDiagnosticsExportDialogTitle");
            dialog.FileName = (string)App.Current.FindResource("localDiagnosticsExportDefaultFileName");
            dialog.DefaultExt = (string)App.Current.FindResource("localDiagnosticsExportDefaultExtension");
            dialog.Filter = (string)App.Current.FindResource("localDiagnosticsExportDefaultFilter");
            dialog.FilterIndex = 0;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            dialog.CheckPathExists = true;
            dialog.OverwritePrompt = true;
            bool? result = dialog.ShowDialog(owner);

            if (result.HasValue && result.Value)
            {
                try
                {
                    int retVal = 1;
                    TimeRange timeRange = TimeRange.Last(TimeSpan.FromDays((int)LogDateRangeValue));

                    InstanceHandler instanceHandler = new InstanceHandler(App.ApplicationInfo);
                    instanceHandler.ExecuteClient(T =>
                    {
                        using (Stream stream = T.GetActivityLog(timeRange, Language.English, LogFormat.Unknown, PackageType.Unknown))
                        using (StreamReader sr = new StreamReader(stream, Encoding.Unicode))
                        {
                            // The export writes the unparsed stream, so it is not filtered by
                            // level the way the on-screen list is.
                            File.WriteAllText(dialog.FileName, sr.ReadToEnd(), Encoding.Unicode);
                        }
                    }, 3);

                    // The export counts as failed when no file exists at the chosen path
                    // afterwards. That is logged and raised through the main view model's
                    // ApplicationError.
                    if (retVal == 0 || !File.Exists(dialog.FileName))
                    {
                        _logger.Info("Export Diagnostics File Failed");
                        App.Current.ViewModelLocator.MainViewModel.ApplicationError(Constants.ApplicationErrorType.SCAN_GENERIC, true);
                    }
                    else
                    {
                        _logger.Info("Diagnostics Exported");
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error("Error occurred", ex);
                }
            }

            // These steps sit outside the try, so the directory is restored and the owner unshaded
            // even after an exception or a cancelled dialog.
            Environment.CurrentDirectory = currentDirectory;
            owner.ShadeUp();
        }
    }
}
