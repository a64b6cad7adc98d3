/*
 * Validates and repairs names for different kinds of objects. NameAbility holds four switches, and
 * MakeNameValid trims the name, then replaces each character class that a switch forbids with the
 * replacement string. IsNameValid checks that repairing changes nothing. Subclasses choose the
 * switches in their constructors. TableNameAbility first replaces characters that fall outside its
 * identifier pattern, while OrgNameAbility validates by pattern only and refuses to repair.
 */
using System.Text.RegularExpressions;

namespace Forguncy.Common
{
    public abstract class NameAbility
    {
        public NameAbility(bool supportFullWidthNumber, bool supportSpecialSymbolSet1, bool supportEndDot, bool supportStartNumber)
        {
            SupportFullWidthNumber = supportFullWidthNumber;
            SupportSpecialSymbolSet1 = supportSpecialSymbolSet1;
            SupportEndDot = supportEndDot;
            SupportStartNumber = supportStartNumber;
        }


        /// <summary>
        /// The constructor assigns all four properties, so these initializers never take effect.
        /// </summary>
        public bool SupportFullWidthNumber { get;} = true;
        public bool SupportSpecialSymbolSet1 { get;} = true;
        public bool SupportEndDot { get;} = true;
        public bool SupportStartNumber { get;} = true;



        public virtual bool IsNameValid(string name)
        {
            // Trimming counts as a change, so a name with leading or trailing spaces is reported
            // invalid, while null and empty names count as valid.
            return MakeNameValid(name) == name;
        }

        public virtual string MakeNameValid(string name, string replace = "_")
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // The passes run in this fixed order, each on the output of the previous one.
            if (!SupportFullWidthNumber)
            {
                name = FullWidthNumberRegex.Replace(name, replace);
            }
            if (!SupportSpecialSymbolSet1)
            {
                name = SpecialSymbolSet1Regex.Replace(name, replace);
            }
            if (!SupportEndDot)
            {
                // Only the last character is matched, so "a.." becomes "a._".
                name = EndDotRegex.Replace(name, replace);
            }
            if (!SupportStartNumber)
            {
                // The captured digit is kept and the replacement goes before it, so "1abc" becomes
                // "_1abc".
                name = StartNumberRegex.Replace(name, replace + "$1");
            }

            return name;
        }

        public static Regex FullWidthNumberRegex { get;} = new Regex("[０-９]", RegexOptions.Compiled);
        /// <summary>
        /// Each listed symbol is replaced separately, one replacement per character.
        /// </summary>
        public static Regex SpecialSymbolSet1Regex { get;} = new Regex(@"[\[\]\\/:*?""<>#|%&+=',;!]", RegexOptions.Compiled);
        public static Regex EndDotRegex { get;} = new Regex(@"[\.]$", RegexOptions.Compiled);
        public static Regex StartNumberRegex { get;} = new Regex("^(\\d)", RegexOptions.Compiled);
    }


    public class PageNameAbility : NameAbility
    {
        /// <summary>
        /// Page names may begin with a digit, but may not contain full-width digits, the listed
        /// symbols or a trailing dot.
        /// </summary>
        public PageNameAbility() : base(false, false, false, true)
        {
        }
    }

    public class TableNameAbility : NameAbility
    {
        public TableNameAbility() : base(false, false, false, false)
        {
        }

        /// <summary>
        /// A match starts with a letter, letter-number, underscore or digit and continues through
        /// identifier-part categories, so each maximal valid run becomes one match.
        /// </summary>
        public static Regex ValidChars { get; } = new Regex(@"[\p{L}\p{Nl}_\d][\p{L}\p{Nl}\p{Nd}\p{Mn}\p{Mc}\p{Pc}\p{Cf}\d]{0,}", RegexOptions.Compiled);

        public override string MakeNameValid(string name, string replace = "_")
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // This runs before the base passes, so leading or trailing spaces become replacement
            // characters instead of being trimmed, e.g. " ab" gives "_ab".
            name = ReplaceInvalidCharacter(name, replace);

            return base.MakeNameValid(name, replace);
        }

        private string ReplaceInvalidCharacter(string input, string replace)
        {
            var matches = ValidChars.Matches(input);
            // When no valid run exists, every character is replaced one for one, so "$$" gives
            // "__".
            if (matches.Count == 0)
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                for (int i = 0; i < input.Length; i++)
                {
                    stringBuilder.Append(replace);
                }
                return stringBuilder.ToString();
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            int index = 0;
            foreach (Match match in matches)
            {
                // Each character between the end of the previous match and this match gets one
                // replacement. For "a-b", the matches are "a" at 0 and "b" at 2, a gap of 1,
                // giving "a_b".
                var previousInvalidLength = match.Index - index;
                for (int i = 0; i < previousInvalidLength; i++)
                {
                    builder.Append(replace);
                }

                builder.Append(match.Value);
                index = match.Index + match.Length;
            }

            // Replaces any invalid characters after the last match.
            for (int i = index; i < input.Length; i++)
            {
                builder.Append(replace);
            }

            return builder.ToString();
        }
    }

    public class UserServiceFieldNameAbility : NameAbility
    {
        public UserServiceFieldNameAbility() : base(true, false, true, true)
        {
        }
    }

    public class OrgNameAbility : NameAbility
    {
        public OrgNameAbility() : base(true, true, true, true)
        {
        }

        /// <summary>
        /// Org names cannot be repaired; any call throws, so callers can only use IsNameValid.
        /// </summary>
        public override string MakeNameValid(string name, string replace = "_")
        {
            throw new System.InvalidOperationException();
        }


        /// <summary>
        /// Both checks must pass. The character regex rejects forbidden symbols anywhere, and the
        /// structural regex requires semicolon-separated entries, each a slash-separated path with
        /// an optional &lt;...&gt; part and an optional #word suffix. A null name makes IsMatch
        /// throw.
        /// </summary>
        public override bool IsNameValid(string name) => !InvalidOrgCharRegex.IsMatch(name) && ValidOrgRegex.IsMatch(name);

        public static Regex ValidOrgRegex { get;} = new Regex(@"^([^/\\:*?""<>#|%&+=';,!]+(\/[^/\\:*?""<>#|%&+=',;!]+)*)(<[^/\\:*?""<>#|%&+=';!]+>)?(#\w*)?(;([^/\\:*?""<>#|%&+=',;!]+(\/[^/\\:*?""<>#|%&+=',;!]+)*)(<[^/\\:*?""<>#|%&+=',;!]+>)?(#\w*)?)*$", RegexOptions.Compiled);
        public static Regex InvalidOrgCharRegex { get;} = new Regex(@"[\\:*?""|%&+=',!]", RegexOptions.Compiled);
    }

    public class ExportFileNameAbility : NameAbility
    {
        public ExportFileNameAbility() : base(true, false, false, true)
        {
        }
    }
}
