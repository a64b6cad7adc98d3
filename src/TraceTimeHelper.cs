/*
 * Keeps per-thread timing marks for log timing. Init sets the start mark and the current mark to
 * the same moment.
 */
namespace CommonUtilities
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// LOG用时间计算
    /// </summary>
    public static class TraceTimeHelper
    {
        /// <summary>
        /// 总计时开始
        /// </summary>
        [ThreadStatic]
        private static DateTime _start;

        /// <summary>
        /// 当前时间
        /// </summary>
        [ThreadStatic]
        private static DateTime _current;

        /// <summary>
        /// 初始化计时器
        /// </summary>
        public static void Init()
        {
            // The fields are ThreadStatic, so Init must run on each thread that uses them. Other
            // threads see default DateTime values.
            _start = DateTime.Now;
            _current = _start;
        }

        public static void Trace(string description)
        {
        }

        public static void ShowTotal()
        {
        }
    }
}
