/*
 * Holds the inventory as a list that derived classes replace whole from GetInventoryData.
 * Alongside it, the class keeps the column and direction the view sorts by and a loading flag that
 * only derived classes set. Export is enabled only while the list has items. It takes the owner
 * window, shades that window while the save dialog is open, and writes the items ordered by
 * component type, whatever the current sort.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Microsoft.Win32;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Extensions;
using Torritix.Obviria.Logger;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The system details window: the machine's inventory as a sortable list, exportable as text.
    /// </summary>
    public class SystemDetailsViewModelBase : ViewModel, ISystemDetailsViewModel
    {
        protected readonly ILog _logger = LogManager.GetLogger(typeof(SystemDetailsViewModelBase));

        private List<SystemDetailsEntryItem> _detailListing;
        /// <summary>
        /// The view opens sorted by component type, ascending.
        /// </summary>
        private string _sortColumn = nameof(SystemDetailsEntryItem.ComponentType);
        private ListSortDirection _sortDirection = ListSortDirection.Ascending;
        private bool _isLoading;
        private DelegateCommand<Torritix_Window> _exportCommand;

        public List<SystemDetailsEntryItem> DetailListing
        {
            get { return _detailListing; }
            // IsSystemDetailAvailable is named as well because it is derived from this list and
            // has no setter of its own to raise the change.
            set { SetProperty(ref _detailListing, value, nameof(DetailListing), nameof(IsSystemDetailAvailable)); }
        }

        public string SortColumn
        {
            get { return _sortColumn; }
            set { SetProperty(ref _sortColumn, value); }
        }

        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set { SetProperty(ref _sortDirection, value); }
        }

        public bool IsSystemDetailAvailable
        {
            // Both a null list and an empty list count as unavailable.
            get { return _detailListing != null && _detailListing.Count > 0; }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            protected set { SetProperty(ref _isLoading, value); }
        }

        public ICommand ExportCommand
        {
            get
            {
                if (_exportCommand == null)
                {
                    // The owner window passed in is ignored here; only the list's contents enable
                    // the command.
                    _exportCommand = new DelegateCommand<Torritix_Window>(DoExport, owner => IsSystemDetailAvailable);
                }
                return _exportCommand;
            }
        }

        /// <summary>
        /// This virtual method is empty here; derived classes fill DetailListing and IsLoading.
        /// </summary>
        public virtual void GetInventoryData()
        {
        }

        /// <summary>
        /// Writes the listing, one tab-separated line per item, to a file the user picks.
        /// </summary>
        private void DoExport(Torritix_Window owner)
        {
            // With no owner passed in, both shading calls are skipped.
            owner?.ShadeDown();
            try
            {
                var dialog = new SaveFileDialog
                {
                    Title = (string)App.Current.FindResource("localSysDetailsExportDialogTitle"),
                    FileName = (string)App.Current.FindResource("localSysDetailsExportDefaultFileName"),
                    DefaultExt = ".txt",
                    Filter = (string)App.Current.FindResource("localTextFileFilter"),
                    InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
                    OverwritePrompt = true
                };
                // ShowDialog returns a nullable bool, and both false (cancel) and null skip the
                // export.
                if (dialog.ShowDialog(owner) == true)
                {
                    var text = new StringBuilder();
                    // OrderBy is stable, so items of the same component type keep their order from
                    // the list.
                    foreach (var item in DetailListing.OrderBy(item => item.ComponentType))
                    {
                        // For example, "Video", "Graphics", "1.2", "GPU" becomes
                        // "Video\tGraphics\t1.2\tGPU"; a null field becomes an empty string.
                        text.AppendLine(string.Join("\t", item.ComponentType, item.Display, item.Version, item.Device));
                    }
                    // This replaces any existing file (the dialog has already asked);
                    // Encoding.UTF8 writes a byte order mark first.
                    File.WriteAllText(dialog.FileName, text.ToString(), Encoding.UTF8);
                    _logger.Info("System details exported");
                }
            }
            catch (Exception ex)
            {
                // Failures in the resources, the dialog or the write are logged and not rethrown,
                // so the shade below is still lifted.
                _logger.Error("Exception Occurred.", ex);
            }
            owner?.ShadeUp();
        }
    }
}
