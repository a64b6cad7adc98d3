/*
 * Sets the process and current-thread cultures from a language code and answers language questions
 * for the rest of the program. The static fields capture the cultures in effect when the class is
 * first used, so ResetCulture can restore them. Init picks a language, applies its culture and
 * records the code. For Chinese, it also replaces the resourceMan field of three resource classes
 * with ResourceChecker instances. The language checks, LangStr and the font getters all read the
 * recorded code, so they reflect Init only after it has run.
 */
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Globalization;

namespace CommonUtilities
{
    public static class ResourceHelper
    {
        /// <summary>
        /// The recorded language code stays empty until Init gets a non-null code; IsJapanese and
        /// LangStr treat empty as Japanese.
        /// </summary>
        static string _langVersion = "";
        /// <summary>
        /// These four fields capture the cultures at type initialization so that ResetCulture can
        /// restore them.
        /// </summary>
        static CultureInfo _defaultThreadCurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;
        static CultureInfo _defaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
        static CultureInfo _currentUICulture = Thread.CurrentThread.CurrentUICulture;
        static CultureInfo _currentCulture = Thread.CurrentThread.CurrentCulture;

        /// <summary>
        /// Clears the recorded language and restores the default cultures and those of the calling
        /// thread only.
        /// </summary>
        public static void ResetCulture()
        {
            _langVersion = "";
            CultureInfo.DefaultThreadCurrentUICulture = _defaultThreadCurrentUICulture;
            CultureInfo.DefaultThreadCurrentCulture = _defaultThreadCurrentCulture;
            Thread.CurrentThread.CurrentUICulture = _currentUICulture;
            Thread.CurrentThread.CurrentCulture = _currentCulture;
        }

        /// <summary>
        /// An explicit lang overrides the installed language. Only ja, cn, kr and en change the
        /// culture, but any other non-null code is still recorded; "fr", for example, leaves the
        /// culture alone and makes IsJapanese return false.
        /// </summary>
        public static void Init(bool isDesigner, string lang = null)
        {
            if (lang == null)
            {
                lang = Injectors.InstallLang;
            }

            if (lang != null)
            {
                if (lang == "ja")
                {
                    SetCulture(1041);
                }
                else if (lang == "cn")
                {
                    SetCulture(2052);
                }
                else if (lang == "kr")
                {
                    SetCulture(1042);
                }
                else if (lang == "en")
                {
                    SetCulture(1033);
                }
                _langVersion = lang;
            }

            // 如果不是中文，不需要对原生资源文件做任何处理
            if (IsChinese())
            {
                // Setting the private static resourceMan field makes the generated resource
                // properties look their strings up through ResourceChecker. All three managers
                // load from the main Resources assembly.
                typeof(Forguncy.Properties.Resources).GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new ResourceChecker("Forguncy.Properties.Resources", typeof(Forguncy.Properties.Resources).Assembly, isDesigner));
                typeof(Forguncy.Properties.TutorialResource).GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new ResourceChecker("Forguncy.Properties.TutorialResource", typeof(Forguncy.Properties.Resources).Assembly, isDesigner));
                typeof(Forguncy.Properties.URLResources).GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new UrlResourceChecker("Forguncy.Properties.URLResources", typeof(Forguncy.Properties.Resources).Assembly, isDesigner));
            }
        }

        /// <summary>
        /// Sets both the UI and formatting cultures from a numeric culture identifier, for new
        /// threads and the calling thread; cn, for example, passes 2052.
        /// </summary>
        public static void SetCulture(int cultureNumber)
        {
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(cultureNumber);
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo(cultureNumber);
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(cultureNumber);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureNumber);
        }

        public static bool IsChinese()
        {
            return _langVersion == "cn";
        }

        public static bool IsJapanese()
        {
            // English and an unset language are grouped with Japanese here.
            return _langVersion == "ja" || _langVersion == "" || _langVersion == "en";
        }

        public static bool IsKorean()
        {
            return _langVersion == "kr";
        }

        public static bool IsOEM => ResourceChecker.IsOEM;

        /// <summary>
        /// Returns cn or kr for those languages and ja for everything else, including en.
        /// </summary>
        public static string LangStr
        {
            get
            {
                if (IsChinese())
                    return "cn";
                if (IsKorean())
                    return "kr";
                return "ja";
            }
        }

        /// <summary>
        /// Chinese and Korean get their own UI fonts; every other language gets the third.
        /// </summary>
        public static string GetDefaultFontName()
        {
            if (IsChinese())
                return "Microsoft YaHei";
            if (IsKorean())
                return "Malgun Gothic";
            return "Meiryo UI";
        }

        /// <summary>
        /// Only Chinese uses a distinct header font; other languages fall back to the UI font.
        /// </summary>
        public static string GetDefaultWorkbookHeaderFontName()
        {
            if (IsChinese())
                return "SimSun";
            return GetDefaultFontName();
        }
    }
}
