using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Torritix.Obviria.Scheduler.Tests
{
    // One class: the scheduler's timer is static, so these tests must not run in parallel.
    public class SchedulerTests : IDisposable
    {
        private static readonly TimeSpan Ten = TimeSpan.FromHours(10);
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
        private readonly IScheduler _Scheduler;

        public SchedulerTests()
        {
            _Scheduler = Scheduler.GetScheduler(_Path);
        }

        public void Dispose()
        {
            _Scheduler.Dispose();
            File.Delete(_Path);
        }

        private ScheduledEvent Created(IScheduledEvent evt, DateTime created)
        {
            var scheduledEvent = (ScheduledEvent)evt;
            scheduledEvent.CreatedTime = created;
            return scheduledEvent;
        }

        [Fact]
        public void RegisteredEventsAreSavedAndLoadBack()
        {
            var exact = DateTime.Now.AddDays(1);
            _Scheduler.RegisterOneTimeEvent("App", 1, exact);
            _Scheduler.RegisterEveryNumberOfDaysEvent("App", 2, 3, Ten);
            _Scheduler.RegisterWeeklyEvent("App", 3, DayOfWeek.Friday, Ten);
            _Scheduler.RegisterMonthlyEvent("Other", 3, 15, Ten); // same eventID: replaces event 3
            _Scheduler.DeregisterEvent("App", 2);
            Assert.False(_Scheduler.DeregisterEvent("App", 3)); // event 3 is Other's now

            using (var loaded = Scheduler.GetScheduler(_Path))
            {
                var oneTime = loaded.GetEvents("App").Single();
                Assert.Equal(new DateTime(exact.Year, exact.Month, exact.Day, exact.Hour, exact.Minute, exact.Second), oneTime.ExactTime);
                var monthly = loaded.GetEvents("Other").Single();
                Assert.Equal((RecurrenceType.Monthly, 15, Ten, (DayOfWeek?)null), (monthly.RecurrenceType, monthly.Day.Value, monthly.TimeOfDay, monthly.DayOfWeek));
            }
        }

        [Fact]
        public void FindsNearestPreviousRecurrence()
        {
            // 2024-03-04 is a Monday.
            var everyThreeDays = Created(_Scheduler.RegisterEveryNumberOfDaysEvent("App", 1, 3, Ten), new DateTime(2024, 3, 4, 9, 0, 0));
            Assert.Equal(new DateTime(2024, 3, 4, 10, 0, 0), Scheduler.FindNearestPreviousRecurrence(everyThreeDays, new DateTime(2024, 3, 5, 11, 0, 0)));
            Assert.Equal(new DateTime(2024, 3, 4, 10, 0, 0), Scheduler.FindNearestPreviousRecurrence(everyThreeDays, new DateTime(2024, 3, 7, 9, 0, 0)));
            Assert.Equal(new DateTime(2024, 3, 7, 10, 0, 0), Scheduler.FindNearestPreviousRecurrence(everyThreeDays, new DateTime(2024, 3, 7, 11, 0, 0)));

            var weekly = _Scheduler.RegisterWeeklyEvent("App", 2, DayOfWeek.Wednesday, Ten);
            Assert.Equal(new DateTime(2024, 2, 28, 10, 0, 0), Scheduler.FindNearestPreviousRecurrence(weekly, new DateTime(2024, 3, 6, 9, 0, 0)));
            Assert.Equal(new DateTime(2024, 3, 6, 10, 0, 0), Scheduler.FindNearestPreviousRecurrence(weekly, new DateTime(2024, 3, 10, 8, 0, 0)));

            // Monthly gives a time after the last trigger exactly when an occurrence is due; day
            // 31 falls on the 30th in April.
            var monthly = Created(_Scheduler.RegisterMonthlyEvent("App", 3, 31, Ten), new DateTime(2024, 4, 1));
            Func<DateTime, bool> due = now => Scheduler.FindNearestPreviousRecurrence(monthly, now) > monthly.CreatedTime;
            Assert.False(due(new DateTime(2024, 4, 30, 9, 0, 0)));
            Assert.True(due(new DateTime(2024, 4, 30, 11, 0, 0)));
        }

        [Fact]
        public void TimerRaisesEventExpiredForDueEvents()
        {
            // Made as if registered two days ago: the one-time event and yesterday's weekly
            // occurrence are past due, next week's is not.
            var now = DateTime.Now;
            var oneTime = Created(_Scheduler.RegisterOneTimeEvent("App", 1, now.AddHours(1)), now.AddDays(-2));
            oneTime.ExactTime = now.AddMinutes(-1);
            Created(_Scheduler.RegisterWeeklyEvent("App", 2, now.AddDays(-1).DayOfWeek, Ten), now.AddDays(-2));
            Created(_Scheduler.RegisterWeeklyEvent("App", 3, now.AddDays(1).DayOfWeek, Ten), now.AddDays(-2));

            // Event 1's run outlasts the 60 s to the next tick, which waits for the first tick's
            // processing to end and must not fire event 2 again.
            var expired = new System.Collections.Concurrent.ConcurrentBag<int>();
            _Scheduler.EventExpired += (sender, e) =>
            {
                expired.Add(e.ScheduledEvent.EventID);
                if (e.ScheduledEvent.EventID == 1) Thread.Sleep(61500);
            };
            Assert.True(_Scheduler.Start());

            // The first tick comes about one second after Start.
            SpinWait.SpinUntil(() => expired.Count >= 2, 75000);
            Thread.Sleep(2000);

            Assert.Equal(new[] { 1, 2 }, expired.OrderBy(id => id));
            Assert.NotNull(_Scheduler.GetEvents("App").Single(e => e.EventID == 2).LastTriggeredTime);
        }
    }
}
