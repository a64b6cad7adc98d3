/*
 * Tests start-up wiring: CommonUtilitiesWindows.Init, which the tests show sets the install
 * language, admin flag, era list, install info, system info and SSL registrar factory, and
 * ResourceHelper.Init, which sets thread cultures, the language string, default fonts and, for
 * Chinese, a ResourceChecker as resource manager. All of this is static, so each test wraps its
 * work in a StartupState. On creation StartupState records these values, the resource classes'
 * private resourceMan fields read by reflection, and the bytes of the install language file, and
 * on Dispose it writes them all back. The tests share ProcessStateCollection with other classes
 * that change the same state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Threading;
using Forguncy.Properties;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Keeps what Init and ResourceHelper.Init change process-wide and puts it back.
    /// </summary>
    internal sealed class StartupState : IDisposable
    {
        /// <summary>
        /// Resource classes whose cached managers ResourceHelper.Init can replace; their private
        /// static resourceMan fields are saved and restored.
        /// </summary>
        private static readonly Type[] ResourceClasses = { typeof(Resources), typeof(TutorialResource), typeof(URLResources) };
        private readonly Dictionary<Type, object> _managers = new Dictionary<Type, object>();
        private readonly Func<List<EraInfoItem>> _eraInfoList = Injectors.GetEraInfoList;
        private readonly Func<ForguncySystemInfo> _systemInfo = Injectors.GetForguncySystemInfo;
        private readonly string _installLang = Injectors.InstallLang;
        private readonly IInstallInfo _installInfo = InstallInjector.InstallInfo;
        private readonly Func<ISslRegister> _sslRegister = SslRegisterFactory.GetInstance;
        private readonly bool _isAdmin = SystemUserHelper.IsAdmin;
        private readonly bool _isUnitTest = UnitTestIndicater.IsUnitTest;
        /// <summary>
        /// Null records that the file did not exist, so Dispose deletes it instead of writing it
        /// back.
        /// </summary>
        private readonly byte[] _langFile = File.Exists(SystemConfigDef.InstallLangFile) ? File.ReadAllBytes(SystemConfigDef.InstallLangFile) : null;

        public StartupState()
        {
            foreach (var type in ResourceClasses)
            {
                _managers[type] = ManagerField(type).GetValue(null);
            }
            // ProductInfoConfig is cleared on creation and again in Dispose, so each test starts
            // and ends without one.
            SetProductInfo(null);
        }

        public static void SetProductInfo(ProductInfoConfig config)
        {
            // Sets ResourceChecker's non-public static ProductInfoConfig property by reflection.
            typeof(ResourceChecker).GetProperty("ProductInfoConfig", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, config);
        }

        private static FieldInfo ManagerField(Type type)
        {
            return type.GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic);
        }

        public void Dispose()
        {
            ResourceHelper.ResetCulture();
            foreach (var type in ResourceClasses)
            {
                ManagerField(type).SetValue(null, _managers[type]);
            }
            SetProductInfo(null);
            Injectors.GetEraInfoList = _eraInfoList;
            Injectors.GetForguncySystemInfo = _systemInfo;
            Injectors.InstallLang = _installLang;
            InstallInjector.InstallInfo = _installInfo;
            SslRegisterFactory.GetInstance = _sslRegister;
            SystemUserHelper.IsAdmin = _isAdmin;
            UnitTestIndicater.IsUnitTest = _isUnitTest;
            if (_langFile == null)
            {
                File.Delete(SystemConfigDef.InstallLangFile);
            }
            else
            {
                File.WriteAllBytes(SystemConfigDef.InstallLangFile, _langFile);
            }
        }
    }

    [Collection(ProcessStateCollection.Name)]
    public class StartupTests
    {
        /// <summary>
        /// The file text decides InstallLang: surrounding spaces and the newline are dropped and
        /// the code is lower-cased ( CN\n gives cn), kr is kept, and en or no file at all gives ja.
        /// </summary>
        [Theory]
        [InlineData(" CN\n", "cn")]
        [InlineData("kr", "kr")]
        [InlineData("en", "ja")]
        [InlineData(null, "ja")]
        public void InitWiresTheServicesAndReadsTheInstallLanguage(string fileText, string expected)
        {
            using (new StartupState())
            {
                File.Delete(SystemConfigDef.InstallLangFile);
                if (fileText != null)
                {
                    File.WriteAllText(SystemConfigDef.InstallLangFile, fileText);
                }
                // Flags and injectors are cleared first, so the assertions show that Init itself
                // set them.
                UnitTestIndicater.IsUnitTest = false;
                SystemUserHelper.IsAdmin = false;
                Injectors.GetEraInfoList = null;
                InstallInjector.InstallInfo = null;

                CommonUtilitiesWindows.Init();

                Assert.Equal(expected, Injectors.InstallLang);
                Assert.True(SystemUserHelper.IsAdmin);
                Assert.NotNull(Injectors.GetEraInfoList());
                Assert.NotNull(InstallInjector.InstallInfo);
                Assert.IsType<SSLRegisterLinux>(SslRegisterFactory.GetInstance());
            }
        }

        /// <summary>
        /// Each code maps to a culture LCID and a pair of fonts; en is the odd case, keeping
        /// culture 1033 but reporting ja as its language and getting the ja fonts, and only cn has
        /// a header font that differs from its default font.
        /// </summary>
        [Theory]
        [InlineData("ja", 1041, "ja", "Meiryo UI", "Meiryo UI")]
        [InlineData("kr", 1042, "kr", "Malgun Gothic", "Malgun Gothic")]
        [InlineData("en", 1033, "ja", "Meiryo UI", "Meiryo UI")]
        [InlineData("cn", 2052, "cn", "Microsoft YaHei", "SimSun")]
        public void InitSetsCultureLanguageAndFonts(string lang, int lcid, string langStr, string font, string headerFont)
        {
            using (new StartupState())
            {
                ResourceHelper.Init(false, lang);

                Assert.Equal(lcid, Thread.CurrentThread.CurrentUICulture.LCID);
                Assert.Equal(lcid, CultureInfo.DefaultThreadCurrentCulture.LCID);
                Assert.Equal(langStr, ResourceHelper.LangStr);
                // IsChinese and IsKorean follow the code passed in, while IsJapanese follows
                // LangStr and so is true for en as well.
                Assert.Equal(lang == "cn", ResourceHelper.IsChinese());
                Assert.Equal(lang == "kr", ResourceHelper.IsKorean());
                Assert.Equal(langStr == "ja", ResourceHelper.IsJapanese());
                Assert.Equal(font, ResourceHelper.GetDefaultFontName());
                Assert.Equal(headerFont, ResourceHelper.GetDefaultWorkbookHeaderFontName());
                // Only Chinese swaps the Resources manager for a ResourceChecker.
                Assert.Equal(lang == "cn", Resources.ResourceManager is ResourceChecker);
            }
        }

        [Fact]
        public void InitFallsBackToInstallLanguageAndKeepsCultureForUnknownCodes()
        {
            using (new StartupState())
            {
                // An unknown code leaves the culture set here unchanged and none of the three
                // language checks true, yet LangStr still reads ja.
                ResourceHelper.SetCulture(1033);
                ResourceHelper.Init(false, "xx");
                Assert.Equal(1033, Thread.CurrentThread.CurrentCulture.LCID);
                Assert.False(ResourceHelper.IsJapanese() || ResourceHelper.IsChinese() || ResourceHelper.IsKorean());
                Assert.Equal("ja", ResourceHelper.LangStr);

                Injectors.InstallLang = "kr";
                // Without a code Init falls back to Injectors.InstallLang.
                ResourceHelper.Init(false);
                Assert.True(ResourceHelper.IsKorean());

                ResourceHelper.ResetCulture();
                Assert.True(ResourceHelper.IsJapanese());
            }
        }

        [Fact]
        public void ChineseResourceCheckerStillGivesTexts()
        {
            using (new StartupState())
            {
                ResourceHelper.Init(false, "cn");

                // Under Chinese the URL resources also get a checker; it still returns known
                // texts, yields null for unknown names in TutorialResource, and is expected to
                // throw ArgumentNullException for an unknown name in Resources.
                Assert.IsAssignableFrom<ResourceChecker>(URLResources.ResourceManager);
                Assert.Equal("Last Day", Resources.TheLastDay);
                Assert.Equal("https://docs.example.com/", URLResources.Document);
                Assert.Null(TutorialResource.ResourceManager.GetString("Anything"));
                Assert.Throws<ArgumentNullException>(() => Resources.ResourceManager.GetString("NoSuchText"));
            }
        }

        [Fact]
        public void SystemInfoGivesTextsAStableComputerIdAndStoredTokens()
        {
            using (new StartupState())
            using (new SettingsFileBackup())
            {
                CommonUtilitiesWindows.Init();
                var info = Injectors.GetForguncySystemInfo();

                // OS, CPU and disk texts must be non-blank single lines.
                foreach (var text in new[] { info.OSInfo, info.CPUInfo, info.HDInfo })
                {
                    Assert.False(string.IsNullOrWhiteSpace(text));
                    Assert.DoesNotContain("\n", text);
                }
                // ComputerId parses as a GUID and is the same on a second system-info call.
                Assert.True(Guid.TryParse(info.ComputerId, out _));
                Assert.Equal(info.ComputerId, Injectors.GetForguncySystemInfo().ComputerId);

                // Tokens are stored per product key: none before saving, and saving one leaves
                // other keys empty.
                Assert.Null(info.GetActiveToken("product"));
                info.SaveActiveToken("product", "token-1");
                Assert.Equal("token-1", info.GetActiveToken("product"));
                Assert.Null(info.GetActiveToken("other"));
            }
        }
    }
}
