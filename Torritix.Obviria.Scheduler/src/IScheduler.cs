using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// This defines the IScheduler interface
    /// </summary>
    public interface IScheduler : System.IDisposable
    {
        /// <summary>
        /// Event expired event handler
        /// </summary>
        event System.EventHandler<SchedulerEventArg> EventExpired;

        /// <summary>
        /// Event changed event handler, raised when registered events change, with no arguments
        /// describing the change
        /// </summary>
        event System.EventHandler EventChanged;

        /// <summary>
        /// Scheduler timer has been fired event handler
        /// </summary>
        event System.EventHandler<SchedulerTimerEventArgs> SchedulerTimerFired;


        /// <summary>
        /// This define the Start method
        /// </summary>
        /// <returns>success status</returns>
        Boolean Start();

        /// <summary>
        /// Get a list of currently registered events based on the specified App ID
        /// </summary>
        /// <param name="appID">Used to filter results</param>
        /// <returns></returns>
        IReadOnlyList<IScheduledEvent> GetEvents(String appID);

        /// <summary>
        /// Register an event on the calendar for the day and time specified.  Doesn't recur
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        IScheduledEvent RegisterOneTimeEvent(String appID, Int32 eventID, DateTime time);

        #region Recurring Events Registration

        /// <summary>
        /// Register an event on the calendar for everytime number of days
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="dayInterval">Number of days between occurrence, at the given time of day</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        IScheduledEvent RegisterEveryNumberOfDaysEvent(String appID, Int32 eventID, Int32 dayInterval, TimeSpan time);

        /// <summary>
        /// Register an event on the calendar for a specified day
        /// Day selects a day of the month; the event recurs monthly at the given time of day.
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="day">Scheduled occurence date monthly</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        IScheduledEvent RegisterMonthlyEvent(String appID, Int32 eventID, Int32 day, TimeSpan time);

        /// <summary>
        /// Register an event on the calendar at a specified day of the week
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="dayOfWeek">Scheduled occurence day of week</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        IScheduledEvent RegisterWeeklyEvent(String appID, Int32 eventID, DayOfWeek dayOfWeek, TimeSpan time);
        #endregion

        /// <summary>
        /// De-register event if an event that matches the parameters given exists
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <returns>whether the event was removed</returns>
        Boolean DeregisterEvent(String appID, Int32 eventID);

        /// <summary>
        /// Update a scheduled event last triggered time. This is called when the consumer performs a scheduled event  
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="triggeredTime"></param>
        void UpdateLastTriggeredTime(Int32 eventId, DateTime triggeredTime);
    }
}
