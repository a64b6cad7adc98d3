/*
 * Turns lists of days of week, months, days of month and weeks of month into dictionaries from
 * each value to its display text. Names come from the current UI culture or from resources.
 * Duplicate input values make ToDictionary throw.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Forguncy.Properties;

namespace CommonUtilities
{
    public class DateTimeUtilities
    {
        /// <summary>
        /// Day number 0 stands for the last day of the month and is shown with the localized
        /// TheLastDay text.
        /// </summary>
        public const int LastDayOfMonth = 0;

        public static Dictionary<DayOfWeek, string> ConvertDayOfWeeksToDictionary(IEnumerable<DayOfWeek> dayOfWeeks)
        {
            var dateTimeFormatInfo = DateTimeFormatInfo.GetInstance(Thread.CurrentThread.CurrentUICulture);
            // DayNames is ordered Sunday first, which matches the numeric values of DayOfWeek.
            return dayOfWeeks.ToDictionary(t => t,
                                           t => dateTimeFormatInfo.DayNames[(int)t]);
        }

        public static Dictionary<int, string> ConvertMonthsToDictionary(IEnumerable<int> months)
        {
            var monthNames = DateTimeFormatInfo.GetInstance(Thread.CurrentThread.CurrentUICulture).MonthNames;
            // Months are 1-based, so 1 reads MonthNames[0]. A value of 0, or one above the array's
            // length, throws.
            return months.ToDictionary(t => t,
                                       t => monthNames[t - 1]);
        }

        public static Dictionary<int, string> ConvertDaysOfMonthToDictionary(IEnumerable<int> daysOfMonth)
        {
            return daysOfMonth.ToDictionary(t => t,
                                       t => t == LastDayOfMonth ? Resources.TheLastDay : t.ToString());
        }

        public static Dictionary<WeekOfMonth, string> ConvertWeeksOfMonthToDictionary(IEnumerable<WeekOfMonth> weeksOfMonth)
        {
            return weeksOfMonth.ToDictionary(t => t,
                                       t => t.GetEnumDescription());
        }
    }
}
