/*
 * Captures the schedule settings as a mutable snapshot. The constructor copies the time, mode,
 * weekday, day of month, reboot wait and automation mode from the shared schedule settings, and
 * later property changes only update this object's fields. Two static helpers support presenting
 * or parsing schedule input: a list of quarter-hour time strings and a case-insensitive lookup
 * from weekday abbreviations.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.CLI.Configuration
{
    internal class ScheduleConfiguration
    {
        private AutomationModes _automationMode;
        private DateTime _time;
        private DayOfWeek _dayOfWeek;
        private string _dayOfMonth;
        private ScheduleModeOption _scheduleMode;
        private RebootWaitOption _rebootWait;

        public ScheduleConfiguration()
        {
            _time = Settings.Schedule.Time;
            _scheduleMode = Settings.Schedule.ScheduleMode;
            _dayOfWeek = Settings.Schedule.DayOfWeek;
            _dayOfMonth = Settings.Schedule.DayOfMonth;
            _rebootWait = Settings.Schedule.RebootWait;
            _automationMode = Settings.Schedule.AutomationMode;
        }

        public AutomationModes AutomationMode
        {
            get { return _automationMode; }
            set { _automationMode = value; }
        }

        public DateTime Time
        {
            get { return _time; }
            set { _time = value; }
        }

        public DayOfWeek DayOfWeek
        {
            get { return _dayOfWeek; }
            set { _dayOfWeek = value; }
        }

        public string DayOfMonth
        {
            get { return _dayOfMonth; }
            set { _dayOfMonth = value; }
        }

        public ScheduleModeOption ScheduleMode
        {
            get { return _scheduleMode; }
            set { _scheduleMode = value; }
        }

        public RebootWaitOption RebootWait
        {
            get { return _rebootWait; }
            set { _rebootWait = value; }
        }

        /// <summary>
        /// Builds a new list on every read. Twenty-four hours times four quarter-hour steps gives
        /// 96 entries, running from "00:00" to "23:45".
        /// </summary>
        internal static List<string> TimeOptions
        {
            get
            {
                List<string> result = new List<string>();
                for (int hour = 0; hour < 24; hour++)
                {
                    for (int minute = 0; minute < 60; minute += 15)
                    {
                        // Adding the offset to today's midnight lets the "HH:mm" format produce
                        // zero-padded 24-hour text; for example, hour 9 and minute 45 give
                        // "09:45".
                        result.Add(DateTime.Today.Add(new TimeSpan(hour, minute, 0)).ToString("HH:mm"));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Keys compare ordinally and ignore case, so "mon" and "MON" both map to Monday, while
        /// full names such as "Monday" are not present.
        /// </summary>
        internal static Dictionary<string, DayOfWeek> weekDaysDict = new Dictionary<string, DayOfWeek>(StringComparer.OrdinalIgnoreCase)
                {
                    {"Mon", DayOfWeek.Monday},
                    {"Tue", DayOfWeek.Tuesday},
                    {"Wed", DayOfWeek.Wednesday},
                    {"Thu", DayOfWeek.Thursday},
                    {"Fri", DayOfWeek.Friday},
                    {"Sat", DayOfWeek.Saturday},
                    {"Sun", DayOfWeek.Sunday}
                };
    }
}
