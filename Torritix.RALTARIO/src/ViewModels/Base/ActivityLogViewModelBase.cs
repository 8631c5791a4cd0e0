/*
 * Holds the activity log screen's state: the sort column, the sort direction and the date range
 * come from DCUCfg when the object is built, and are written back to DCUCfg when they change.
 * LogDetail and ExportDetail fill themselves on first read through the virtual LoadData, which is
 * empty here. A derived type must override LoadData so that it sets those lists, usually through
 * their setters. Changing the date range reloads the view data straight away. Export is only
 * offered once the view list has entries.
 */
namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Torritix.App.Core.Configuration;
    using Obviria.Configuration;
    using Obviria.Logger;
    using Obviria.UserSettings.Configuration;
    using Clarity.Controls;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Concrete;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;
    using GUI.Core.Constants;

    /// <summary>
    /// ActivityLogViewModelBase class
    /// </summary>
    public class ActivityLogViewModelBase : ViewModel, IActivityLogViewModel
    {
        // Attribute
        private string _sortValue = DCUCfg.ActivityLogSortColumn;
        /// <summary>
        /// The sort column and the sort direction are read from configuration once, when the object
        /// is built, so the view opens with the last saved sort.
        /// </summary>
        private ListSortDirection _sortDirection = DCUCfg.ActivityLogSortDirection;
        private List<LogEntryItem> _logData = null;
        private List<LogEntryItem> _exportData = null;
        /// <summary>
        /// Keeps the raw number from configuration, not the enum. LogDateRangeValue checks it
        /// before use, so a stored number that no option matches never reaches LoadData.
        /// </summary>
        private int _logViewLastDays = DCUCfg.ActivityLogDateRangeValue;
        private DelegateCommand<Torritix_Window> _exportCommand = null;

        protected readonly ILog _logger = LogManager.GetLogger(typeof(ActivityLogViewModelBase));

        public List<LogEntryItem> LogDetail
        {
            get {
                // Loads on first read only. If the override leaves _logData null, each later read
                // calls LoadData again.
                if (_logData == null)
                {
                    LoadData(this.LogDateRangeValue, false);
                }

                return _logData; }
            set { SetProperty(ref _logData, value); }
        }

        public List<LogEntryItem> ExportDetail
        {
            get
            {
                if (_exportData == null)
                {
                    // Export data is always loaded for one year, whatever range the view shows,
                    // and with IsExport true so the override can fill the export list instead of
                    // the view list.
                    LoadData(LogDateRangeOption.OneYear, true);
                }
                return _exportData;
            }
            set { SetProperty(ref _exportData, value); }
        }

        /// <summary>
        /// Gets and sets the column to sort the log.
        /// </summary>
        public string SortColumn
        {
            get { return _sortValue; }
            set
            {
                // Configuration is written only on a real change, but SetProperty still runs every
                // time.
                if (_sortValue != value)
                {
                    DCUCfg.ActivityLogSortColumn = (ConfigValue<string>)value;
                }

                SetProperty(ref _sortValue, value);
            }
        }

        /// <summary>
        /// Gets and sets the direction to sort the log.
        /// </summary>
        public ListSortDirection SortDirection
        {
            get { return _sortDirection; }
            set
            {
                if (_sortDirection != value)
                {
                    DCUCfg.ActivityLogSortDirection = (ConfigValue<ListSortDirection>)value;
                }

                SetProperty(ref _sortDirection, value);
            }
        }

        public List<LogDateRangeOption> LogDateRangeOptions
        {
            get
            {
                return new List<LogDateRangeOption>()
                {
                    LogDateRangeOption.OneWeek,
                    LogDateRangeOption.TwoWeeks,
                    LogDateRangeOption.OneMonth,
                    LogDateRangeOption.ThreeMonths,
                    LogDateRangeOption.OneYear
                };
            }
        }

        public LogDateRangeOption LogDateRangeValue
        {
            get
            {
                LogDateRangeOption logDateRange = LogDateRangeOption.OneMonth;
                // IsDefined is given the int, so it checks whether the number matches a declared
                // member. For example, a stored number with no matching member makes this getter
                // return OneMonth.
                if (Enum.IsDefined(typeof(LogDateRangeOption), _logViewLastDays))
                {
                    logDateRange = (LogDateRangeOption)_logViewLastDays;
                }

                return logDateRange;
            }
            set
            {
                if (_logViewLastDays != (int)value)
                {
                    DCUCfg.ActivityLogDateRangeValue = (ConfigValue<int>)(int)value;
                }
                SetProperty(ref _logViewLastDays, (int)value);

                // Reloads even when the range did not change. It reads the range back through the
                // getter, so LoadData gets the checked enum value.
                LoadData(this.LogDateRangeValue, false);
            }
        }

        public ICommand ExportCommand
        {
            get
            {
                if(_exportCommand == null)
                {
                    // Built once and reused, with CanExport as its can-execute check.
                    _exportCommand = new DelegateCommand<Torritix_Window>(DoExport, CanExport);
                }
                return _exportCommand;           
            }
        }

        public virtual void RefreshActivityLog()
        {
        }

        protected virtual void LoadData(LogDateRangeOption LogDateRange, bool IsExport)
        {
        }

        protected virtual void DoExport(Torritix_Window owner)
        {
        }

        private bool CanExport(Torritix_Window owner)
        {
            // Checks the view list, not _exportData, so export is only possible after the view
            // list has loaded at least one entry.
            return _logData != null && _logData.Count > 0;
        }
    }
}
