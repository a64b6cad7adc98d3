/*
 * Looks up a public static property of the resource class whose name is a prefix plus a suffix,
 * ignoring case. Returns its value as a string, null if the value is not a string, or an empty
 * string when no such property exists.
 */
using System.Reflection;
using System.Resources;

namespace CommonUtilities
{
	public static class ResourcesUtilities
	{
		/// <summary>
		/// 通过资源的模板名拼接参数，得到当前为文资源文本
		/// </summary>
		public static string GetCurrentLanguageResourceText(string resourceTemplate, string targetResourceName)
		{
			var resourceName = resourceTemplate + targetResourceName;
			var resourceProperty = typeof(Forguncy.Properties.Resources).GetProperty(resourceName,
						BindingFlags.Static | BindingFlags.Public | BindingFlags.IgnoreCase);

			if (resourceProperty != null)
			{
				return resourceProperty.GetValue(null, null) as string;
			}
			return string.Empty;
		}
	}
}
