/*
 * Strips conditional regions, marked by paired HTML comment tags, out of page text before it is
 * served. Each regex matches one open tag through the nearest close tag, across lines, and Replace
 * removes both tags together with everything between them. GetResponseTextWioutRedundancy picks
 * regions by run mode, UI language and administrator role. ReplaceIndexByLangAndBuildConfig
 * applies the language choice to an index page, drops Debug regions and rewrites the html lang
 * attribute. A region whose tags are not removed stays in the output, with its marker comments.
 */
using System;
using System.Text.RegularExpressions;

namespace CommonUtilities
{
    public static class ServerUtilities
    {
        #region 正则表达式

        /// <summary>
        /// 处理<!--DevOnly-->...<!--/DevOnly-->标签内的文本
        /// </summary
        public static readonly Regex DevOnlyRegex = new Regex("<!--DevOnly-->.*?<!--/DevOnly-->", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Singleline lets "." cross line breaks, and the lazy ".*?" stops at the first close tag.
        /// Two separate ServerOnly blocks are therefore removed one at a time, and the text between
        /// them is kept.
        /// </summary>
        public static readonly Regex ServerOnlyRegex = new Regex("<!--ServerOnly-->.*?<!--/ServerOnly-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex DebugRegex = new Regex("<!--Debug-->.*?<!--/Debug-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex ReleaseRegex = new Regex("<!--Release-->.*?<!--/Release-->", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// 处理<!--Chinese-->...<!--/Chinese-->标签内的文本
        /// </summary
        public static readonly Regex ChineseRegex = new Regex("<!--Chinese-->.*?<!--/Chinese-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex JapaneseRegex = new Regex("<!--Japanese-->.*?<!--/Japanese-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex KoreanRegex = new Regex("<!--Korean-->.*?<!--/Korean-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex MobileRegex = new Regex("<!--Mobile-->.*?<!--/Mobile-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex PCRegex = new Regex("<!--PC-->.*?<!--/PC-->", RegexOptions.Singleline | RegexOptions.Compiled);

        public static readonly Regex HasAdministratorRoleRegex = new Regex("<!--HasAdministratorRole-->.*?<!--/HasAdministratorRole-->", RegexOptions.Singleline | RegexOptions.Compiled);

        #endregion

        /// <summary>
        /// 根据运行方式获取当前展示的HTML
        /// </summary>
        /// <param name="content">远端返回的文本</param>
        /// <param name="runAtLocal">是否在本机的镜像里跑</param>
        /// <param name="isInAdministratorRole">是否为管理员角色</param>
        /// <returns></returns>
        public static string GetResponseTextWioutRedundancy(string content, bool runAtLocal, bool isInAdministratorRole)
        {
            // Local runs drop ServerOnly regions but keep DevOnly and Debug ones; other runs drop
            // DevOnly and Debug regions but keep ServerOnly ones.
            if (runAtLocal)
            {
                content = ServerOnlyRegex.Replace(content, string.Empty);
            }
            else
            {
                content = DevOnlyRegex.Replace(content, string.Empty);
                content = DebugRegex.Replace(content, string.Empty);
            }

            // One language keeps its regions: Chinese keeps Chinese, Korean keeps Korean, and any
            // other UI language keeps Japanese, with the other two removed. Chinese is checked
            // first, so it wins if both checks would be true.
            if (ResourceHelper.IsChinese())
            {
                content = JapaneseRegex.Replace(content, string.Empty);
                content = KoreanRegex.Replace(content, string.Empty);
            }
            else if (ResourceHelper.IsKorean())
            {
                content = JapaneseRegex.Replace(content, string.Empty);
                content = ChineseRegex.Replace(content, string.Empty);
            }
            else
            {
                content = ChineseRegex.Replace(content, string.Empty);
                content = KoreanRegex.Replace(content, string.Empty);
            }

            // Administrator-only regions survive only when the caller is in the administrator
            // role.
            if (!isInAdministratorRole)
            {
                content = HasAdministratorRoleRegex.Replace(content, string.Empty);
            }

            return content;
        }

        public static string ReplaceIndexByLangAndBuildConfig(string html)
        {
            // Debug regions are removed here whatever the run mode, while DevOnly, ServerOnly and
            // Release tags are left untouched.
            html = DebugRegex.Replace(html, string.Empty);

            if (ResourceHelper.IsChinese())
            {
                html = KoreanRegex.Replace(html, string.Empty);
                html = JapaneseRegex.Replace(html, string.Empty);
                // Only an exact match of the Japanese html tag is rewritten; in the default branch
                // the tag is left as it is.
                html = html.Replace("<html lang=\"ja\">", "<html lang=\"zh-cn\">");
            }
            else if (ResourceHelper.IsKorean())
            {
                html = ChineseRegex.Replace(html, string.Empty);
                html = JapaneseRegex.Replace(html, string.Empty);
                html = html.Replace("<html lang=\"ja\">", "<html lang=\"ko-kr\">");
            }
            else
            {
                html = KoreanRegex.Replace(html, string.Empty);
                html = ChineseRegex.Replace(html, string.Empty);
            }

            return html;
        }
    }
}
