/*
 * Records sent-mail content for automated tests. A message model is turned into JSON and appended
 * to a fixed text file under the temp folder, but only when that file already exists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace CommonUtilities
{
    public class MailAutoTestHelper
    {
        public static void AppendResult(MailAutoTestModel model)
        {
            var resultText = JsonUtilities.GetJsonString(model, true);
            // Nothing is written unless something else has already created the file; this code
            // never creates the file or its folder.
            if (System.IO.File.Exists(AutoTestConfig.NotificationResultFilePath))
            {
                // The "&HeiHei&" marker is written before every entry, so splitting the file on it
                // yields the entries after a leading empty part.
                System.IO.File.AppendAllText(AutoTestConfig.NotificationResultFilePath, "&HeiHei&", System.Text.Encoding.UTF8);
                System.IO.File.AppendAllText(AutoTestConfig.NotificationResultFilePath, resultText, System.Text.Encoding.UTF8);
            }
        }
    }

    public class MailAutoTestModel
    {
        public string From { get; set; }

        public List<string> ToList { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }
    }

    public class AutoTestConfig
    {
        public static string VersionStr
        {
            get
            {
                return "ForguncyMain";
            }
        }

        public static string NotificationResultDirectoryPath
        {
            get
            {
                // The temp directory joined with VersionStr; this getter does not create the
                // directory.
                return System.IO.Path.Combine(System.IO.Path.GetTempPath(), VersionStr);
            }
        }

        public static string NotificationResultFilePath
        {
            get
            {
                return System.IO.Path.Combine(NotificationResultDirectoryPath, "AutoTestSendMailContent.txt");
            }
        }
    }
}
