/*
 * Plugs platform-specific implementations into shared static hooks at startup and works out the
 * installation language. Init assigns era data and system info as lambdas, so that data is fetched
 * only when a hook is invoked. The admin flag and the install language are computed once, during
 * Init. Unix is detected from the OS platform id and gets its own SSL registrar, a fixed true
 * admin flag and a file-based language lookup; on other platforms the Windows registry is read.
 */
using Microsoft.Win32;
using System;
using System.Data;
using System.IO;
using System.Security.Principal;

namespace CommonUtilities
{
    public class CommonUtilitiesWindows
    {
        public static void Init()
        {
            Injectors.GetEraInfoList = () => EraFromRegistry.EraInfoItems;
            InstallInjector.InstallInfo = new InstallInfo();

            // Under unit tests the admin check is skipped, and SystemUserHelper.IsAdmin keeps
            // whatever value it already had.
            if (!UnitTestIndicater.IsUnitTest)
            {
                SystemUserHelper.IsAdmin = IsAdmin();
            }

            Injectors.GetForguncySystemInfo = () => SystemInfoCapture.GetForguncySystemInfo();

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                SslRegisterFactory.GetInstance = () => new SSLRegisterLinux();
            }
            else
            {
                SslRegisterFactory.GetInstance = () => new SslRegister();
            }

            Injectors.InstallLang = GetInstallLang();
        }

        private static bool IsAdmin()
        {
            // 非windows系统不具备admin权限，直接返回true让IsGlobalConfigMode在「不是动态命名管道服务器 && admin」的前提下返回true
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                return true;
            }

            // Reports whether the current process identity is a member of the built-in
            // Administrators group.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            WindowsPrincipal principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        private static string GetInstallLang()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // A missing file, an empty file or any value other than cn or kr after trimming
                // and lowercasing yields ja; for example, a file holding CN with surrounding
                // spaces or a trailing newline gives cn.
                if (File.Exists(SystemConfigDef.InstallLangFile))
                {
                    string installLang = File.ReadAllText(SystemConfigDef.InstallLangFile);
                    if (!string.IsNullOrEmpty(installLang))
                    {
                        if (installLang.ToLower().Trim() == "cn")
                        {
                            return "cn";
                        }
                        if (installLang.ToLower().Trim() == "kr")
                        {
                            return "kr";
                        }
                    }
                }

                return "ja";
            }

            string currentDesignVersion = "v6";
            // Each value is read from both the 32-bit redirected key and the native key; a missing
            // key or a non-string value becomes null.
            string builderLocalizationVersion =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\GrapeCity\Forguncy\" + currentDesignVersion)
                    ?.GetValue("BuilderLocalizationVersion")
                    as string; //中文是CN
            string builderLocalizationVersion2 =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GrapeCity\Forguncy\" + currentDesignVersion)
                    ?.GetValue("BuilderLocalizationVersion")
                    as string;

            string serverLocalizationVersion =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\GrapeCity\Forguncy\" + currentDesignVersion)
                    ?.GetValue("ServerLocalizationVersion")
                    as string; //中文是CN
            string serverLocalizationVersion2 =
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\GrapeCity\Forguncy\" + currentDesignVersion)
                    ?.GetValue("ServerLocalizationVersion")
                    as string; //中文是CN

            // Matching is exact and case-sensitive, and CN is tested before KR, so a builder value
            // of KR together with a server value of CN yields cn.
            if (builderLocalizationVersion == "CN"
                || builderLocalizationVersion2 == "CN"
                || serverLocalizationVersion == "CN"
                || serverLocalizationVersion2 == "CN")
            {
                return "cn";
            }

            if (builderLocalizationVersion == "KR"
                || builderLocalizationVersion2 == "KR"
                || serverLocalizationVersion == "KR"
                || serverLocalizationVersion2 == "KR")
            {
                return "kr";
            }

            return "ja";
        }
    }
}
