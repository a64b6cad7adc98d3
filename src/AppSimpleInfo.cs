/*
 * Holds an app's name, version string and last publish time.
 */
using System;

namespace CommonUtilities
{
    public class AppSimpleInfo
    {
        public string AppName { get; set; }

        public string Version { get; set; }

        public DateTime LastPublishDate { get; set; }
    }
}
