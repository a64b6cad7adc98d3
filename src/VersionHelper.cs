/*
 * Reads designer and server versions from a file's version resource unless a mock version has been
 * set. A set mock wins for every later call in the process.
 */
using System;
using System.Diagnostics;

namespace CommonUtilities
{
    public class VersionHelper
    {
        private static Version dVersion;
        private static Version sVersion;

        public static void MockDesignerVersion(Version version)
        {
            // Passing null clears the mock, so later calls read the file again.
            dVersion = version;
        }

        public static void MockServerVersion(Version version)
        {
            sVersion = version;
        }

        public static Version GetDesignerVersion(string fileName)
        {
            if (dVersion == null)
            {
                return GetCurrentExecuteAssmblyVersion(fileName);
            }

            return dVersion;
        }

        public static Version GetServerVersion(string fileName)
        {
            if (sVersion == null)
            {
                return GetCurrentExecuteAssmblyVersion(fileName);
            }

            return sVersion;
        }

        private static Version GetCurrentExecuteAssmblyVersion(string fileName)
        {
            var info = FileVersionInfo.GetVersionInfo(fileName);
            return new Version(info.FileVersion);
        }
    }
}
