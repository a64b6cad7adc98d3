/*
 * Registries of custom API entries: GET handlers, POST handlers and scheduled calls are each keyed
 * by an outer name and then an inner name, and Types holds types by name. SchedulaInfo describes
 * one scheduled call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CommonUtilities
{
    /// <summary>
    /// Derives from MarshalByRefObject, so a caller in another application domain works with the
    /// instance through a proxy. Each property hands out the live dictionary, so all callers fill
    /// and read the same maps.
    /// </summary>
    public class CustomApiList : MarshalByRefObject
    {
        /// <summary>
        /// Outer keys compare case-insensitively under the invariant culture. Whoever adds an inner
        /// dictionary supplies it, so that code sets the inner comparer.
        /// </summary>
        private Dictionary<string, Dictionary<string, MethodInfo>> _getMethod = new Dictionary<string, Dictionary<string, MethodInfo>>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Dictionary<string, MethodInfo>> GetMethods => _getMethod;

        private Dictionary<string, Dictionary<string, MethodInfo>> _postMethod = new Dictionary<string, Dictionary<string, MethodInfo>>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Dictionary<string, MethodInfo>> PostMethods => _postMethod;

        private Dictionary<string, Dictionary<string, SchedulaInfo>> _scheduleMethods = new Dictionary<string, Dictionary<string, SchedulaInfo>>(StringComparer.InvariantCultureIgnoreCase);
        public Dictionary<string, Dictionary<string, SchedulaInfo>> SchedulaMethods => _scheduleMethods;

        /// <summary>
        /// Unlike the three maps above, this one uses the default case-sensitive key comparison.
        /// </summary>
        private Dictionary<string, Type> _types = new Dictionary<string, Type>();
        public Dictionary<string, Type> Types => _types;
    }

    [Serializable]
    public struct SchedulaInfo
    {
        /// <summary>
        /// 调用函数
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public MethodInfo Method { get; set; }

        /// <summary>
        /// 第一次的启动时间
        /// </summary>
        public TimeSpan StartWhen { get; set; }

        /// <summary>
        /// 重复周期
        /// </summary>
        public TimeSpan Interval { get; set; }

        public bool StartWhenServerStart { get; set; }

        /// <summary>
        /// Defaults to false, which GetSchedulaCustomApiString in CustomApiInfo reports as an
        /// invalid interval.
        /// </summary>
        public bool IsValid { get; set; }
    }
}
