using System;
using System.IO;
using CommonUtilities;
using CommonUtilities.Configuration;

namespace Example
{
    /// <summary>
    /// Uses the library as a server does at start-up: wires the platform services, sets the
    /// language, checks a password and keeps a value in the global configuration file.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // On Linux the configuration lives two folders above the current one.
            var workFolder = Path.Combine(Path.GetTempPath(), "commonutilities-example", "server", "bin");
            Directory.CreateDirectory(workFolder);
            Environment.CurrentDirectory = workFolder;

            CommonUtilitiesWindows.Init();
            ResourceHelper.Init(false);
            Console.WriteLine("Language: " + ResourceHelper.LangStr);

            var weak = PasswordValidator.CheckPassword("abc", "admin", false, true);
            Console.WriteLine($"Password 'abc': {weak.Result} {weak.Message}");
            var strong = PasswordValidator.CheckPassword("Str0ng!Passw0rd", "admin", false, true);
            Console.WriteLine($"Password 'Str0ng!Passw0rd': {strong.Result}");

            GlobalConfigurationManager.SetAppConfig(nameof(GlobalConfiguration.DefaultApp), "Orders");
            GlobalConfigurationManager.RefreshConfig();
            Console.WriteLine("DefaultApp read back: " + GlobalConfigurationManager.GetAppConfig(nameof(GlobalConfiguration.DefaultApp)));
            Console.WriteLine("Configuration folder: " + GlobalConfigurationManager.GetAppRootFolder());
        }
    }
}
