/*
 * Shared daily gate for the day, week and month timers, which call it first. It adds a
 * once-per-day spacing rule and a start-time match to the base checks.
 */
using System;

namespace CommonUtilities
{
    public class DailyRegularTimerBase : RegularTimerBase
    {
        public DailyRegularTimerBase(DateTime startDateTime, DateTime? expireDateTime = null)
            : base(startDateTime, expireDateTime)
        {

        }

        protected override bool CanExecute()
        {
            if (base.CanExecute())
            {
                // Math.Round rounds half to even, so a gap of 0.5 days gives 0 and blocks, while
                // 0.6 days gives 1 and passes.
                int intervalDays = (int)Math.Round((Now - LastExecuteDateTime).TotalDays);//执行间隔天数
                if (intervalDays >= 1)
                {
                    return CompareDateTime(Now, StartDateTime, true) == 0;
                }
            }
            return false;
        }
    }
}
