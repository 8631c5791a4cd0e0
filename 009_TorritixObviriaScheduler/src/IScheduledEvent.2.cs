using System;

namespace Torritix.Obviria.Scheduler
{
   /// <summary>
   /// Recurrence type
   /// </summary>
   public enum RecurrenceType : int
   {
      /// <summary>
      /// Stored as int values, so reordering or inserting members changes the meaning of saved
      /// events.
      /// </summary>
      OneTimeOnly = 0,
      EveryNumberOfDays,
      Weekly,
      Monthly
   }

   /// <summary>
   /// Interface to access the event properties
   /// </summary>
   public interface IScheduledEvent : ICloneable
   {
      string AppID { get; }

      int EventID { get; }

      RecurrenceType RecurrenceType { get; }

      TimeSpan TimeOfDay { get; }

      /// <summary>
      /// Meaningful for one-time events; recurring events use TimeOfDay with DayInterval, Day or
      /// DayOfWeek.
      /// </summary>
      DateTime? ExactTime { get; }

      int? DayInterval { get; } // Number of days of recurrence

      int? Day { get; } // Is a specific day in a month.

      DayOfWeek? DayOfWeek { get; }

      DateTime CreatedTime { get; }

      DateTime? LastTriggeredTime { get; }
   }
}
