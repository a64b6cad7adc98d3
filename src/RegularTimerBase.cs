using System;
using System.Threading;

namespace CommonUtilities
{
    /// <summary>
    /// Checks the clock every few seconds and raises Execute on each moment that CanExecute allows,
    /// from StartDateTime up to the optional expiry; closes itself once ShouldClose is true.
    /// </summary>
    public abstract class RegularTimerBase
    {
        const int CheckPeriodMilliseconds = 5000;

        readonly object _checkLock = new object();
        readonly DateTime? _expireDateTime;
        Timer _timer;
        bool _closed;

        public RegularTimerBase(DateTime startDateTime, DateTime? expireDateTime = null)
        {
            StartDateTime = startDateTime;
            _expireDateTime = expireDateTime;
        }

        /// <summary>
        /// The work, run on the timer's thread on each due moment.
        /// </summary>
        public event Action Execute;

        public DateTime StartDateTime { get; }

        /// <summary>
        /// DateTime.MinValue until the first run.
        /// </summary>
        public DateTime LastExecuteDateTime { get; private set; } = DateTime.MinValue;

        protected DateTime Now
        {
            get { return DateTimeHelper.Instance.GetNow(); }
        }

        /// <summary>
        /// Starts the periodic check; the first check runs at once.
        /// </summary>
        public void Start()
        {
            _timer = new Timer(state => Check(), null, 0, CheckPeriodMilliseconds);
        }

        /// <summary>
        /// Stops the timer; later checks do nothing.
        /// </summary>
        public void TimerClose()
        {
            _closed = true;
            _timer?.Dispose();
        }

        /// <summary>
        /// One check step, called by the periodic timer. A check that comes while the previous one
        /// is still running is skipped, so a long run is not started twice.
        /// </summary>
        public void Check()
        {
            if (!Monitor.TryEnter(_checkLock))
            {
                return;
            }
            try
            {
                if (_closed)
                {
                    return;
                }
                if (ShouldClose())
                {
                    TimerClose();
                    return;
                }
                if (CanExecute())
                {
                    LastExecuteDateTime = Now;
                    try
                    {
                        Execute?.Invoke();
                    }
                    finally
                    {
                        ExecuteEnding();
                    }
                }
            }
            finally
            {
                Monitor.Exit(_checkLock);
            }
        }

        /// <summary>
        /// Not before StartDateTime and not after the expiry, both to the minute.
        /// </summary>
        protected virtual bool CanExecute()
        {
            if (CompareDateTime(Now, StartDateTime, false) < 0)
            {
                return false;
            }
            return !_expireDateTime.HasValue || CompareDateTime(Now, _expireDateTime.Value, false) <= 0;
        }

        /// <summary>
        /// True once an expiry is set and its minute has passed.
        /// </summary>
        protected virtual bool ShouldClose()
        {
            return _expireDateTime.HasValue && CompareDateTime(Now, _expireDateTime.Value, false) > 0;
        }

        /// <summary>
        /// Called after each run, also when the work threw.
        /// </summary>
        protected virtual void ExecuteEnding()
        {
        }

        /// <summary>
        /// Compares to the minute, ignoring seconds; with onlyTimeOfDay only the hour and minute
        /// count. Returns less than, equal to or greater than zero, like CompareTo.
        /// </summary>
        protected int CompareDateTime(DateTime a, DateTime b, bool onlyTimeOfDay)
        {
            if (onlyTimeOfDay)
            {
                return (a.Hour * 60 + a.Minute).CompareTo(b.Hour * 60 + b.Minute);
            }
            var aMinute = new DateTime(a.Year, a.Month, a.Day, a.Hour, a.Minute, 0);
            var bMinute = new DateTime(b.Year, b.Month, b.Day, b.Hour, b.Minute, 0);
            return aMinute.CompareTo(bMinute);
        }
    }
}
