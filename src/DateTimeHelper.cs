/*
 * Supplies the current time through a replaceable IDateTimeHelper. Instance lazily creates the
 * default implementation, which returns local DateTime.Now, and the setter swaps it for every
 * later caller. Assigning null brings the default back on the next read.
 */
using System;

namespace CommonUtilities
{
    public class DateTimeHelper
    {
        static IDateTimeHelper _instance;

        public static IDateTimeHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DateTimeHelperImp();
                }
                return _instance;
            }
            set { _instance = value; }
        }
    }

    public class DateTimeHelperImp:IDateTimeHelper
    {
        public DateTime GetNow()
        {
            return DateTime.Now;
        }
    }
}
