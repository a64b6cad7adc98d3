/*
 * Turns an enum value into display text. GetEnumDescription finds the member named by the value
 * and, when that member carries one EnumDisplayAttribute, returns the attribute's text, which the
 * attribute resolved from a resource key when it was constructed.
 */
using System;

namespace CommonUtilities
{
    public static class EnumExtension
    {
        public static string GetEnumDescription(this Enum enumItem)
        {   
            if (enumItem == null)
            {
                return "";
            }

            // A combined flags value such as "A, B" names no single member, so the lookup fails
            // and the plain ToString text is returned.
            System.Reflection.MemberInfo[] memberInfo = enumItem.GetType()?.GetMember(enumItem.ToString());
            if (memberInfo != null && memberInfo.Length == 1)
            {
                object[] enumDisplayAttribute = memberInfo[0].GetCustomAttributes(typeof(EnumDisplayAttribute), false);
                if (enumDisplayAttribute != null && enumDisplayAttribute.Length == 1)
                {
                    EnumDisplayAttribute attribute = (EnumDisplayAttribute) enumDisplayAttribute[0];
                    return attribute.DisplayString;
                }
            }

            return enumItem.ToString();
        }
    }

    public class EnumDisplayAttribute : Attribute
    {
        public EnumDisplayAttribute(string displayResource)
        {
            var resource = Forguncy.Properties.Resources.ResourceManager.GetString(displayResource);
            // A key with no resource, or with an empty one, is shown as the key itself.
            DisplayString = string.IsNullOrEmpty(resource) ? displayResource : resource;
        }

        public string DisplayString { get; private set; }
    }
}
