using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

namespace CommonUtilities
{
    /// <summary>
    /// Writes diagnostic lines to System.Diagnostics.Trace, so they go to whatever trace listeners
    /// the host has configured.
    /// </summary>
    public static class TraceHelper
    {
        public static void Write(string message)
        {
            Trace.WriteLine(message);
        }

        /// <summary>
        /// Traces the whole inner-exception chain. When an assembly is given, its name goes in
        /// front of the method name.
        /// </summary>
        public static void TraceException(Exception exception, Assembly assembly = null, string methodName = null)
        {
            string source = methodName;
            if (assembly != null)
            {
                source = assembly.GetName().Name + (string.IsNullOrEmpty(methodName) ? string.Empty : "." + methodName);
            }
            Write(GetExceptionText(exception, source));
        }

        public static void TraceException(Exception exception, string methodName)
        {
            TraceException(exception, null, methodName);
        }

        /// <summary>
        /// Returns the type, message and stack trace of the exception and of every inner exception,
        /// outermost first, headed by the method name when one is given.
        /// </summary>
        public static string GetExceptionText(Exception exception, string methodName)
        {
            StringBuilder builder = new StringBuilder();
            if (!string.IsNullOrEmpty(methodName))
            {
                builder.AppendLine("Exception in " + methodName + ":");
            }
            for (Exception current = exception; current != null; current = current.InnerException)
            {
                builder.AppendLine(current.GetType().FullName + ": " + current.Message);
                builder.AppendLine(current.StackTrace);
            }
            return builder.ToString();
        }
    }
}
