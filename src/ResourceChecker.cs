/*
 * A ResourceManager subclass that throws on missing strings and rewrites branding text from an
 * optional ProductInfoConfig file beside the assembly. Constructors try to load that file into one
 * static ProductInfoConfig until a load succeeds. The server reads it as plain lines; the designer
 * reads one encoded line. GetString looks up the base resource, then passes it through ReplaceOEM,
 * which swaps fixed company and product names for the configured ones. UrlResourceChecker also
 * overrides the help link, and EncryptHelper decodes the designer line.
 */
using System;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Reflection;
using Forguncy.Common;

namespace CommonUtilities
{
    /// <summary>
    /// Branding values read from the config file; a non-null instance means OEM branding is active.
    /// </summary>
    public class ProductInfoConfig
    {
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
        public string HelpUrl { get; set; }
        public string CopyrightStr { get; internal set; }
    }


    /// <summary>
    /// 防止高版本资源在低版本环境下调用缺少的资源出现异常的问题
    /// </summary>
    public class ResourceChecker : ResourceManager
    {
        /// <summary>
        /// The base name is kept so GetString can tell the tutorial resource set apart.
        /// </summary>
        private readonly string _baseName;


        private static void InitServerConfig()
        {
            if (ProductInfoConfig != null)
            {
                return;
            }

            try
            {
                string configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ProductInfoConfig");
                if (File.Exists(configPath))
                {
                    string[] configData = File.ReadAllLines(configPath);

                    ProductInfoConfig = new ProductInfoConfig
                    {
                        CompanyName = configData[0],
                        ProductName = configData[1],
                        HelpUrl = configData.Length > 2 ? configData[2] : null,
                        CopyrightStr = configData.Length > 3 ? configData[3] : null,
                    };
                }
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex);
            }
        }

        private static void InitDesignerConfig()
        {
            if (ProductInfoConfig != null)
            {
                return;
            }

            try
            {
                string configPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ProductInfoConfig");
                if (File.Exists(configPath))
                {
                    string[] configData = File.ReadAllLines(configPath);

                    string[] value = EncryptHelper.Decrypt(configData[0]).Split(';');

                    // Fewer than three fields throw here and are traced below; any marker other
                    // than designerOem leaves the config null.
                    if (value[2] != "designerOem")
                    {
                        return;
                    }

                    ProductInfoConfig = new ProductInfoConfig
                    {
                        CompanyName = value[0],
                        ProductName = value[1],
                        HelpUrl = value.Length > 3 ? value[3] : null,

                        // 设计器 OEM 不需要单独的版权说明
                    };
                }
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex);
            }
        }

        /// <summary>
        /// Shared by every ResourceChecker in the process; only the two Init methods assign it, and
        /// once set they leave it unchanged.
        /// </summary>
        protected static ProductInfoConfig ProductInfoConfig
        {
            get;
            private set;
        }

        /// <summary>
        /// True once any constructor has loaded a config.
        /// </summary>
        public static bool IsOEM => ProductInfoConfig != null;

        /// <summary>
        /// Config loading happens before the base name is stored. isDesigner picks which file
        /// format is expected, but whichever instance loads first sets the config for all.
        /// </summary>
        public ResourceChecker(string p, Assembly assembly, bool isDesigner) : base(p, assembly)
        {
            if (isDesigner)
            {
                InitDesignerConfig();
            }
            else
            {
                InitServerConfig();
            }

            _baseName = p;
        }

        /// <summary>
        /// A missing string throws ArgumentNullException, except in the tutorial resource set,
        /// which returns null; found strings go through ReplaceOEM.
        /// </summary>
        public override string GetString(string name, CultureInfo culture)
        {
            var result = base.GetString(name, culture);
            if (result == null)
            {
                if (_baseName == "Forguncy.Properties.TutorialResource")
                {
                    return null;
                }
                throw new ArgumentNullException(nameof(name), "Can find the resource " + name);
            }
            return ReplaceOEM(result);
        }

        public static string ReplaceOEM(string str)
        {
            if (ProductInfoConfig == null)
            {
                return str;
            }

            if (str.Contains("©") && ProductInfoConfig.CopyrightStr != null)
            {
                return ProductInfoConfig.CopyrightStr;
            }

            // The replacements run in sequence and are case-sensitive.
            return str
                .Replace("velrivia", ProductInfoConfig.CompanyName)
                .Replace("GrapeCity", ProductInfoConfig.CompanyName)
                .Replace("活字格", ProductInfoConfig.ProductName);
        }
    }

    /// <summary>
    /// Behaves like ResourceChecker, but with a config loaded the "Document" entry returns the
    /// configured help link, which is null when the file had none.
    /// </summary>
    class UrlResourceChecker : ResourceChecker
    {
        public UrlResourceChecker(string p, Assembly assembly, bool isDesigner) : base(p, assembly, isDesigner)
        {
        }

        public override string GetString(string name, CultureInfo culture)
        {
            // The base lookup runs first, so a missing entry still throws, even for Document.
            var result = base.GetString(name, culture);
            if (ProductInfoConfig != null)
            {
                if (name == "Document")
                {
                    return ProductInfoConfig.HelpUrl;
                }
            }
            return result;
        }
    }

    static class EncryptHelper
    {
        const int confuseLength = 10;

        public static string Decrypt(string input)
        {
            // Skips a leading run of characters, then Base64-decodes the rest as UTF-8. Inputs of
            // 20 characters or fewer skip half their length, so 16 characters skip 8; longer
            // inputs skip 10.
            var confusedBytes = Convert.FromBase64String(input.Substring(input.Length <= confuseLength * 2 ? input.Length / 2 : confuseLength));
            return System.Text.Encoding.UTF8.GetString(confusedBytes);
        }
    }
}
