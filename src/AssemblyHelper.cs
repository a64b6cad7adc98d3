/*
 * Returns an assembly's types; when some fail to load, it returns the exception's partial array,
 * where failed entries are null.
 */
using System;
using System.Reflection;

namespace CommonUtilities
{
    public class AssemblyHelper
    {
        public static Type[] GetTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types;
            }
        }
    }
}
