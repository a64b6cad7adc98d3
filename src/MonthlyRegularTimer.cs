/*
 * Restricts the daily base timer to a set of calendar months, matched against Now.Month, and
 * checks them only after the base daily checks pass.
 */
using System;
using System.Collections.Generic;

namespace CommonUtilities
{
    public class MonthlyRegularTimer : DailyRegularTimerBase
    {
        protected List<int> Months { get; set; } = new List<int>();

        public MonthlyRegularTimer(DateTime startDateTime, List<int> months, DateTime? expireDateTime = null)
            : base(startDateTime, expireDateTime)
        {
            // Copies the given months. A null list throws here.
            months.ForEach(i => Months.Add(i));
        }

        protected override bool CanExecute()
        {
            if (base.CanExecute())
            {
                if (Months.Contains(Now.Month))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
