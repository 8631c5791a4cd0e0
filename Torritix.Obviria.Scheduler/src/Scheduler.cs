using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Diagnostics;
using Torritix.Obviria.Scheduler.Storage;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Scheduler
{
    /// <summary>
    /// This define Scheduler class
    /// </summary>
    public class Scheduler : IScheduler
    {
        private const Int32 TIMER_INTERVAL = 60000;      // 60 seconds

        private const Int32 TIMER_OVERRUN_INTERVAL = 30000 ;    // 30 seconds

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(Scheduler));

        /// <summary>
        /// Static, so only one Scheduler per process can be started; a second Start on any instance
        /// is refused until Dispose clears it.
        /// </summary>
        private static System.Timers.Timer _timer;

        private static Object _timerLock = new object();

        private List<IScheduledEvent> _scheduledEvents;

        /// <summary>
        /// A "thread safe" list used for timer processing since the latter will run in another thread
        /// </summary>
        private ThreadLocal<List<IScheduledEvent>> _threadSafeEventList;

        private List<IScheduledEvent> _scheduledEventsBackup;

        private IEventStore _eventStore;

        private Object _eventsLock = new object();

        private Object _timerEventLock = new object();

        /// <summary>
        /// Event expired event handler
        /// </summary>
        public event System.EventHandler<SchedulerEventArg> EventExpired;

        /// <summary>
        /// Event changed event handler
        /// </summary>
        public event System.EventHandler EventChanged;

        /// <summary>
        /// Scheduler timer has been fired event handler
        /// </summary>
        public event System.EventHandler<SchedulerTimerEventArgs> SchedulerTimerFired;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="data_path">Path to the scheduler event data store</param>
        private Scheduler(String data_path)
        {
            _scheduledEvents = new List<IScheduledEvent>();
            _eventStore = new EventStoreXml(data_path);
            _scheduledEvents = _eventStore.LoadOrCreate();
            // Deep copy kept as the last state known to be on disk, so a failed save can roll the
            // in-memory list back.
            _scheduledEventsBackup = _scheduledEvents.ConvertAll<IScheduledEvent>(o => (IScheduledEvent)o.Clone());
        }

        /// <summary>
        /// Create a new IScheduler instance
        /// </summary>
        /// <param name="data_path"></param>
        /// <returns></returns>
        public static IScheduler GetScheduler(String data_path)
        {
            try
            {
                return new Scheduler(data_path);
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                throw;
            }
        }

        /// <summary>
        /// Start schedule
        /// </summary>
        /// <returns></returns>
        public bool Start()
        {
            lock (_timerLock)
            {
                try
                {
                    if (_timer == null)
                    {
                        // Logs the loaded events before the watcher and timer begin, while no
                        // other thread touches the list.
                        ReportEvents();

                        // Removing first keeps a single subscription if Start runs again after a
                        // failed attempt.
                        _eventStore.DataModified -= _eventStore_DataModified;
                        _eventStore.DataModified += _eventStore_DataModified;

                        _eventStore.SetFileWatcher();

                        _threadSafeEventList = new ThreadLocal<List<IScheduledEvent>>();

                        // The first tick comes after the constructor interval; the interval is
                        // then cut to 1000 ms so later ticks come each second until Timer_Elapsed
                        // restores 60 s on its first run.
                        _timer = new System.Timers.Timer(TIMER_INTERVAL); // set the timer interval to 60 seconds
                        _timer.Elapsed += Timer_Elapsed;
                        _timer.Start();
                        _timer.Interval = 1000;

                        _Logger.Debug("Scheduler started.");
                        return true;
                    }
                    else
                    {
                        _Logger.Error("Scheduler is already running.");
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Event store modified delegate
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _eventStore_DataModified(object sender, EventArgs e)
        {
            lock (_eventsLock)
            {
                // Replaces the whole list with the file contents, so in-memory changes that were
                // never saved are lost here.
                _scheduledEvents = _eventStore.LoadOrCreate();
                ReportEvents();
            }

            // Raised outside the events lock so handlers may call back into the scheduler without
            // holding it.
            if (EventChanged != null)
            {
                EventChanged(sender, e);
            }
        }

        /// <summary>
        /// Get a list of currently registered events based on the specified App ID
        /// </summary>
        /// <param name="appID">Used to filter results</param>
        /// <returns></returns>
        public IReadOnlyList<IScheduledEvent> GetEvents(String appID)
        {
            if (String.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("Invalid value.", "appID");
            }

            try
            {
                lock (_eventsLock)
                {
                    var data = from o in _scheduledEvents
                               where o.AppID.Equals(appID)
                               select o;

                    List<IScheduledEvent> result = new List<IScheduledEvent>();
                    foreach (var item in data)
                    {
                        result.Add(item);
                    }

                    return result.AsReadOnly();
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                // Returns null rather than an empty list when the lookup throws, so callers must
                // check for both.
                return null;
            }
        }

        /// <summary>
        /// Register one-time only event
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="eventID"></param>
        /// <param name="time">Exact time (in DateTime format)</param>
        /// <returns></returns>
        public IScheduledEvent RegisterOneTimeEvent(String appID, Int32 eventID, DateTime time)
        {
            if (time <= DateTime.Now)
            {
                throw new ArgumentException("Invalid value.", "time");
            }

            return RegisterEvent(appID, eventID, RecurrenceType.OneTimeOnly, time, null, null, null, time.TimeOfDay);
        }

        /// <summary>
        /// Register an event on the calendar for everytime number of days
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="dayInterval">Number of days between occurrence</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        public IScheduledEvent RegisterEveryNumberOfDaysEvent(String appID, Int32 eventID, Int32 dayInterval, TimeSpan time)
        {
            if (dayInterval <= 0)
            {
                throw new ArgumentException("Invalid value.", "dayInterval");
            }

            return RegisterEvent(appID, eventID, RecurrenceType.EveryNumberOfDays, null, dayInterval, null, null, time);
        }

        /// <summary>
        /// Register an event on the calendar for a specified day
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="day">Scheduled occurence date monthly</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        public IScheduledEvent RegisterMonthlyEvent(String appID, Int32 eventID, Int32 day, TimeSpan time)
        {
 
            if ((day <= 0) || (day > 31))
            {
                throw new ArgumentException("Invalid day range.", "day");
            }

            return RegisterEvent(appID, eventID, RecurrenceType.Monthly, null, null, day, null, time);
        }
        
        /// <summary>
        /// Register an event on the calendar at a specified day of the week
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="dayOfWeek">Scheduled occurence day of week</param>
        /// <param name="time">Time of occurrence</param>
        /// <returns></returns>
        public IScheduledEvent RegisterWeeklyEvent(String appID, Int32 eventID, DayOfWeek dayOfWeek, TimeSpan time)
        {
            return RegisterEvent(appID, eventID, RecurrenceType.Weekly, null, null, null, dayOfWeek, time); 
        }

        /// <summary>
        /// De-register event if an event that matches the parameters given exists
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <returns></returns>
        public Boolean DeregisterEvent(String appID, Int32 eventID)
        {
            if (String.IsNullOrEmpty(appID))
            {
                throw new ArgumentException("Invalid value.", "appID");
            }

            if (eventID <= 0)
            {
                throw new ArgumentException("Invalid value.", "eventID");
            }

            try
            {
                lock (_eventsLock)
                {
                    var existingRegistration = (from o in _scheduledEvents
                                                where o.AppID.Equals(appID) && o.EventID == eventID
                                                select o).FirstOrDefault();

                    if (existingRegistration != null)
                    {
                        _Logger.Debug(String.Format("De-register event: appID [{0}], eventID [{1}], type [{2}]", appID, eventID, existingRegistration.RecurrenceType));
                        // If the save fails, UpdateEventStore restores the backup, so the removed
                        // event comes back and false is returned.
                        _scheduledEvents.Remove(existingRegistration);

                        return UpdateEventStore();
                    }
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Dispose obj
        /// </summary>
        public void Dispose()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
            if (_eventStore != null)
            {
                _eventStore.Dispose();
            }
            if (_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }

            if(_threadSafeEventList != null)
            {
                _threadSafeEventList.Dispose();
            }

            _Logger.Debug("Scheduler disposed");
        }

        /// <summary>
        /// Register events with the calendar
        /// </summary>
        /// <param name="appID">Identify the owner of the specified event </param>
        /// <param name="eventID">Used in conjunction with appID to further identify a specified event within an application</param>
        /// <param name="type">Identifies type of recurrence </param>
        /// <param name="pExact">Identifies exact scheduled time in DateTime</param>
        /// <param name="dayInterval">Retained for EveryNumberOfDays recurring type</param> 
        /// <param name="day">Retained for Monthly recurring type</param>
        /// <param name="dayOfWeek">Retained for Weekly recurring type</param>
        /// <param name="pTime">TimeSpan on event for a specified date</param>
        /// <returns></returns>
        private IScheduledEvent RegisterEvent(String appID,
                                       Int32 eventID,
                                       RecurrenceType type,
                                       DateTime? pExact,
                                       Int32? dayInterval,
                                       Int32? day,
                                       System.DayOfWeek? dayOfWeek,
                                       TimeSpan pTime)
        {
            // Validation runs inside the lock, so argument exceptions are thrown while it is held
            // and then released by the lock statement.
            lock (_eventsLock)
            {

                if (String.IsNullOrEmpty(appID))
                {
                    throw new ArgumentException("Invalid value.", "appID");
                }

                if (eventID <= 0)
                {
                    throw new ArgumentException("Invalid value.", "eventID");
                }

                try
                {
                    DateTime now = DateTime.Now;

                    _Logger.Debug(String.Format("Register event: appID [{0}] eventID [{1}] type [{2}] dayInterval [{3}] day [{4}] dayOfWeek [{5}] time [{6}]", appID, eventID, type, dayInterval, day, dayOfWeek, pTime));

                    // Lookup is by eventID only, so registering the same ID under another appID
                    // takes over and rewrites that registration.
                    ScheduledEvent registration = (ScheduledEvent)FindExistingEvent(eventID);

                    if (registration != null)
                    {
                        registration.AppID = appID;
                        registration.ExactTime = pExact;
                        // RecurrenceType is assigned after ExactTime and before TimeOfDay so the
                        // TimeOfDay setter picks the branch for the new type.
                        registration.RecurrenceType = type;
                        registration.DayOfWeek = dayOfWeek;
                        registration.DayInterval = dayInterval;
                        registration.Day = day; 
                        registration.TimeOfDay = pTime;
                        // Resetting CreatedTime and LastTriggeredTime starts the schedule afresh;
                        // for EveryNumberOfDays the interval counts from this date.
                        registration.CreatedTime = now;
                        registration.LastTriggeredTime = null; // Reset the last triggered time
                    }
                    else
                    {
                        registration = new ScheduledEvent
                        {
                            AppID = appID,
                            ExactTime = pExact,
                            RecurrenceType = type,
                            DayInterval = dayInterval,
                            Day = day,
                            DayOfWeek = dayOfWeek,
                            EventID = eventID,
                            TimeOfDay = pTime,
                            CreatedTime = now,
                            LastTriggeredTime = null,
                        };

                        _scheduledEvents.Add(registration);
                    }

                    // On save failure the list has been reverted to the backup, so the returned
                    // null also means the change was undone.
                    return (UpdateEventStore() == true) ? registration : null;
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                    return null;
                }
            }
        }

        /// <summary>
        /// Update event store
        /// </summary>
        /// <returns></returns>
        private Boolean UpdateEventStore()
        {
            try
            {
                _eventStore.Save(_scheduledEvents);
                // The backup is refreshed only after a successful write, keeping it equal to what
                // is on disk.
                _scheduledEventsBackup = _scheduledEvents.ConvertAll<IScheduledEvent>(o => (IScheduledEvent)o.Clone());

                return true;
            }
            catch (Exception ex)
            {
                // Revert to backup
                _scheduledEvents = _scheduledEventsBackup.ConvertAll<IScheduledEvent>(o => (IScheduledEvent)o.Clone());
                _Logger.Debug(ex.Message, ex);

                return false;
            }
        }

        /// <summary>
        /// Find if a given eventID has been registered
        /// </summary>
        /// <param name="eventID"></param>
        /// <returns></returns>
        private IScheduledEvent FindExistingEvent(Int32 eventID)
        {
            try
            {
                return (from o in _scheduledEvents
                        where o.EventID == eventID
                        select o).FirstOrDefault();
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }
            return null;
        }

        /// <summary>
        /// Update time triggered time for a particular event id
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="triggeredTime"></param>
        public void UpdateLastTriggeredTime(Int32 eventId, DateTime triggeredTime)
        {
            lock (_eventsLock)
            {
                foreach (var tmp in _scheduledEvents)
                {
                    var evt = tmp as ScheduledEvent;

                    if(evt.EventID == eventId)
                    {
                        evt.LastTriggeredTime = triggeredTime;
                        // Saves the whole list once for each match; IDs are expected to be unique,
                        // so normally once per call.
                        UpdateEventStore();
                    }
                }
            }
        }

        /**
         * Write timer event details to a log
         **/
        private static void TimerEventDebugLog(String msg)
        {
            Trace.WriteLine(msg);
        }

        /// <summary>
        /// Timer event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="timerEventArg"></param>
        private void Timer_Elapsed(object sender, ElapsedEventArgs timerEventArg)
        {
            // Restores the 60 s period after the 1 s ticks set up in Start.
            _timer.Interval = TIMER_INTERVAL;

            // We need to ensue the additional scheduler event processing called via the SchedulerTimerFired event is completed 
            // before it is invoked again which could happen if the process takes longer than 60 seconds (which can occur when several
            // scheduled events expire in a brief time interval)
            Boolean processingTimerEvent = false;
            try
            {
                // Allow 30 seconds to obtain the timer lock. Thus the scheduling timer should be triggered every 60 seconds. But if
                // any additional processing is still being performed as a result of the first trigger then skip this one. This
                // should prevent any timers event processing from stacking up.
                Monitor.TryEnter(_timerEventLock, TIMER_OVERRUN_INTERVAL, ref processingTimerEvent);
                if (!processingTimerEvent)
                {
                    _Logger.Debug(String.Format("Scheduling timer triggered at {0} was skipped because there was still a timer event processing", timerEventArg.SignalTime));
                    return;
                }

                lock (_eventsLock)
                {
                    // Clone a copy of the scheduled events so the timer processing can be performed on a "thread-safe" schedule
                    List<IScheduledEvent> clonedEvents = new List<IScheduledEvent>(_scheduledEvents.Count );
                    foreach (var evt in _scheduledEvents)
                    {
                        clonedEvents.Add( evt.Clone() as IScheduledEvent );
                    }

                    // ThreadLocal gives each pool thread that runs a tick its own snapshot, taken once
                    // the previous tick's processing has ended, so it holds the triggers that tick
                    // recorded.
                    _threadSafeEventList.Value = clonedEvents;
                }

                // See if any consumers want to handle the scheduling timer event processing
                if (SchedulerTimerFired != null)
                {
                    TimerEventDebugLog("Performing consumer defined scheduling timer event processing");

                    // Create the event data that will be passed with the timer fired event
                    SchedulerTimerEventArgs schedulingTimerEventArg = new SchedulerTimerEventArgs(_timer, _threadSafeEventList, timerEventArg.SignalTime);
                        
                    try
                    {
                        // We don't want to vector potentially bad event processing into our Scheduler logic so any exceptions will be caught.
                        SchedulerTimerFired(this, schedulingTimerEventArg);
                        TimerEventDebugLog("Consumer defined scheduling timer event processing completed");
                    }
                    catch (Exception handlerEventException)
                    {
                        _Logger.Error("Error while performing consumer defined scheduling timer event processing");
                        _Logger.Error(handlerEventException.Message, handlerEventException);
                    }

                    // Handled is read even if the handler threw, so a handler that set it before
                    // failing still suppresses default processing.
                    if (schedulingTimerEventArg.Handled)
                    {
                        TimerEventDebugLog("Scheduling timer event was handled, so the default scheduling timer processing will be skipped");
                        return;
                    }
                }

                TimerEventDebugLog("Performing default scheduling timer event processing");
                foreach (var item in _threadSafeEventList.Value)
                {
                    // Works on clones, so LastTriggeredTime is written to the live list through
                    // UpdateLastTriggeredTime, not on the item.
                    DefaultTimerEventProcessing(timerEventArg.SignalTime, item);
                }

                TimerEventDebugLog("Default scheduling timer event processing completed");
            }
            catch (Exception ex)
            {
                _Logger.Error("Error while performing default scheduling timer event processing");
                _Logger.Error(ex.Message, ex);
            }
            finally
            {
                if (processingTimerEvent)
                {
                    Monitor.Exit(_timerEventLock);
                }
            }
        }

        /// <summary>
        ///  Perform the default scheduler timer event processing
        /// </summary>
        /// <param name="signalTime"></param>
        /// <param name="item"></param>
        private void DefaultTimerEventProcessing(DateTime signalTime, IScheduledEvent item)
        {
            try
            {
                ScheduledEvent evt = item as ScheduledEvent;

                // An event never triggered counts from its creation, so an occurrence that falls
                // before registration never fires.
                DateTime lastTriggeredTime =   (evt.LastTriggeredTime != null) ? evt.LastTriggeredTime.GetValueOrDefault() : evt.CreatedTime;
                if (evt.RecurrenceType == RecurrenceType.OneTimeOnly)
                {
                    // Fires once: after firing, LastTriggeredTime is past ExactTime and the second
                    // test fails from then on.
                    if (signalTime > evt.ExactTime.Value && lastTriggeredTime < evt.ExactTime.Value)
                    {
                        _Logger.Debug(String.Format("Triggered event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", evt.EventID, evt.RecurrenceType, evt.ExactTime, lastTriggeredTime, signalTime));
                        // Recorded before listeners are notified, so a listener that throws does
                        // not make the event fire again next tick.
                        UpdateLastTriggeredTime(evt.EventID, signalTime);

                        if (EventExpired != null)
                        {
                            EventExpired(this, new SchedulerEventArg(evt, signalTime - evt.ExactTime.Value));
                        }
                    }
                }
                else
                {
                    DateTime finalTime = Scheduler.FindNearestPreviousRecurrence(evt, signalTime);

                    // Fires when a recurrence falls after the last trigger; the overdue time
                    // passed on is signalTime minus that recurrence.
                    if (lastTriggeredTime < finalTime)
                    {
                        _Logger.Debug(String.Format("Triggered event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", evt.EventID, evt.RecurrenceType, finalTime, lastTriggeredTime, signalTime));
                        UpdateLastTriggeredTime(evt.EventID, signalTime);

                        if (EventExpired != null)
                        {
                            EventExpired(this, new SchedulerEventArg(evt, signalTime - finalTime));
                        }
                    }
                }   
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }
        }

        /// <summary>
        /// Iterate and print list of events
        /// </summary>
        private void ReportEvents()
        {
            lock (_eventsLock)
            {
                foreach (var tmp in _scheduledEvents)
                {
                    try
                    {
                        var evt = tmp as ScheduledEvent;
                        DateTime now = DateTime.Now;

                        DateTime lastTriggeredTime = (evt.LastTriggeredTime != null) ? evt.LastTriggeredTime.GetValueOrDefault() : evt.CreatedTime;

                        if (evt.RecurrenceType == RecurrenceType.OneTimeOnly)
                        {
                            _Logger.Debug(String.Format("Defined event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", evt.EventID, evt.RecurrenceType, evt.ExactTime, lastTriggeredTime, now));
                        }
                        else
                        {
                            // Despite the variable name, this logs the previous occurrence, not
                            // the next.
                            DateTime nextTime = Scheduler.FindNearestPreviousRecurrence(evt, now);

                            _Logger.Debug(String.Format("Defined event: ID [{0}] Scheduled [{1}] [{2}] Last Triggered [{3}] Now [{4}]", evt.EventID, evt.RecurrenceType, nextTime, lastTriggeredTime, now));
                        }
                    }
                    catch (Exception ex)
                    {
                        _Logger.Debug(ex.Message, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Quick and dirty routine to find the nearest previous time given a recurrence type and time of day
        /// </summary>
        /// <param name="evt"></param>
        /// <param name="now"></param>
        /// <returns></returns>
        public static DateTime FindNearestPreviousRecurrence(IScheduledEvent evt, DateTime now)
        {
            DateTime today             = new DateTime(now.Year, now.Month, now.Day);
            DateTime nearestRecurrence = now;

            if (evt.RecurrenceType == RecurrenceType.Monthly)
            {
                // Days past the end of a month are clamped to its last day, e.g. Day 31 in a
                // 30-day month becomes the 30th.
                Int32 totalDaysInPreviouMonth = DateTime.DaysInMonth(now.AddMonths(-1).Year, now.AddMonths(-1).Month);
                DateTime prevMonthRecurrence = new DateTime();
                if (totalDaysInPreviouMonth < evt.Day.Value)
                {
                    prevMonthRecurrence = new DateTime(now.AddMonths(-1).Year, now.AddMonths(-1).Month, totalDaysInPreviouMonth) + evt.TimeOfDay;
                }
                else
                {
                    prevMonthRecurrence = new DateTime(now.AddMonths(-1).Year, now.AddMonths(-1).Month, evt.Day.Value) + evt.TimeOfDay;
                }
                
                var totalDaysInCurrentMonth = DateTime.DaysInMonth(now.Year, now.Month);
                DateTime currentMonthRecurrence = new DateTime();
                if (evt.Day.Value > totalDaysInCurrentMonth)
                {
                    currentMonthRecurrence = new DateTime(now.Year, now.Month, totalDaysInCurrentMonth) + evt.TimeOfDay;
                }
                else
                {
                    currentMonthRecurrence = new DateTime(now.Year, now.Month, evt.Day.Value) + evt.TimeOfDay;
                }

                DateTime lastTriggeredTime = (evt.LastTriggeredTime != null) ? evt.LastTriggeredTime.GetValueOrDefault() : evt.CreatedTime;
                // Monthly returns now itself when a due occurrence was missed and the last trigger
                // otherwise, so lastTriggered < result holds only when due.
                if (lastTriggeredTime < prevMonthRecurrence)
                {
                    nearestRecurrence = now;
                }
                else if (currentMonthRecurrence < now && lastTriggeredTime < currentMonthRecurrence)
                {
                    nearestRecurrence = now;
                }
                else
                {
                    nearestRecurrence = lastTriggeredTime;
                }
            }
            else if (evt.RecurrenceType == RecurrenceType.Weekly)
            {
                // Difference between the target day of week and today's day of week
                Int32 changeBy = ((Int32)evt.DayOfWeek.Value - (Int32)now.DayOfWeek);

                DateTime prevWeekRecurrence = today.AddDays(changeBy);

                // Not time yet!
                if (now < prevWeekRecurrence + evt.TimeOfDay)
                {
                    nearestRecurrence = today.AddDays(changeBy - 7) + evt.TimeOfDay;
                }
                else
                {
                    nearestRecurrence = prevWeekRecurrence + evt.TimeOfDay;
                }   
            }
            else
            {
                // Whole days from the creation date, so the cycle starts on the day of creation.
                int differenceInDays = (today - evt.CreatedTime.Date).Days;
                // E.g. 10 days since creation with an interval of 3 gives 1, so the last
                // occurrence was yesterday at TimeOfDay.
                int timeToChange = (differenceInDays % evt.DayInterval.Value);

                // Found time where the difference in day is the identical with the last time executed 
                if (timeToChange == 0)
                {
                    if (now > today + evt.TimeOfDay)
                    {
                        nearestRecurrence = today + evt.TimeOfDay;
                    }
                    else
                    {
                        // Go back one full interval to the previous scheduled time
                        nearestRecurrence = today.AddDays(-evt.DayInterval.Value) + evt.TimeOfDay;
                    }
                }
                else
                {
                    // Return the value to the last time instruction is to be executed
                    nearestRecurrence = today.AddDays(-timeToChange) + evt.TimeOfDay;
                }
            }

            return nearestRecurrence;
        }
    }
}
