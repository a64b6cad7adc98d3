/*
 * Tests the regular timer classes by installing a movable clock as the process-wide
 * DateTimeHelper.Instance in the constructor and restoring the previous clock in Dispose. The
 * helpers attach a recorder to Execute, set the clock and call Check, so each test drives a timer
 * by hand instead of waiting on real time. RunDaysOver checks five times a day around the 09:30
 * start and turns the recorded runs into day offsets from Start, which the assertions compare with
 * the expected schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// xUnit runs tests in one collection one at a time, which matters here because every test
    /// replaces the shared clock.
    /// </summary>
    [Collection(ProcessStateCollection.Name)]
    public class TimerTests : IDisposable
    {
        /// <summary>
        /// The time it reports is only what the test last put in Now, so Check sees exactly the
        /// instant set by CheckAt.
        /// </summary>
        class MovableClock : IDateTimeHelper
        {
            public DateTime Now;

            public DateTime GetNow()
            {
                return Now;
            }
        }

        static readonly DateTime Start = new DateTime(2024, 3, 4, 9, 30, 0);

        /// <summary>
        /// Captured when the test object is built, so Dispose can put back whatever clock was
        /// installed before.
        /// </summary>
        readonly IDateTimeHelper _savedClock = DateTimeHelper.Instance;
        readonly MovableClock _clock = new MovableClock { Now = Start };

        public TimerTests()
        {
            DateTimeHelper.Instance = _clock;
        }

        public void Dispose()
        {
            DateTimeHelper.Instance = _savedClock;
        }

        List<DateTime> RecordRuns(RegularTimerBase timer)
        {
            var runs = new List<DateTime>();
            // Records the movable clock's time, so expected run times match the instants passed to
            // CheckAt.
            timer.Execute += () => runs.Add(_clock.Now);
            return runs;
        }

        void CheckAt(RegularTimerBase timer, DateTime time)
        {
            _clock.Now = time;
            timer.Check();
        }

        List<int> RunDaysOver(RegularTimerBase timer, int days)
        {
            var runs = RecordRuns(timer);
            for (int day = 0; day < days; day++)
            {
                // One check before the minute, three inside 09:30 and one in the evening; a repeat
                // within the minute or later that day would show up as a duplicate day offset.
                foreach (var time in new[] { "09:29:00", "09:30:10", "09:30:50", "09:31:00", "21:30:00" })
                {
                    CheckAt(timer, Start.Date.AddDays(day) + TimeSpan.Parse(time));
                }
            }
            // For example, a run on 2024-03-07 at 09:30:10 becomes 3.
            return runs.Select(r => (int)(r.Date - Start.Date).TotalDays).ToList();
        }

        [Fact]
        public void OneTimeTimerRunsOnceAtItsMinuteAndThenCloses()
        {
            var timer = new OneTimeRegularTimer(Start);
            var runs = RecordRuns(timer);

            // The expected result is no run before the minute, one run at 20 s, none at 40 s in
            // the same minute and none a day later.
            CheckAt(timer, Start.AddMinutes(-1));
            CheckAt(timer, Start.AddSeconds(20));
            CheckAt(timer, Start.AddSeconds(40));
            CheckAt(timer, Start.AddDays(1));

            Assert.Equal(new[] { Start.AddSeconds(20) }, runs);
            Assert.Equal(Start.AddSeconds(20), timer.LastExecuteDateTime);
        }

        [Fact]
        public void OneTimeTimerMissedOrFailedIsNotRunAgain()
        {
            var missed = new OneTimeRegularTimer(Start);
            var missedRuns = RecordRuns(missed);
            // The first check is a minute late, so the start minute is missed, and the later check
            // at Start is expected not to fire it.
            CheckAt(missed, Start.AddMinutes(1));
            CheckAt(missed, Start);
            Assert.Empty(missedRuns);

            var failing = new OneTimeRegularTimer(Start);
            int count = 0;
            failing.Execute += () =>
            {
                count++;
                throw new InvalidOperationException();
            };
            // Record.Exception swallows the handler's exception; the second check must not call
            // the handler again.
            Record.Exception(() => CheckAt(failing, Start));
            Record.Exception(() => CheckAt(failing, Start));
            Assert.Equal(1, count);
        }

        [Fact]
        public void CheckWhileARunIsGoingIsSkipped()
        {
            var timer = new OneTimeRegularTimer(Start);
            int count = 0;
            bool otherCheckReturned = false;
            timer.Execute += () =>
            {
                count++;
                // A Check from another thread must return within five seconds while this run is
                // still going, so it skips instead of waiting for the run.
                otherCheckReturned = Task.Run(() => timer.Check()).Wait(5000);
            };

            timer.Check();

            Assert.True(otherCheckReturned);
            Assert.Equal(1, count);
        }

        [Fact]
        public void DailyTimerRunsOncePerDayAtItsTimeOnEveryNthDay()
        {
            Assert.Equal(new[] { 0, 1, 2, 3, 4, 5, 6 }, RunDaysOver(new DailyRegularTimer(Start, 1), 7));
            // With an interval of 3 over days 0 to 6, the runs fall on days 0, 3 and 6.
            Assert.Equal(new[] { 0, 3, 6 }, RunDaysOver(new DailyRegularTimer(Start, 3), 7));
        }

        [Fact]
        public void DailyTimerStopsAfterItsExpiryMinute()
        {
            // Runs from one day after Start until Start plus three days at 09:30; the 09:30:10
            // check on day 3 still runs.
            var timer = new DailyRegularTimer(Start.AddDays(1), 1, Start.AddDays(3));

            Assert.Equal(new[] { 1, 2, 3 }, RunDaysOver(timer, 6));
        }

        [Fact]
        public void WeeklyTimerRunsOnListedDaysOfEveryNthWeek()
        {
            var timer = new WeeklyRegularTimer(Start, 2, new List<DayOfWeek> { DayOfWeek.Monday, DayOfWeek.Wednesday });

            // Start, 2024-03-04, is a Monday, so the Mondays and Wednesdays of weeks 0, 2 and 4
            // give offsets 0, 2, 14, 16, 28 and 30.
            Assert.Equal(new[] { 0, 2, 14, 16, 28, 30 }, RunDaysOver(timer, 35));
        }

        [Fact]
        public void MonthlyTimerRunsDailyOnlyInListedMonths()
        {
            var timer = new MonthlyRegularTimer(Start, new List<int> { 4, 6 });
            var runs = RunDaysOver(timer, 120).Select(d => Start.Date.AddDays(d)).ToList();

            // The 120 days from 4 March end on 1 July, so they cover all 30 days of April and all
            // 30 of June.
            Assert.Equal(30 + 30, runs.Count);
            Assert.All(runs, r => Assert.Contains(r.Month, new[] { 4, 6 }));
        }

        [Fact]
        public void DaysOfMonthTimerTakesZeroAsTheLastDay()
        {
            var start = new DateTime(2024, 1, 1, 9, 30, 0);
            // In the leap year 2024, day 0 is expected to mean 29 February and 30 April.
            var timer = new MonthlyAndDaysOfMonthRegularTimer(start, new List<int> { 2, 4 }, new List<int> { 15, 0 });
            var runs = RecordRuns(timer);

            for (var day = start; day.Year == 2024; day = day.AddDays(1))
            {
                // Each day of 2024 is checked at 09:30, and only the dates are compared.
                CheckAt(timer, day);
            }

            Assert.Equal(
                new[] { new DateTime(2024, 2, 15), new DateTime(2024, 2, 29), new DateTime(2024, 4, 15), new DateTime(2024, 4, 30) },
                runs.Select(r => r.Date));
        }

        [Fact]
        public void StartFiresThroughThePeriodicCheck()
        {
            var timer = new OneTimeRegularTimer(Start);
            using (var ran = new ManualResetEventSlim())
            {
                timer.Execute += () => ran.Set();
                // The movable clock already reads Start, so the periodic check should fire within
                // the ten-second wait.
                timer.Start();
                try
                {
                    Assert.True(ran.Wait(10000));
                }
                finally
                {
                    // Stops the periodic check even if the wait fails, so it does not outlive the
                    // test.
                    timer.TimerClose();
                }
            }
        }
    }
}
