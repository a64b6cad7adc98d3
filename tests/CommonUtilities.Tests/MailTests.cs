using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Forguncy.Properties;
using Newtonsoft.Json;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class MailTests
    {
        private static readonly int SmtpPort = int.Parse(Environment.GetEnvironmentVariable("SMTP_PORT") ?? "2525");
        private static readonly string MailDir = Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? "/tmp/commonutilities-maildir";

        private static EmailSetting Settings()
        {
            return new EmailSetting { HostName = "127.0.0.1", HostPort = SmtpPort, FromAddress = "sender@example.com", SubjectPrefix = "[Test] " };
        }

        private static string WaitForMessage(string subject)
        {
            // Polls up to 100 times, 100 ms apart, so it waits about ten seconds. Each pass
            // rereads every file in "new".
            for (var i = 0; i < 100; i++)
            {
                var newDir = Path.Combine(MailDir, "new");
                var text = Directory.Exists(newDir) ? Directory.GetFiles(newDir).Select(File.ReadAllText).FirstOrDefault(t => t.Contains(subject)) : null;
                if (text != null)
                {
                    return text;
                }
                Thread.Sleep(100);
            }
            // Naming both the subject and the folder in the exception helps tell a slow delivery
            // from a wrong maildir path.
            throw new Exception("No message with subject " + subject + " in " + MailDir);
        }

        [Fact]
        public void Send_DeliversToValidRecipientsAndSkipsInvalidOnes()
        {
            var subject = Guid.NewGuid().ToString("N");

            // The invalid address is dropped without making the send fail, and a null return means
            // the send succeeded.
            var error = SendMail.Send(new List<string> { "a@example.com", "not an address", "b@example.com" }, subject, "<p>Hello</p>", Settings(), false);

            Assert.Null(error);
            var message = WaitForMessage(subject);
            // The subject is sent with SubjectPrefix in front of it. X-MailFrom and X-RcptTo
            // record the envelope, so this checks that only the two valid recipients were used.
            Assert.Contains("Subject: [Test] " + subject, message);
            Assert.Contains("X-MailFrom: sender@example.com", message);
            Assert.Contains("X-RcptTo: a@example.com, b@example.com", message);
            Assert.Contains("text/html", message);
        }

        [Fact]
        public void MailImp_SendsAsynchronously()
        {
            var subject = Guid.NewGuid().ToString("N");

            // Passing true returns null right away, and the polling in WaitForMessage covers the
            // delay until delivery.
            Assert.Null(new MailImp().Send("c@example.com", subject, "Hi", Settings(), true));

            Assert.Contains("X-RcptTo: c@example.com", WaitForMessage(subject));
        }

        [Fact]
        public void Send_ReportsSettingAndRecipientErrors()
        {
            // When no recipient is valid, the error lists all of them, joined by commas.
            Assert.Equal("To 'x,y' is invalid", SendMail.Send(new List<string> { "x", "y" }, "t", "c", Settings(), false));

            var noFrom = Settings();
            noFrom.FromAddress = "";
            var noHost = Settings();
            noHost.HostName = null;
            var noPort = Settings();
            noPort.HostPort = null;
            // Missing settings give the general failure text, a CRLF, and then the specific cause.
            // StartsWith allows more text after that.
            Assert.StartsWith(Resources.Error_MailCannotBeSent + "\r\n" + Resources.Error_SMTP_FromAddressNull, SendMail.Send("a@example.com", "t", "c", noFrom, false));
            Assert.StartsWith(Resources.Error_MailCannotBeSent + "\r\n" + Resources.Error_SMTP_HostNameNull, SendMail.Send("a@example.com", "t", "c", noHost, false));
            Assert.StartsWith(Resources.Error_MailCannotBeSent + "\r\n" + Resources.Error_SMTP_HostPortNumberNull, SendMail.Send("a@example.com", "t", "c", noPort, false));

            // Port 0 makes the OS choose a free port. Stopping the listener right away leaves
            // nothing listening there, so the connection fails.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closed = Settings();
            closed.HostPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var lines = SendMail.Send("a@example.com", "t", "c", closed, false).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal(Resources.Error_MailCannotBeSent, lines[0]);
            // The failure is reported over at least three CRLF-separated lines, with the general
            // failure text first.
            Assert.True(lines.Length >= 3);
        }

        [Fact]
        public void EmailSetting_ResetRestoresDefaultsAndRaisesEvents()
        {
            var setting = Settings();
            // This port is set before the handlers are attached, so its change is not recorded.
            setting.HostPort = 587;
            var changed = new List<string>();
            var changing = new List<string>();
            setting.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            setting.PropertyChanging += (s, e) => changing.Add(e.PropertyName);

            // Setting EnableSSL to false raises no events.
            setting.EnableSSL = false;
            Assert.Empty(changed);
            setting.Reset();

            Assert.Equal("example@example.com", setting.FromAddress);
            Assert.Equal(Resources.EmailDefaultSetting_FromName, setting.FromName);
            Assert.Equal(Resources.EmailDefaultSetting_SubjectPrefix, setting.SubjectPrefix);
            Assert.Null(setting.HostName);
            Assert.Equal(25, setting.HostPort);
            // Reset raises events for exactly these properties, in this order, with HostPort
            // reported twice. The changing list matches it entry for entry.
            Assert.Equal(new[] { "FromAddress", "SubjectPrefix", "HostName", "HostPort", "HostPort" }, changed);
            Assert.Equal(changed, changing);
        }

        [Fact]
        public void EmailSetting_JsonOmitsDefaultPrefixAndFromName()
        {
            // SubjectPrefix and FromName are left out of the JSON while they hold their defaults,
            // and written once they are changed.
            var json = JsonConvert.SerializeObject(new EmailSetting());
            Assert.DoesNotContain("SubjectPrefix", json);
            Assert.DoesNotContain("FromName", json);

            var changed = JsonConvert.SerializeObject(new EmailSetting { SubjectPrefix = "[P]", FromName = "Desk" });
            Assert.Contains("\"SubjectPrefix\":\"[P]\"", changed);
            Assert.Contains("\"FromName\":\"Desk\"", changed);
        }

        [Fact]
        public void MailKeyWords_FiscalYearOnlyForJapanese()
        {
            Assert.Equal(new[] { "[%CurrentUser%]", "[%CurrentUser.FullName%]", "[%CurrentUser.Email%]", "[%CurrentUser.Role%]", "[%CurrentUser.OrganizationSuperior%]" },
                MailKeyWordsManager.UserKeyWords.Select(k => k.Value));
            Assert.Equal(Resources.MailKeyWordsManager_Today, MailKeyWordsManager.Today.DisplayName);
            try
            {
                // Under the Korean resources there are exactly five date keywords. Under Japanese
                // a FiscalYear keyword is added at the end.
                ResourceHelper.Init(false, "kr");
                Assert.Equal(new[] { "[%Date.Today%]", "[%Date.Year%]", "[%Date.Quarter%]", "[%Date.Month%]", "[%Date.Day%]" },
                    MailKeyWordsManager.DateKeyWords.Select(k => k.Value));
                ResourceHelper.Init(false, "ja");
                Assert.Equal("[%Date.FiscalYear%]", MailKeyWordsManager.DateKeyWords.Last().Value);
            }
            finally
            {
                // Resetting the culture keeps the language switch from leaking into other tests.
                ResourceHelper.ResetCulture();
            }
        }

        [Fact]
        public void ForgetPasswordContent_ReplacesEveryPlaceholder()
        {
            var param = new Dictionary<string, object> { ["forgetPasswordPageUrl"] = "http://h/forgot", ["userName"] = "Tom", ["email"] = null };

            // A null value is written as empty text, so the email gives "the account ." The token
            // is appended to the URL exactly as given, "+" included, and no "%" placeholder
            // remains.
            var content = SendMailHelper.GetForgetPasswordEmailContent("http://h/reset", "a+b", param);

            Assert.Contains("Dear Tom,", content);
            Assert.Contains("<a href=\"http://h/reset?token=a+b\">http://h/reset?token=a+b</a>", content);
            Assert.Contains("<a href=\"http://h/forgot\">", content);
            Assert.Contains("the account .", content);
            Assert.DoesNotContain("%", content);
            param.Remove("email");
            // Every placeholder key must be present in the parameters; a missing one throws.
            Assert.Throws<KeyNotFoundException>(() => SendMailHelper.GetForgetPasswordEmailContent("u", "t", param));
        }

        [Fact]
        public void AppendResult_AppendsOnlyToAnExistingFile()
        {
            var path = AutoTestConfig.NotificationResultFilePath;
            var dirExisted = Directory.Exists(AutoTestConfig.NotificationResultDirectoryPath);
            // The current directory and file state is recorded so the finally block can put back
            // exactly what was there.
            var saved = File.Exists(path) ? File.ReadAllBytes(path) : null;
            var model = new MailAutoTestModel { From = "f@example.com", ToList = new List<string> { "t@example.com" }, Title = "T" };
            try
            {
                Directory.CreateDirectory(AutoTestConfig.NotificationResultDirectoryPath);
                File.Delete(path);
                MailAutoTestHelper.AppendResult(model);
                // When the result file does not exist, AppendResult does nothing and does not
                // create it.
                Assert.False(File.Exists(path));

                File.WriteAllText(path, "start");
                MailAutoTestHelper.AppendResult(model);
                MailAutoTestHelper.AppendResult(model);

                // Records are separated by "&HeiHei&". The existing text plus two appended JSON
                // models gives three parts, the last of which parses back to the model.
                var records = File.ReadAllText(path).Split(new[] { "&HeiHei&" }, StringSplitOptions.None);
                Assert.Equal("start", records[0]);
                Assert.Equal(3, records.Length);
                Assert.Equal("T", JsonUtilities.FromJsonString<MailAutoTestModel>(records[2]).Title);
            }
            finally
            {
                // Restore order: put back the original bytes, otherwise delete the file if only
                // the folder existed, otherwise delete the folder this test created.
                if (saved != null)
                {
                    File.WriteAllBytes(path, saved);
                }
                else if (dirExisted)
                {
                    File.Delete(path);
                }
                else
                {
                    Directory.Delete(AutoTestConfig.NotificationResultDirectoryPath, true);
                }
            }
        }
    }
}
