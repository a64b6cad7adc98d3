/*
 * Fires at one exact moment: execution needs Now to match the start time with the comparison flag
 * false. The timer closes once Now compares past that moment, and ExecuteEnding closes it
 * directly.
 */
namespace CommonUtilities
{
    using System;

    /// <summary>
    /// 特定某一时间点，只执行一次
    /// </summary>
    public class OneTimeRegularTimer : RegularTimerBase
    {
        public OneTimeRegularTimer(DateTime startDateTime, DateTime? expireDateTime = null)
            : base(startDateTime, expireDateTime)
        {

        }

        protected override bool CanExecute()
        {
            return
                base.CanExecute() &&
                CompareDateTime(Now, StartDateTime, false) == 0;
        }

        protected override bool ShouldClose()
        {
            return
                base.ShouldClose() ||
                CompareDateTime(Now, StartDateTime, false) > 0;
        }

        protected override void ExecuteEnding()
        {
            TimerClose();
        }
    }
}
