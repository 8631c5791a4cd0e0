using System;
using System.Threading;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// Event class for use with SchedulerEvent
    /// </summary>
    public sealed class SchedulerEventArg
    {
        /// <summary>
        /// OverDueTime is the time between the occurrence and the signal time, e.g. due 08:00 and
        /// signalled 08:00:45 gives 45 s.
        /// </summary>
        internal SchedulerEventArg(IScheduledEvent scheduledEvent, TimeSpan overDueTime)
        {
            this.ScheduledEvent = scheduledEvent;
            this.OverDueTime = overDueTime;
        }

        /// <summary>
        /// The scheduled event that was triggered
        /// </summary>
        public IScheduledEvent ScheduledEvent { get; private set; }

        /// <summary>
        /// The amount of time that the event was overdue when triggered by the scheduler
        /// </summary>
        public TimeSpan OverDueTime { get; private set; }
    }

    /// <summary>
    /// Arguments for the timer event.  It includes details about the timer as well as the scheduled events that have expired up to the
    /// signal time however haven't been triggered yet.
    /// </summary>
    public sealed class SchedulerTimerEventArgs
    {
        /// <summary>
        /// Constructor for use by the Scheduler
        /// </summary>
        /// <param name="schedulingTimer"></param>
        /// <param name="eventList"></param>
        /// <param name="signalTime"></param>
        internal SchedulerTimerEventArgs(System.Timers.Timer schedulingTimer, ThreadLocal<List<IScheduledEvent>> eventList, DateTime signalTime)
        {
            this.SchedulingTimer = schedulingTimer;
            this.EventList = eventList;
            this.SignalTime = signalTime;
        }

        /// <summary>
        /// The actual system timer that triggered the scheduler
        /// </summary>
        public System.Timers.Timer SchedulingTimer { get; private set; }

        /// <summary>
        /// This is the list of scheduled events that are either expired or will be expired in a second
        /// </summary>
        public ThreadLocal<List<IScheduledEvent>> EventList { get; private set; }

        /// <summary>
        /// The time the scheduling timer was signalled
        /// </summary>
        public DateTime SignalTime { get; private set; }

        /// <summary>
        /// Can be specified by the consumer to signal that the scheduling timer event was "handled"
        /// </summary>
        public Boolean Handled { get; set; }
    }
}
