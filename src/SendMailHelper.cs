/*
 * Builds the password-reset mail body by filling placeholders in a localized template. The reset
 * link is the url with the token appended as a query parameter, and the user name, email and
 * forgot-password page link come from param.
 */
using Forguncy.Properties;
using System.Text;
using System.Collections.Generic;

namespace CommonUtilities
{
    /// <summary>
    /// 发送邮件帮助类
    /// </summary>
    public static class SendMailHelper
    {
        public static string GetForgetPasswordEmailContent(string url, string token, Dictionary<string, object> param)
        {
            string resetPasswordUrl = "{0}?token={1}";
            resetPasswordUrl = string.Format(resetPasswordUrl, url, token);
            string template = GetForgetPasswordEmailContentTemplate();
            StringBuilder stringBuilder = new StringBuilder(template);

            // param must contain all three keys or the indexer throws KeyNotFoundException; null
            // values become empty text. For example, url "/reset" and token "abc" give
            // "/reset?token=abc".
            object forgetPasswordPageUrl = param["forgetPasswordPageUrl"];
            object userName = param["userName"];
            object email = param["email"];
            stringBuilder.Replace("%ForgotPSWLink%", forgetPasswordPageUrl == null ? string.Empty : forgetPasswordPageUrl.ToString());
            stringBuilder.Replace("%RestPSWLink%", resetPasswordUrl);
            stringBuilder.Replace("%UserName%", userName == null ? string.Empty : userName.ToString());
            stringBuilder.Replace("%UserEMail%", email == null ? string.Empty : email.ToString());
            return stringBuilder.ToString();
        }

        private static string GetForgetPasswordEmailContentTemplate()
        {
            return Resources.SendMail_ForgotPassword_ResetMail;
        }
    }
}
