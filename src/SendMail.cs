/*
 * Sends an HTML mail over SMTP using an EmailSetting and reports the outcome as text: null means
 * sent or started, and any other string is an error message. Send validates the settings,
 * configures an SmtpClient, adds each recipient, then sends synchronously or with SendAsync. Every
 * exception, including validation failures, becomes the localized failure text followed by each
 * inner message. MailImp exposes the same calls through the IMail interface.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Text;
using Forguncy.Common;
using Forguncy.Properties;

namespace CommonUtilities
{
    public static class SendMail
    {
        /// <summary>
        /// Invalid recipient addresses are logged and skipped one by one. The mail still goes to
        /// the valid ones, and only when none is valid is an error string returned.
        /// </summary>
        public static string Send(List<string> to, string title, string content, EmailSetting emailSettings, bool asnyc)
        {
            try
            {
                // Throws ArgumentNullException for a missing from address, host name or port,
                // which the catch below turns into the returned message.
                CheckSettingCorrect(emailSettings);

                MailMessage message = new MailMessage();

                var smtp = new SmtpClient();
                smtp.EnableSsl = emailSettings.EnableSSL;
                if (emailSettings.HostPort.HasValue)
                {
                    smtp.Port = emailSettings.HostPort.Value;
                }
                smtp.Credentials = new NetworkCredential(emailSettings.UserName, emailSettings.Password);//这里建议设置为发件人邮箱
                smtp.Host = emailSettings.HostName;
                foreach (var t in to)
                {
                    try 
                    {
                        message.To.Add(t);
                    } catch (Exception ex)
                    {
                        TraceHelper.Write("To:" + t);
                        TraceHelper.GetExceptionText(ex, "SendMail.Send");
                    }                    
                }

                // With no accepted recipient, including an empty input list, nothing is sent and
                // the message names the joined input.
                if (message.To.IsEmpty())
                {
                    return "To '" + string.Join(",", to) + "' is invalid";
                }

                // The display name is encoded as UTF-8. The subject is SubjectPrefix followed
                // directly by the title, so "[App] " and "Reset" give "[App] Reset".
                message.From = new MailAddress(emailSettings.FromAddress, emailSettings.FromName, Encoding.UTF8);
                //标题
                message.Subject = emailSettings.SubjectPrefix + title;
                //内容 
                message.Body = content;
                message.IsBodyHtml = true;

                //使用异步需防止send的时候出错，会使用系统默认的UnhandledExceptionEventHandler异常来关闭程序，从而写不了日志
                if (asnyc)
                {
                    // With SendAsync, a returned null only means the send was started; later
                    // failures are not reported through this method's return value.
                    object userToken = new object();
                    smtp.SendAsync(message, userToken);
                }
                else
                {
                    smtp.Send(message);
                }
                
                return null;
            }
            catch (Exception ex)
            {
                // Builds the message from the localized failure text plus one line per exception
                // in the inner chain, outermost first.
                var stringBuilder = new StringBuilder(Resources.Error_MailCannotBeSent);
                Exception exception = ex;
                while (exception != null)
                {
                    stringBuilder.AppendFormat("\r\n{0}", exception.Message);
                    exception = exception.InnerException;
                }
                return stringBuilder.ToString();
            }
        }

        public static string Send(string to, string title, string content, EmailSetting emailSettings, bool asnyc)
        {
            return Send(new List<string>() { to }, title, content, emailSettings, asnyc);
        }

        /// <summary>
        /// Only these three settings are required; user name, password and SSL may keep their
        /// defaults.
        /// </summary>
        private static void CheckSettingCorrect(EmailSetting emailSettings)
        {
            if (string.IsNullOrEmpty(emailSettings.FromAddress))
            {
                throw new ArgumentNullException(nameof(emailSettings.FromAddress), Resources.Error_SMTP_FromAddressNull);
            }
            if (string.IsNullOrEmpty(emailSettings.HostName))
            {
                throw new ArgumentNullException(nameof(emailSettings.HostName), Resources.Error_SMTP_HostNameNull);
            }
            if (!emailSettings.HostPort.HasValue)
            {
                throw new ArgumentNullException(nameof(emailSettings.HostPort), Resources.Error_SMTP_HostPortNumberNull);
            }
        }

    }

    /// <summary>
    /// IMail wrapper over SendMail; the single-address overload wraps the address in a one-item
    /// list.
    /// </summary>
    public class MailImp : IMail
    {
        public string Send(List<string> to, string title, string content, EmailSetting emailSettings, bool asnyc)
        {
            return SendMail.Send(to, title, content, emailSettings, asnyc);
        }

        public string Send(string to, string title, string content, EmailSetting emailSettings, bool asnyc)
        {
            return SendMail.Send(new List<string>() { to }, title, content, emailSettings, asnyc);
        }
    }
}
