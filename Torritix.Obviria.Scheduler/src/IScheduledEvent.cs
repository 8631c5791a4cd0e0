using System;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Interface to access the event properties: a read-only view of a registration; Clone lets
    /// the scheduler hand out snapshots that later changes do not affect.
    /// </summary>
    public interface IScheduledEvent : ICloneable
    {
        /// <summary>
        /// Identify the owner of the specified event 
        /// </summary>
        String AppID { get; }

        /// <summary>
        /// Used in conjunction with appID to further identify a specified event within an application
        /// </summary>
        Int32 EventID { get; }

        /// <summary>
        /// Identifies type of recurrence 
        /// </summary>
        RecurrenceType RecurrenceType { get; }

        /// <summary>
        /// Identifies exact scheduled time in DateTime
        /// Meaningful for one-time events; recurring events use TimeOfDay with DayInterval, Day or
        /// DayOfWeek.
        /// </summary>
        DateTime? ExactTime { get; }

        /// <summary>
        /// Retained for EveryNumberOfDays recurring type
        /// </summary>
        Int32? DayInterval { get; } // Number of days of recurrence

        /// <summary>
        /// Retained for Monthly recurring type
        /// </summary>
        Int32? Day { get; } // Is a specific day in a month.

        /// <summary>
        /// Retained for Weekly recurring type
        /// </summary>
        DayOfWeek? DayOfWeek { get; }

        /// <summary>
        /// TimeSpan on event for a specified date
        /// </summary>
        TimeSpan TimeOfDay { get; }

        /// <summary>
        /// Tracks the time the event was created and "registered" with the scheduler
        /// </summary>
        DateTime CreatedTime { get; }

        /// <summary>
        /// Tracks the last time the scheduling event was triggered and handled after it expired.  Might be null if
        /// the event hasn't been triggered yet after it was created.
        /// </summary>
        DateTime? LastTriggeredTime { get; }
    }
}
