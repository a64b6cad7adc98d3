/*
 * Holds the method and action names of a custom API together with an optional schedule, and
 * formats them as a URL string or as a localized description of the schedule.
 */
using Forguncy.Properties;

namespace CommonUtilities
{
    public class CustomApiInfo
    {
        public string MethodName { get; set; }
        public string ActionName { get; set;}

        public SchedulaInfo SchedulaInfo { get; set; }

        public CustomApiInfo(string methodName, string actionName)
        {
            this.MethodName = methodName;
            this.ActionName = actionName;
        }

        public CustomApiInfo(string methodName, string actionName, SchedulaInfo schedulaInfo): this(methodName, actionName)
        {
            this.SchedulaInfo = schedulaInfo;
        }

        public string GetCustomApiString()
        {
            return string.Format("http://" + Resources.CustomWebApiPanelViewModel_InitApiUrl_DomainUrl + @"/customapi/{0}/{1}", this.MethodName, this.ActionName);
        }

        public string GetSchedulaCustomApiString()
        {
            // 如果时间间隔不可用 
            if (!this.SchedulaInfo.IsValid)
            {
                return string.Format(Resources.CustomApi_ScheduleApi_ErrorInterval, this.ActionName);
            }

            string startWhen = this.SchedulaInfo.StartWhen.ToString();
            // When the schedule starts with the server, a localized phrase replaces the StartWhen
            // value in the text.
            if (this.SchedulaInfo.StartWhenServerStart)
            {
                startWhen = Resources.CustomApi_ScheduleApi_StartWhenServerStart;
            }

            return string.Format(Resources.CustomApi_ScheduleApi_StringFormat, this.ActionName, startWhen, this.SchedulaInfo.Interval.ToString());
        }
    }
}
