using Torritix.Obviria.Scheduler.Storage;
using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
   /// <summary>
   /// IScheduler interface
   /// </summary>
   public interface IScheduler : IDisposable
   {
      event EventHandler<SchedulerEventArg> EventExpired;
      event EventHandler<SchedulerTimerEventArgs> SchedulerTimerFired;
      /// <summary>
      /// Raised when registered events change, with no arguments describing the change.
      /// </summary>
      event EventHandler EventChanged;

      bool Start();

      #region Recurring Events Registration

      /// <summary>
      /// Day selects a day of the month; the event recurs monthly at the given time of day.
      /// </summary>
      IScheduledEvent RegisterMonthlyEvent(string appID, int eventID, int day, TimeSpan time);

      IScheduledEvent RegisterWeeklyEvent(string appID, int eventID, DayOfWeek dayOfWeek, TimeSpan time);

      /// <summary>
      /// DayInterval is the number of days between occurrences, at the given time of day.
      /// </summary>
      IScheduledEvent RegisterEveryNumberOfDaysEvent(string appID, int eventID, int dayInterval, TimeSpan time);
      #endregion

      IScheduledEvent RegisterOneTimeEvent(string appID, int eventID, DateTime time);

      /// <summary>
      /// Returns a bool reporting whether the event was removed.
      /// </summary>
      bool DeregisterEvent(string appID, int eventID);

      IReadOnlyList<IScheduledEvent> GetEvents(string appID);
   }
}
