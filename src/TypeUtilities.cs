/*
 * Classifies types and values into number, date/time, bool and string groups, and offers
 * conversion helpers: a two-step SuperConverter conversion, OLE Automation date extraction, and
 * enum-to-list building with Description text. The type checks compare exact Type identity, so
 * nullable forms such as int? do not match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.ComponentModel;

namespace CommonUtilities
{
    /// <summary>
    /// 数据类别判断工具类
    /// </summary>
    public class TypeUtilities
    {
        /// <summary>
        /// 判断是否是数字
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsNumber(Type type)
        {
            // Delegates to the two exact-type lists below, so char and nullable numerics such as
            // int? return false.
            if (IsInteger(type) || IsDecimal(type))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是数字 Integer 类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsInteger(Type type)
        {
            // Covers the eight built-in integer types. Neither char nor nint and nuint are
            // included.
            if (type == typeof(byte) || 
                type == typeof(sbyte) ||
                type == typeof(int) ||
                type == typeof(long) ||
                type == typeof(uint) ||
                type == typeof(short) ||
                type == typeof(ushort) ||
                type == typeof(ulong))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是数字 Decimal 类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsDecimal(Type type)
        {
            // Floating-point and decimal types both count as decimal here, so float and double
            // return true.
            if (type == typeof(float) ||
                type == typeof(double) ||
                type == typeof(decimal))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是 DateTime
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsDateTime(Type type)
        {
            if (type == typeof(DateTime))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是 Bool
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsBool(Type type)
        {
            if (type == typeof(bool))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是 String
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsString(Type type)
        {
            if (type == typeof(string))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是 TimeSpan
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsTimeSpan(Type type)
        {
            if (type == typeof(TimeSpan))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 判断是否是 Date 或 Time 
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool IsDateOrTime(object value)
        {
            // Null returns false before any type check, because GetType cannot be called on it.
            if (value == null)
            {
                return false;
            }
            else if (value is string)
            {
                // A string qualifies if it parses as a TimeSpan or a DateTime under the current
                // culture. TimeSpan is tried first, and a plain integer string such as "5" parses
                // as five days, so it returns true.
                if (TimeSpan.TryParse(value as string, out _))
                {
                    return true;
                }
                else if (DateTime.TryParse(value as string, out _))
                {
                    return true;
                }
                return false;
            }
            // Non-string values fall through to the Type overload, so only boxed DateTime or
            // TimeSpan values pass.
            return IsDateOrTime(value.GetType());
        }
        /// <summary>
        /// 判断是否是 Date 或 Time 
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsDateOrTime(Type type)
        {
            if (type == typeof(DateTime) || type == typeof(TimeSpan))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 将设计器类型强行装换的运行时类型
        /// </summary>
        /// <param name="sourceObject">装换对象</param>
        /// <param name="forguncyType">源类型</param>
        /// <param name="targetType">目标类型</param>
        /// <returns></returns>
        public static object ConventToTargetType(object sourceObject, Type forguncyType, Type targetType)
        {//先转成装换类型
            // Converts first into forguncyType and then from that result into targetType, so the
            // value must survive both conversions.
            sourceObject = SuperConverter.Convert(sourceObject, forguncyType);
            return SuperConverter.Convert(sourceObject, targetType);
        }

        public static double? GetDateTimeOADate(object dateTime)
        {
            // A boxed DateTime becomes its OLE Automation date double, and a boxed double is
            // returned unchanged, e.g. 2.5 gives 2.5. Anything else, including null, float or a
            // numeric string, gives null.
            if (dateTime is DateTime || dateTime is double)
            {
                if (dateTime is DateTime)
                {
                    return ((DateTime)dateTime).ToOADate();
                }
                return dateTime as double?;
            }
            return null;
        }

        /// <summary>
        /// 将Enum转化为列表。具有本地化支持
        /// </summary>
        /// <param name="enumType"></param>
        /// <returns></returns>
        public static List<(string, object)> GetEnumSource(Type enumType)
        {
            // Builds (display text, value) pairs in the order Enum.GetValues returns them. A
            // non-enum type throws from GetValues, outside the try block.
            List<(string, object)> dataSource = new List<(string, object)>();
            foreach (var item in Enum.GetValues(enumType))
            {
                var name = item.ToString();
                try
                {
                    // Uses the member's DescriptionAttribute text when present and otherwise keeps
                    // the ToString name. Any reflection failure is swallowed, and the name is
                    // kept.
                    name = (enumType.GetMember(name).FirstOrDefault()?.GetCustomAttributes(typeof(DescriptionAttribute), false)?.FirstOrDefault() as DescriptionAttribute)?.Description ?? name;
                }
                catch
                {

                }
                dataSource.Add((name, item));
            }
            return dataSource;
        }
    }
}
