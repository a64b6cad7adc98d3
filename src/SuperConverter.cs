/*
 * Converts an arbitrary value to a requested type by trying a fixed chain of strategies in order
 * and returning the first result that applies. Nullable target types and converters are first
 * unwrapped to their underlying type, and null, DBNull and empty strings short-circuit to null or
 * DBNull. Strings go through reflection-found static Parse methods. Other values go through
 * supplied or default TypeDescriptor converters, a few date and time special cases, and finally
 * Convert.ChangeType for IConvertible values. Converter calls get their culture from the format
 * provider only when it is a CultureInfo.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace CommonUtilities
{
    public static class SuperConverter
    {
        public static object Convert(object value, Type targetType)
        {
            return Convert(value, null, targetType, null, null, null);
        }

        /// <summary>
        /// Returns default(T) instead of failing when the result is not a T. For example,
        /// Convert&lt;int&gt;(null) gets DBNull back for a blank non-nullable value type, so it
        /// yields 0.
        /// </summary>
        public static T Convert<T>(object value)
        {
            object result = Convert(value, null, typeof(T), null, null, null);
            if (result is T)
            {
                return (T)result;
            }
            return default(T);
        }

        /// <summary>
        /// Convert a value to given type.
        /// </summary>
        /// <param name="value">Value to convert</param>
        /// <param name="sourceTypeConverter">A type converter for source type. If the conversion is not performance sensitive, this argument can be null</param>
        /// <param name="targetType">Target type to conver to.</param>
        /// <param name="targetTypeConverter">A type converter for target type. If the conversion is not performance sensitive, this argument can be null</param>
        /// <param name="format">Maybe changed not supported by some type, but for none-text type such as DateTime and Number, this argument is needed </param>
        /// <param name="formatProvider">Maybe changed not supported by some type.</param>
        /// <returns></returns>
        public static object Convert(
            object value,
            TypeConverter sourceTypeConverter,
            Type targetType,
            TypeConverter targetTypeConverter,
            string format,
            IFormatProvider formatProvider)
        {
            // The original type is kept so that a Nullable<int> target, unwrapped to int, can
            // still be told apart from a plain int when choosing between null and DBNull below.
            Type origTargetType = targetType;
            targetType = NullableUnwrap(targetType);
            bool isNullable = (targetType != origTargetType);

            sourceTypeConverter = NullableUnwrap(sourceTypeConverter);
            targetTypeConverter = NullableUnwrap(targetTypeConverter);

            // A value already of the unwrapped target type is returned unchanged, so a boxed int
            // matches a Nullable<int> target here.
            if (targetType.IsInstanceOfType(value))
            {
                return value;
            }

            // Check for null or blank value.
            if (Object.Equals(value, DBNull.Value) || value == null ||
                object.Equals(value, String.Empty))
            {
                if (targetType.IsValueType && !isNullable)
                {
                    // This is at the base data layer we want to store NULL in 
                    // the DB instead of default value of the value type.
                    return DBNull.Value;
                }
                // Reference types and nullable value types get null, so a blank string converted
                // to int? yields null.
                return null;
            }

            // Anything whose ToString is accepted by Boolean.Parse becomes a bool. If parsing
            // throws, "1" and "0" map to true and false, and any other text falls through to the
            // later strategies.
            if (targetType == typeof(Boolean))
            {
                try
                {
                    object b = Boolean.Parse(value.ToString());

                    if (b != null)
                    {
                        return b;
                    }
                }
                catch
                {
                    if (value.ToString() == "1")
                    {
                        return true;
                    }
                    else if (value.ToString() == "0")
                    {
                        return false;
                    }
                }
            }

            // Only string values are parsed here. A null result means the target has no matching
            // public static Parse, so the converters below are tried instead.
            string valueStr = value as string;
            if (valueStr != null)
            {
                object result = ParseString(valueStr, targetType, formatProvider);
                if (result != null)
                {
                    return result;
                }
            }

            // IFormattable values honour the format and provider, so the double 3.5 with format
            // "0.00" yields "3.50" in a culture using a period separator.
            if (targetType == typeof(String))
            {
                if (value is IFormattable)
                {
                    return (value as IFormattable).ToString(format, formatProvider);
                }
                return value.ToString();
            }

            // Caller-supplied converters are consulted before the default ones, source side first.
            // Converters receive the culture from GetCulture, not the raw provider.
            if (sourceTypeConverter != null && sourceTypeConverter.CanConvertTo(targetType))
            {
                return sourceTypeConverter.ConvertTo(null, GetCulture(formatProvider), value, targetType);
            }

            Type sourceType = value.GetType();
            TypeConverter sourceTypeDefaultConverter = TypeDescriptor.GetConverter(sourceType);

            if (sourceTypeDefaultConverter != null && sourceTypeDefaultConverter.CanConvertTo(targetType))
            {
                return sourceTypeDefaultConverter.ConvertTo(null, GetCulture(formatProvider), value, targetType);
            }

            if (targetTypeConverter != null && targetTypeConverter.CanConvertFrom(sourceType))
            {
                return targetTypeConverter.ConvertFrom(null, GetCulture(formatProvider), value);
            }

            // For Linq2SQL generated binary type, we need to handle it specially.
            // Convert it from System.Data.Linq.Binary to System.Data.Linq.Binary+ImmutableArray<byte>
            AssemblyName name = sourceType.Assembly.GetName();
            // The assembly's public key token, rendered as lowercase hex by BytesToString, is
            // compared case-insensitively with this constant. Only a type with the checked full
            // name from an assembly carrying that token is unwrapped below.
            const string linqAssemblyPublicTokenKey = "b77a5c561934e089";
            int compareResult = String.Compare(BytesToString(name.GetPublicKeyToken()), linqAssemblyPublicTokenKey, StringComparison.OrdinalIgnoreCase);
            if (value != null && sourceType.FullName == "System.Data.Linq.Binary" && compareResult == 0)
            {
                // The wrapper is replaced by the result of its ToArray method and sourceType is
                // updated, so the target's default converter below sees the array type.
                value = ConvertBinaryData(value);
                sourceType = value.GetType();
            }

            TypeConverter targetTypeDefaultConverter = TypeDescriptor.GetConverter(targetType);

            if (targetTypeDefaultConverter != null && targetTypeDefaultConverter.CanConvertFrom(sourceType))
            {
                return targetTypeDefaultConverter.ConvertFrom(null, GetCulture(formatProvider), value);
            }


            // TimeSpan to double gives total days, so 12 hours becomes 0.5. DateTime to TimeSpan
            // keeps only the time of day.
            if (value is TimeSpan && targetType == typeof(Double))
            {
                return ((TimeSpan)value).TotalDays;
            }
            else if (value is DateTime && targetType == typeof(TimeSpan))
            {
                return ((DateTime)value).TimeOfDay;
            }

            // This is the last strategy, and it is open only to IConvertible values; anything else
            // reaching the end raises an exception.
            if (value is IConvertible)
            {
                return ChangeType(value, targetType, formatProvider);
            }

            throw new Exception();
        }

        /// <summary>
        /// Looks up a public method named ToArray by reflection and invokes it with no arguments,
        /// returning its result. A MethodAccessException is rethrown as a plain Exception.
        /// </summary>
        internal static object ConvertBinaryData(object value)
        {
            MethodInfo toArray = value.GetType().GetMethod("ToArray");
            try
            {
                value = toArray.Invoke(value, null);
            }
            catch (MethodAccessException)
            {
                throw new Exception();
            }
            return value;
        }

        /// <summary>
        /// Tries public static Parse overloads on the target type, most specific first: (string,
        /// NumberStyles, IFormatProvider) with NumberStyles.Any, then (string, IFormatProvider),
        /// then (string). For int and "1,234" with the invariant culture, the first overload
        /// applies and gives 1234, since Any allows thousands separators. Returns null when no
        /// overload exists. A Parse that throws is rethrown as a FormatException wrapping the inner
        /// exception, with a message built from a resource format string.
        /// </summary>
        internal static object ParseString(string value, Type targetType, IFormatProvider formatProvider)
        {
            try
            {
                MethodInfo mi = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] {
                typeof(string),
                typeof(NumberStyles),
                typeof(IFormatProvider)
            }, null);
                if (mi != null)
                {
                    return mi.Invoke(null, new object[] { value, NumberStyles.Any, formatProvider });
                }

                mi = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] {
                typeof(string),
                typeof(IFormatProvider)
            }, null);
                if (mi != null)
                {
                    return mi.Invoke(null, new object[] { value, formatProvider });
                }

                mi = targetType.GetMethod("Parse", BindingFlags.Public | BindingFlags.Static, null, new Type[] {
                typeof(string)
            }, null);
                if (mi != null)
                {
                    return mi.Invoke(null, new object[] { value });
                }
            }
            catch (TargetInvocationException e)
            {
				throw new FormatException(string.Format(Forguncy.Properties.Resources.ConverterExceptionMessage, e.InnerException.Message, value), e.InnerException);
            }
            return null;
        }

        /// <summary>
        /// Only a CultureInfo provider is passed through. Any other provider, or null, falls back
        /// to the invariant culture for TypeConverter calls.
        /// </summary>
        private static CultureInfo GetCulture(IFormatProvider formatProvider)
        {
            if (formatProvider is CultureInfo)
            {
                return formatProvider as CultureInfo;
            }
            return CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Numbers convert to DateTime and TimeSpan as OLE Automation dates, so 1.5 yields a
        /// DateTime 1.5 days after the OLE base date, whose TimeOfDay is 12:00. DateTime and
        /// TimeSpan convert back to double the same way.
        /// </summary>
        private static object ChangeType(object value, Type targetType, IFormatProvider formatProvider)
        {
            object result;

            try
            {
                // A null provider becomes the invariant culture so that Convert.ChangeType below
                // does not depend on the thread's culture.
                if (formatProvider == null)
                {
                    formatProvider = CultureInfo.InvariantCulture;
                }

                // When TypeUtilities.IsNumber accepts the source type, the value is first
                // converted to double before being read as an OLE Automation date.
                if (TypeUtilities.IsNumber(value.GetType()))
                {
                    if (targetType == typeof(TimeSpan))
                    {
                        DateTime date = DateTime.FromOADate((double)System.Convert.ChangeType(value, typeof(double)));
                        return date.TimeOfDay;
                    }
                    else if (targetType == typeof(DateTime))
                    {
                        return DateTime.FromOADate((double)System.Convert.ChangeType(value, typeof(double)));
                    }
                }
                else
                {
                    if (value is DateTime && targetType == typeof(Double))
                    {
                        DateTime date = (DateTime)value;
                        return date.ToOADate();
                    }
                    else if (value is TimeSpan && targetType == typeof(Double))
                    {
                        // A TimeSpan under one day, such as 12 hours, gives 0.5, because
                        // DateTime.ToOADate treats a tick count below one day as a time of day
                        // only.
                        DateTime date = new DateTime(((TimeSpan)value).Ticks);
                        return date.ToOADate();
                    }
                }

                if (value is string && targetType == typeof(Type))
                {
                    // Type.GetType returns null when no type with that name is found, so an
                    // unknown name yields null rather than an exception.
                    return Type.GetType(value as string);
                }

                result = System.Convert.ChangeType(value, targetType, formatProvider);
            }
            catch (InvalidCastException e)
            {
                // Only InvalidCastException becomes a FormatException. Other exceptions from
                // Convert.ChangeType, such as OverflowException, propagate unchanged.
                throw new FormatException(e.Message, e);
            }
            return result;
        }

        /// <summary>
        /// Writes two lowercase hex digits per byte, so the bytes 0x0A and 0xFF give "0aff".
        /// </summary>
        public static string BytesToString(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2", CultureInfo.InvariantCulture));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Replaces a NullableConverter by the converter of its underlying type, so the
        /// CanConvertTo and CanConvertFrom checks in Convert match the unwrapped target. Any other
        /// converter, or null, is returned as is.
        /// </summary>
        private static TypeConverter NullableUnwrap(TypeConverter typeConverter)
        {
            NullableConverter nullableConverter = typeConverter as NullableConverter;

            if (nullableConverter == null)
            {
                return typeConverter;
            }

            return nullableConverter.UnderlyingTypeConverter;
        }

        /// <summary>
        /// Get the actual type for nullable type.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Type NullableUnwrap(Type type)
        {
            // In .net 4.0, this method has been changed.
            // Nullable<String> still return the type String, but in 3.x, Nullable<String> return Nullable.
            // So I hard code here for special handle.
            if (type == typeof(String))
            {
                return typeof(String);
            }

            // Non-nullable types come back unchanged, so int? gives int and int gives int.
            return Nullable.GetUnderlyingType(type) ?? type;
        }
    }
}
