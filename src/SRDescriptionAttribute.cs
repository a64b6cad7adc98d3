/*
 * Turns description-attribute text into localized strings. The constructor's name is stored as the
 * base description and used as a resource key, and the Description getter looks it up through the
 * resource manager each time it is read. The static helpers read the first DescriptionAttribute on
 * an enum member, so members marked with this attribute come back localized, and they fall back to
 * the member name when no text is found.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Forguncy.Properties;

namespace CommonUtilities
{
    /// <summary>
    /// 本地化描述
    /// </summary>
    public class SRDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Resource key of a value inserted into the main resource's format string; null returns
        /// the main resource unchanged.
        /// </summary>
        private string paramResourceName = null;

        public SRDescriptionAttribute(string name, string paramString = null)
           : base(name)
        {
            this.paramResourceName = paramString;
        }

        public override string Description
        {
            get
            {
                var resourceName = base.Description;

                if (paramResourceName != null)
                {
                    // Example: a main resource "Missing {0}" and a parameter resource "name" give
                    // "Missing name".
                    return string.Format(Resources.ResourceManager.GetString(resourceName), Resources.ResourceManager.GetString(paramResourceName));
                }

                return Resources.ResourceManager.GetString(resourceName);
            }
        }

        public static string GetEnumResourceByDescription(Enum enumValue)
        {
            bool success;
            return GetEnumResourceByDescription(enumValue, out success);
        }

        public static string GetEnumResourceByDescription(Enum enumValue, out bool success)
        {
            var value = enumValue.ToString();
            var field = enumValue.GetType().GetMember(value)
                .FirstOrDefault();
            // Only attributes declared on the member itself are read, and only the first is used;
            // a ToString value that names no member leaves field null and ends in the fallback.
            var descr = (field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                    ?.FirstOrDefault()) as DescriptionAttribute;
            try
            {
                // The lookup is inside the try, so a failing resource read is logged and turned
                // into the member-name fallback. An empty description also falls back, with
                // success false.
                var descriptionValue = descr?.Description;
                if (string.IsNullOrEmpty(descriptionValue))
                {
                    success = false;
                    return value;
                }
                success = true;
                return descriptionValue;
            }
            catch (Exception exception)
            {
                TraceHelper.TraceException(exception, "GetEnumResourceByDescription");
                TraceHelper.Write("Enum description not found:" + enumValue.GetType());
                success = false;
                return value;
            }
        }
    }
}
