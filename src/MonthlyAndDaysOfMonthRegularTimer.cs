/*
 * Narrows the monthly timer to chosen days of the month, where 0 stands for the last day. Both the
 * month check and the day check must pass.
 */
using System.Collections.Generic;
using System;

namespace CommonUtilities
{
    public class MonthlyAndDaysOfMonthRegularTimer: MonthlyRegularTimer
    {
        List<int> _daysOfMonth = new List<int>();

        public MonthlyAndDaysOfMonthRegularTimer(DateTime startDateTime, List<int> months, List<int> daysOfMonth, DateTime? expireDateTime = null)
            : base(startDateTime, months, expireDateTime)
        {
            // Copies the caller's list, so later changes to that list have no effect.
            daysOfMonth.ForEach(i => this._daysOfMonth.Add(i));
        }

        protected override bool CanExecute()
        {
            return base.CanExecute() && this.CanExecuteInTheDayOfMonth();
        }

        private bool CanExecuteInTheDayOfMonth()
        {
            if (this._daysOfMonth.Contains(Now.Day))
            {
                return true;
            }
            // Adding one day crosses into another month only on the last day, e.g. day 30 of a
            // 30-day month. A listed 31 never matches such a month; only 0 does.
            bool isLastDayOfMonth = (Now + new TimeSpan(1, 0, 0, 0)).Month != Now.Month; // 是否是本月最后一天
            if (this._daysOfMonth.Contains(0) && isLastDayOfMonth) // 0 代表月末
            {
                return true;
            }
            return false;
        }
    }
}
