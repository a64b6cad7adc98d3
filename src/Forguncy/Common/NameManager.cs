/*
 * Builds and checks names for tables, fields, pages, folders, organisation strings and
 * user-service fields with regular expressions. It also generates unused default names by
 * appending or incrementing a trailing number. Table and field names pass through two stages:
 * first runs of identifier characters are kept and all else becomes underscores, then the
 * page-level forbidden characters are replaced. IsValidName reports a name valid exactly when the
 * matching MakeValidName conversion leaves it unchanged. The remaining properties return fixed
 * alias and column-name strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Forguncy.Common
{
    public static class NameManager
    {
        /// <summary>
        /// Matches a one-to-five digit number inside a final pair of parentheses and captures only
        /// the digits: 'Page (3)' gives 3, while 'Page (3) x' gives no match.
        /// </summary>
        private static readonly Regex _matchParenthesesRegex = new Regex("(?<=\\()([0-9]{1,5})(?=\\)$)", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Matches any trailing run of digits: 'Table12' gives 12.
        /// </summary>
        private static readonly Regex _matchNonParenthesesRegex = new Regex("\\d+$", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Unlike the user-service and organisation patterns, this one also rejects brackets and
        /// full-width digits ０-９.
        /// </summary>
        private static Regex _invalidCharRegex = new Regex(@"[\[\]\\/:*?""<>#|%&+=',;!０-９]", RegexOptions.Compiled);
        private static Regex _invalidUserServiceFieldRegex = new Regex(@"[\\/:*?""<>#|%&+=',;!]", RegexOptions.Compiled);
        private static Regex _invalidOrgCharRegex = new Regex(@"[\\:*?""|%&+=',!]", RegexOptions.Compiled);
        /// <summary>
        /// Accepts one or more ';'-separated entries. Each entry is a '/'-separated path of
        /// segments, optionally followed by a &lt;...&gt; part and then by '#' with word
        /// characters.
        /// </summary>
        private static Regex _validOrgRegex = new Regex(@"^([^/\\:*?""<>#|%&+=';,!]+(\/[^/\\:*?""<>#|%&+=',;!]+)*)(<[^/\\:*?""<>#|%&+=';!]+>)?(#\w*)?(;([^/\\:*?""<>#|%&+=',;!]+(\/[^/\\:*?""<>#|%&+=',;!]+)*)(<[^/\\:*?""<>#|%&+=',;!]+>)?(#\w*)?)*$", RegexOptions.Compiled);
        /// <summary>
        /// 根据名字生成符合规范的名字
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string MakeValideName(string name, bool spaceIsValid = true)
        {
            // A leading decimal digit, or connector punctuation other than '_', gets an underscore
            // prefix, e.g. '3D' becomes '_3D'. Then each non-word character becomes '_', and
            // whitespace does too unless spaceIsValid is true.
            name = Regex.Replace(name, @"^([\p{Nd}\p{Pc}-[_]])", "_$1");

            var regex = @"[^\w]";
            if (spaceIsValid)
            {
                regex = @"[^\w\s]";
            }

            return Regex.Replace(name, regex, "_");
        }

        #region auto generate name
        ///<summary>
        ///为所给名称生成一个默认名称。编辑器根据该名称生成所需的控件或元素。
        ///</summary>
        ///<param name="baseName">要生成名称。</param>
        ///<param name="existedName">已经用掉名称的集合。</param>
        ///<returns>返回一个表示默认名称的 String。</returns>
        public static string GetDefaultName(string baseName, IEnumerable<string> existedName, DuplicateNameMode duplicateNameMode = DuplicateNameMode.OnlyIndex)
        {
            // Existing names compare case-insensitively. OnlyIndex starts at 1 and appends the
            // number directly; IndexWithParentheses starts at 2 and uses ' (n)'. A number already
            // in baseName becomes the start index and is replaced, not appended, so baseName
            // itself is never returned. E.g. 'Page' with 'page1' and 'Page2' taken gives Page3;
            // 'Page (4)' with 'Page (4)' taken gives 'Page (5)'.
            var existed = new HashSet<string>(existedName, StringComparer.OrdinalIgnoreCase);
            int index = 1;
            var regex = _matchNonParenthesesRegex;
            if (duplicateNameMode == DuplicateNameMode.IndexWithParentheses)
            {
                index = 2;
                regex = _matchParenthesesRegex;
            }
            var match = regex.Match(baseName);
            // When the digits are too many for int, the match still counts, so they are replaced,
            // counting up from the default start index.
            if (match.Success && int.TryParse(match.Value, out var newIndex))
            {
                index = newIndex;
            }
            var newName = GetNewName(baseName, index, match.Success, duplicateNameMode);
            while (existed.Contains(newName))
            {
                index++;
                newName = GetNewName(baseName, index, match.Success, duplicateNameMode);
            }

            return newName;
        }

        private static string GetNewName(string baseName, int index, bool isMatch, DuplicateNameMode duplicateNameMode)
        {
            if (duplicateNameMode == DuplicateNameMode.IndexWithParentheses)
            {
                return !isMatch ? $"{baseName} ({index})" : _matchParenthesesRegex.Replace(baseName, index.ToString());
            }
            else
            {
                return !isMatch ? (baseName + index) : _matchNonParenthesesRegex.Replace(baseName, index.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Rejects any control character, such as a tab or newline; every other character passes.
        /// </summary>
        internal static void CheckUserServiceProeprtyName(string propertyName)
        {
            foreach (var ch in propertyName)
            {
                if (Char.IsControl(ch))
                {
                    throw new System.Exception("The property name is invalidate");
                }
            }
        }
        public static string MakeValideTableName(string name)
        {
            return MakeValidePageName(MakeBasicValideTableOrFieldName(name));
        }

        public static string MakeValideFieldName(string name)
        {
            return MakeValidePageName(MakeBasicValideTableOrFieldName(name));
        }

        public static bool IsInValidUserServiceFieldName(string name)
        {
            return _invalidUserServiceFieldRegex.IsMatch(name.Trim());
        }

        public static bool IsInValidImportOrgStr(string orgStr)
        {
            return _invalidOrgCharRegex.IsMatch(orgStr) || !_validOrgRegex.IsMatch(orgStr);
        }

        /// <summary>
        /// Null or empty input gives an empty string. A leading decimal digit gets an '_' prefix.
        /// Then only runs that begin with a letter, letter number, '_' or digit and continue with
        /// identifier characters are kept, and every other character becomes '_'. E.g. '1a-b'
        /// becomes '_1a-b' and then '_1a_b'.
        /// </summary>
        public static string MakeBasicValideTableOrFieldName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            var firstCharRegex = new Regex(@"^\d");
            if (firstCharRegex.IsMatch(name.Substring(0,1)))
            {
                name = "_" + name;
            }
            var pattern = @"[\p{L}\p{Nl}_\d][\p{L}\p{Nl}\p{Nd}\p{Mn}\p{Mc}\p{Pc}\p{Cf}\d]{0,}";
            return ReplaceInvalidCharacter(name, pattern);
        }

        /// <summary>
        /// Rebuilds the input from its matches and writes one '_' for each character in the gaps
        /// before, between and after them, so the result keeps the input's length; '$%' becomes
        /// '__'.
        /// </summary>
        private static string ReplaceInvalidCharacter(string input, string pattern)
        {
            var matches = Regex.Matches(input, pattern);
            if (matches.Count == 0)
            {
                var sb = new StringBuilder();
                for (int i = 0; i < input.Length; i++)
                {
                    sb.Append("_");
                }
                return sb.ToString();
            }
            var result = new StringBuilder();
            var lastIndex = 0;
            foreach (Match match in matches)
            {
                for (int i = 0; i < match.Index - lastIndex; i++)
                {
                    result.Append("_");
                }
                result.Append(match.Value);
                lastIndex = match.Index + match.Length;
            }
            for (int i = lastIndex; i < input.Length; i++)
            {
                result.Append("_");
            }

            return result.ToString();
        }

        /// <summary>
        /// Trims the name, replaces each forbidden character with '_', and swaps trailing dots for
        /// one underscore: 'a.b..' becomes 'a.b_'. A null name gives an empty string.
        /// </summary>
        public static string MakeValidePageName(string name)
        {
            if (name == null)
            {
                return string.Empty;
            }
            string newName = _invalidCharRegex.Replace(name.Trim(), "_");
            if (newName.EndsWith("."))
            {
                newName = newName.TrimEnd('.') + "_";
            }

            return newName;
        }

        public static string BasicAliaseForTable
        {
            get { return "a"; }
        }

        public static string BasicAliaseForRepeatedColumn
        {
            get { return "z"; }
        }

        public static string BasicAliaseForSubQuery
        {
            get { return "t"; }
        }

        public static string CommandClassName
        {
            get { return "command"; }
        }

        public static string AutoIncrementColumnName
        {
            get { return "ID"; }
        }

        public static string MasterTableRelatedColumnName
        {
            get { return "MasterID"; }
        }

        /// <summary>
        /// Name types without a rule count as valid, because MakeValidName returns them unchanged.
        /// </summary>
        public static bool IsValidName(NewNameType newNameType, string newName)
        {
            return string.Equals(newName, MakeValidName(newNameType, newName));
        }

        public static string MakeValidName(NewNameType newNameType, string newName)
        {
            return newNameType switch
            {
                NewNameType.TableName => MakeValideTableName(newName),
                NewNameType.PageName or NewNameType.FolderName => MakeValidePageName(newName),
                NewNameType.FieldName => MakeValideFieldName(newName),
                _ => newName,
            };
        }
    }
}
