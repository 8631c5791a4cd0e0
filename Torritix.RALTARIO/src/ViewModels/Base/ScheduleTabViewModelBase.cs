/*
 * View model for the schedule tab, seeded from Settings.Schedule and exposing the chosen values
 * plus derived enable flags. ScheduleMode and AutomationMode announce the flags that depend on
 * them, so the reboot-wait control follows both choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The schedule tab (Settings.Schedule, saved by property name; on OK SettingsViewModelBase
    /// also registers the schedule with the service's scheduler).
    /// </summary>
    public class ScheduleTabViewModelBase : ViewModel, IScheduleTabViewModel
    {
        /// <summary>
        /// Field initializers read Settings.Schedule once, at construction; later changes to the
        /// stored settings reach only a new instance.
        /// </summary>
        private DateTime _time = Settings.Schedule.Time;
        private DayOfWeek _dayOfWeek = Settings.Schedule.DayOfWeek;
        private string _dayOfMonth = Settings.Schedule.DayOfMonth;
        private ScheduleModeOption _scheduleMode = Settings.Schedule.ScheduleMode;
        private AutomationModes _automationMode = Settings.Schedule.AutomationMode;
        private RebootWaitOption _rebootWait = Settings.Schedule.RebootWait;

        public List<ScheduleModeOption> ScheduleModeOptions
        {
            // Enum.GetValues returns one element per name, so an alias would repeat a value;
            // Distinct keeps each value once. The list is rebuilt on every get.
            get { return new List<ScheduleModeOption>(((ScheduleModeOption[])Enum.GetValues(typeof(ScheduleModeOption))).Distinct()); }
        }

        public DateTime Time
        {
            get { return _time; }
            set { SetProperty(ref _time, value); }
        }

        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set { SetProperty(ref _dayOfWeek, value); }
        }

        public string DayOfMonth
        {
            get { return _dayOfMonth; }
            set { SetProperty(ref _dayOfMonth, value); }
        }

        public ScheduleModeOption ScheduleMode
        {
            get { return _scheduleMode; }
            // The two derived names are raised as well, since both read ScheduleMode;
            // IsRebootWaitEnabled reads it through IsAutomationModeEnabled.
            set { SetProperty(ref _scheduleMode, value, nameof(ScheduleMode), nameof(IsAutomationModeEnabled), nameof(IsRebootWaitEnabled)); }
        }

        public bool IsScheduleModeEnabled
        {
            // Read on every get; a change in the lock is not announced, so dependents refresh only
            // when ScheduleMode or AutomationMode is set.
            get { return Common.IsControlEnabled(); }
        }

        /// <summary>
        /// What a scheduled run does matters only when runs are scheduled.
        /// </summary>
        public bool IsAutomationModeEnabled
        {
            get { return IsScheduleModeEnabled && ScheduleMode != ScheduleModeOption.Manual; }
        }

        /// <summary>
        /// The restart delay applies only to scheduled runs that install.
        /// </summary>
        public bool IsRebootWaitEnabled
        {
            // E.g. ScheduleMode Manual gives false for both flags whatever AutomationMode holds;
            // with settings unlocked, a non-manual mode plus Apply enables both.
            get { return IsAutomationModeEnabled && AutomationMode == AutomationModes.Apply; }
        }

        public AutomationModes AutomationMode
        {
            get { return _automationMode; }
            // Only IsRebootWaitEnabled is raised here, since IsAutomationModeEnabled does not read
            // AutomationMode.
            set { SetProperty(ref _automationMode, value, nameof(AutomationMode), nameof(IsRebootWaitEnabled)); }
        }

        public RebootWaitOption RebootWait
        {
            get { return _rebootWait; }
            set { SetProperty(ref _rebootWait, value); }
        }
    }
}
