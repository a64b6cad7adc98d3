/*
 * Resource lookup that returns the configured HelpUrl for the name "Document" when product info
 * config is present; every other name, or a missing config, falls back to the base ResourceChecker
 * lookup.
 */
using System.Globalization;
using System.Reflection;
using Forguncy.Properties;

namespace CommonUtilities
{
    class URLResourceChecker : ResourceChecker
    {
        public URLResourceChecker(string p, Assembly assembly) : base(p, assembly)
        {

        }

        public override string GetString(string name, CultureInfo culture)
        {
            var ret = base.GetString(name, culture);
            if (_productInfoConfig != null && name == "Document")
            {
                return _productInfoConfig.HelpUrl;
            }

            return ret;
        }
    }
}
