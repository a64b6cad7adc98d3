/*
 * Tests server HTML processing: stripping marked comment sections by run mode, language and admin
 * role, rewriting the index page language, and converting HTML to text. A section is a
 * "<!--Tag-->text<!--/Tag-->" pair. Sections holds one section per tag with a one-letter body, and
 * Kept strips every comment, so the letters that survive spell out which sections stayed.
 * WithLanguage sets the resource culture around a call, then resets it and drops the cached
 * resource managers so later tests start from the default.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using CommonUtilities;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class HtmlTests
    {
        private static string Section(string tag, string text)
        {
            return $"<!--{tag}-->{text}<!--/{tag}-->";
        }

        /// <summary>
        /// The letters are s server, d dev, g debug, r release, c, j and k for the languages, m
        /// mobile, p PC and h admin.
        /// </summary>
        private static readonly string Sections = Section("ServerOnly", "s") + Section("DevOnly", "d") + Section("Debug", "g")
            + Section("Release", "r") + Section("Chinese", "c") + Section("Japanese", "j") + Section("Korean", "k")
            + Section("Mobile", "m") + Section("PC", "p") + Section("HasAdministratorRole", "h");

        private static string Kept(string html)
        {
            // The lazy match removes each comment marker on its own and leaves the text between
            // them.
            return Regex.Replace(html, "<!--.*?-->", string.Empty);
        }

        private static string WithLanguage(string lang, Func<string> action)
        {
            ResourceHelper.Init(false, lang);
            try
            {
                return action();
            }
            finally
            {
                ResourceHelper.ResetCulture();
                foreach (var type in new[] { typeof(Forguncy.Properties.Resources), typeof(Forguncy.Properties.TutorialResource), typeof(Forguncy.Properties.URLResources) })
                {
                    // The generated resources classes cache their ResourceManager in the static
                    // resourceMan field. Setting it to null makes the next access build a new one
                    // under the reset culture.
                    type.GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
        }

        [Fact]
        public void HtmlProcessing_StripsSectionsAndConvertsToText()
        {
            var page = "<div>Hello<!--ServerOnly--> server<!--/ServerOnly--><!--Chinese--> cn<!--/Chinese--><!--Japanese--> ja<!--/Japanese--></div>";

            var shown = WithLanguage("ja", () => ServerUtilities.GetResponseTextWioutRedundancy(page, true, false));

            // When running locally, the ServerOnly section goes and so do the sections for other
            // languages. The kept section's markers stay.
            Assert.Equal("<div>Hello<!--Japanese--> ja<!--/Japanese--></div>", shown);
            // The comment markers produce no text, and the closing div ends with a CRLF.
            Assert.Equal("Hello ja\r\n", new HtmlToText().ConvertHtml(shown));
        }

        /// <summary>
        /// Local runs keep DevOnly and Debug and drop ServerOnly, and remote runs do the reverse.
        /// Release, Mobile and PC always stay, and the role section stays only for admins. "kr"
        /// selects the Korean section.
        /// </summary>
        [Theory]
        [InlineData("ja", true, false, "dgrjmp")]
        [InlineData("kr", false, true, "srkmph")]
        [InlineData("cn", true, true, "dgrcmph")]
        public void GetResponseText_KeepsSectionsByModeLanguageAndRole(string lang, bool runAtLocal, bool isAdministrator, string kept)
        {
            var shown = WithLanguage(lang, () => ServerUtilities.GetResponseTextWioutRedundancy(Sections, runAtLocal, isAdministrator));

            Assert.Equal(kept, Kept(shown));
        }

        /// <summary>
        /// Everything survives except Debug and the other languages. The lang attribute is
        /// rewritten, for example "kr" becomes "ko-kr" and "cn" becomes "zh-cn".
        /// </summary>
        [Theory]
        [InlineData("ja", "<html lang=\"ja\">sdrjmph")]
        [InlineData("kr", "<html lang=\"ko-kr\">sdrkmph")]
        [InlineData("cn", "<html lang=\"zh-cn\">sdrcmph")]
        public void ReplaceIndex_DropsDebugAndOtherLanguages(string lang, string kept)
        {
            var html = WithLanguage(lang, () => ServerUtilities.ReplaceIndexByLangAndBuildConfig("<html lang=\"ja\">" + Sections));

            Assert.Equal(kept, Kept(html));
        }

        [Fact]
        public void Sections_AreRemovedShortestFirstAcrossLines()
        {
            // "keep" survives, so matching spans line breaks and stops at the nearest closing tag
            // instead of swallowing both sections.
            var html = Section("Debug", "a\nb") + "keep" + Section("Debug", "c");

            Assert.Equal("keep", ServerUtilities.ReplaceIndexByLangAndBuildConfig(html));
        }

        [Fact]
        public void ConvertHtml_BreaksBlocksAndSkipsHiddenText()
        {
            var html = "<html><head><title>T</title></head><body><!--note--><h1>Title</h1>\n  <p>a &amp; b<br>c</p>"
                + "<ul><li>one</li><li>two</li></ul><table><tr><td>1</td><td>2</td></tr></table>"
                + "<script>var s;</script><style>p{}</style><span>end</span></body></html>";

            var text = new HtmlToText().ConvertHtml(html);

            // The title, the comment, and script and style text are dropped. The h1 line ends in
            // CRLF and the whitespace after it collapses. &amp; is decoded and br becomes CRLF.
            // Each li becomes "\t- " plus CRLF, and a blank line follows the list. Each td is
            // followed by a tab.
            Assert.Equal("Title\r\na & b\r\nc\r\n\t- one\r\n\t- two\r\n\r\n1\t2\t\r\n\r\nend", text);
        }
    }
}
