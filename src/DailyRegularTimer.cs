/*
 * Fires on every Nth day counted from the start date by adding a day-count divisibility test on
 * top of the daily base checks.
 */
using System;

namespace CommonUtilities
{
    public class DailyRegularTimer : DailyRegularTimerBase
    {
        int _interval_Days_Divisor;

        public DailyRegularTimer(DateTime startDateTime, int interval_Days, DateTime? expireDateTime = null)
            : base(startDateTime, expireDateTime)
        {
            this._interval_Days_Divisor = interval_Days;
        }

        protected override bool CanExecute()
        {
            if (base.CanExecute())
            {
                // The rounded day count stays a double. With divisor 3, a 6-day gap gives 6 % 3 =
                // 0 and fires, but 7 days does not. A zero divisor yields NaN, so the timer never
                // fires.
                double intervalDays = Math.Round((Now - StartDateTime).TotalDays);//执行间隔天数
                if (intervalDays % this._interval_Days_Divisor == 0)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
