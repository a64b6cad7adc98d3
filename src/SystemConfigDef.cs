using System;
using System.IO;

namespace CommonUtilities
{
    /// <summary>
    /// Paths of the files the library reads or keeps on Unix. Its own files sit next to the
    /// library.
    /// </summary>
    public static class SystemConfigDef
    {
        /// <summary>
        /// Holds the install language, "cn" or "kr"; read on Unix only.
        /// </summary>
        public static string InstallLangFile => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InstallLang.txt");

        /// <summary>
        /// The operating system's release file, used to tell Ubuntu from other Linux systems.
        /// </summary>
        public static string ForguncySystemVersionFile => "/etc/os-release";

        /// <summary>
        /// The encrypted settings file that stands in for the registry on Unix.
        /// </summary>
        public static string LinuxRegFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Registry.dat");
    }
}
