/*
 * Supplies the fixed name "shared", which OrderApi.List returns.
 */
namespace PluginRef
{
    public static class Shared
    {
        public static string Name()
        {
            return "shared";
        }
    }
}
