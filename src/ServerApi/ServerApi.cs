using System;
using System.Globalization;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// Base class of plug-in API types. Public types deriving from it are listed as custom APIs.
    /// </summary>
    public abstract class ForguncyApi
    {
    }

    /// <summary>
    /// Marks a parameterless public method of an API type as callable with GET.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class GetAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a parameterless public method of an API type as callable with POST.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PostAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a parameterless public method of an API type to be run on a schedule. The times are
    /// given as TimeSpan text (for example "01:00:00"), read with the invariant culture.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class ScheduleApiAttribute : Attribute
    {
        /// <param name="interval">Time between two runs; it must parse and be positive.</param>
        /// <param name="startWhen">Time of the first run; without it the first run is at server start.</param>
        public ScheduleApiAttribute(string interval, string startWhen = null)
        {
            TimeSpan value;
            IsValid = TimeSpan.TryParse(interval, CultureInfo.InvariantCulture, out value) && value > TimeSpan.Zero;
            Interval = value;
            if (startWhen == null)
            {
                StartWhenServerStart = true;
            }
            else
            {
                TimeSpan.TryParse(startWhen, CultureInfo.InvariantCulture, out value);
                StartWhen = value;
            }
        }

        public TimeSpan Interval { get; }

        public TimeSpan StartWhen { get; }

        public bool StartWhenServerStart { get; }

        /// <summary>
        /// False when the interval does not parse or is not positive.
        /// </summary>
        public bool IsValid { get; }
    }

    /// <summary>
    /// A parameter of a stored procedure call.
    /// </summary>
    public interface IStoredProcedureParamter
    {
    }
}
