/*
 * Fires on chosen weekdays in every Nth week counted from the start date, once the daily base
 * checks pass.
 */
using System;
using System.Collections.Generic;

namespace CommonUtilities
{
    public class WeeklyRegularTimer : DailyRegularTimerBase
    {
        int _interval_Weeks_Divisor;
        /// <summary>
        /// 执行的日期
        /// </summary>
        List<DayOfWeek> _daysOfWeek = new List<DayOfWeek>();

        public WeeklyRegularTimer(DateTime startDateTime, int interval_Weeks, List<DayOfWeek> daysOfWeek, DateTime? expireDateTime = null)
            : base(startDateTime, expireDateTime)
        {
            this._interval_Weeks_Divisor = interval_Weeks;
            daysOfWeek.ForEach(i => this._daysOfWeek.Add(i));
        }

        protected override bool CanExecute()
        {
            //距开始日期的周数 % 周期
            if (!base.CanExecute())
            {
                return false;
            }
            int intervalDays = (int)Math.Round((Now - StartDateTime).TotalDays);
            // Integer division turns days into whole weeks. With divisor 2, 15 days gives week 2
            // and passes, while 10 days gives week 1 and is skipped.
            int intervalWeeks = intervalDays / 7; // 整除
            // A zero divisor throws DivideByZeroException here.
            if (  (intervalWeeks % this._interval_Weeks_Divisor) != 0)
            {
                return false;
            }
            return this._daysOfWeek.Contains(Now.DayOfWeek);
        }
    }
}
