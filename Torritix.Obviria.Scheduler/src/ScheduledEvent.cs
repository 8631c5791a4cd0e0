/*
 * Holds one registration as a settable record that the scheduler edits and the XML store fills;
 * for one-time events the time of day is not stored separately but read from and written into
 * ExactTime, so the two stay in step.
 */
using System;

namespace Torritix.Obviria.Scheduler
{
    public class ScheduledEvent : IScheduledEvent
    {
        private TimeSpan _timeOfDay;

        public string AppID { get; set; }

        public int EventID { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        public TimeSpan TimeOfDay
        {
            get
            {
                // One-time events derive this from ExactTime, so reading it while ExactTime is
                // null throws.
                return (RecurrenceType == RecurrenceType.OneTimeOnly) ? ExactTime.Value.TimeOfDay : _timeOfDay;
            }

            internal set
            {
                if (RecurrenceType == RecurrenceType.OneTimeOnly)
                {
                    // Keeps the date and replaces the clock part, dropping milliseconds:
                    // 10:30:15.750 becomes 10:30:15; ExactTime must already be set.
                    ExactTime = new DateTime(ExactTime.Value.Year, ExactTime.Value.Month, ExactTime.Value.Day, value.Hours, value.Minutes, value.Seconds);
                }
                else
                {
                    _timeOfDay = value;
                }
            }
        }

        public DateTime? ExactTime { get; set; }

        public int? DayInterval { get; set; }

        public int? Day { get; set; }

        public System.DayOfWeek? DayOfWeek { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? LastTriggeredTime { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        internal ScheduledEvent()
        {
            // Set before TimeOfDay so that the setter stores into _timeOfDay rather than reading
            // the still-null ExactTime.
            this.RecurrenceType = RecurrenceType.EveryNumberOfDays;
            this.AppID = String.Empty;
            this.EventID = 0;
            this.CreatedTime = default(DateTime);
            this.TimeOfDay = default(TimeSpan);
            this.Day = default(Nullable<Int32>);
            this.DayInterval = default(Nullable<Int32>);
            this.DayOfWeek = default(Nullable<System.DayOfWeek>);
            this.ExactTime = default(Nullable<DateTime>);
            this.LastTriggeredTime = default(Nullable<DateTime>);
        }

        public object Clone()
        {
            // Copies every field, giving a snapshot that later property changes on this instance
            // do not alter.
            return MemberwiseClone();
        }
    }
}
