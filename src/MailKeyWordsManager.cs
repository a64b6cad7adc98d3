/*
 * Supplies the placeholder tokens offered for mail text, each paired with a localized display
 * name. Every property builds new KeyWordItem objects on each access, so callers may change the
 * items and lists they get without affecting later reads. UserKeyWords and DateKeyWords group the
 * single items. The date group gains the fiscal-year token only when ResourceHelper.IsJapanese
 * returns true.
 */
using System.Collections.Generic;

namespace CommonUtilities
{
    /// <summary>
    /// 邮件关键字管理器
    /// </summary>
    public static class MailKeyWordsManager
    {
        /// <summary>
        /// Each token has the form [%...%]; the user tokens add a member after CurrentUser, as in
        /// [%CurrentUser.Email%], and UserName is the bare [%CurrentUser%].
        /// </summary>
        public static KeyWordItem UserName => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_UserName, "[%CurrentUser%]");

        public static KeyWordItem FullName => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_FullName, "[%CurrentUser.FullName%]");

        public static KeyWordItem Email => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Email, "[%CurrentUser.Email%]");

        public static KeyWordItem Role => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Role, "[%CurrentUser.Role%]");

        public static KeyWordItem OrganizationSuperior => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_OrganizationSuperior, "[%CurrentUser.OrganizationSuperior%]");

        /// <summary>
        /// Holds five items in this order: user name, full name, email, role, organization
        /// superior.
        /// </summary>
        public static List<KeyWordItem> UserKeyWords => new List<KeyWordItem>()
                                                       {
                                                           UserName,
                                                           FullName,
                                                           Email,
                                                           Role,
                                                           OrganizationSuperior
                                                       };

        public static KeyWordItem Today => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Today, "[%Date.Today%]");

        public static KeyWordItem Quarter => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Quarter, "[%Date.Quarter%]");

        public static KeyWordItem FiscalYear => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_FiscalYear, "[%Date.FiscalYear%]");

        public static KeyWordItem Year => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Year, "[%Date.Year%]");

        public static KeyWordItem Month => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Month, "[%Date.Month%]");

        public static KeyWordItem Day => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_Day, "[%Date.Day%]");

        /// <summary>
        /// The order is today, year, quarter, month, day, which is not the declaration order.
        /// Fiscal year, when present, comes last, so the list holds five or six items.
        /// </summary>
        public static List<KeyWordItem> DateKeyWords
        {
            get
            {
                List<KeyWordItem> ret = new List<KeyWordItem>()
                                        {
                                            Today,
                                            Year,
                                            Quarter,
                                            Month,
                                            Day,
                                        };
                if (ResourceHelper.IsJapanese())
                {
                    ret.Add(FiscalYear);
                }

                return ret;
            }
        }

        /// <summary>
        /// The values of this token and the one below contain a parenthesised pair, and neither
        /// token belongs to UserKeyWords or DateKeyWords.
        /// </summary>
        public static KeyWordItem PageNavigate => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_PageNavigate, "[%PageNavigate=(URL,DisplayText)%]");

        public static KeyWordItem CurrentRowData => new KeyWordItem(Forguncy.Properties.Resources.MailKeyWordsManager_CurrentRowData, "[%CurrentRow=(TableName,ColumnName)%]");
    }

    /// <summary>
    /// Pairs a display name with the token text; both properties can be set after construction.
    /// </summary>
    public class KeyWordItem
    {
        public KeyWordItem(string displayName, string value)
        {
            DisplayName = displayName;
            Value = value;
        }

        public string DisplayName { get; set; }

        public string Value { get; set; }
    }
}
