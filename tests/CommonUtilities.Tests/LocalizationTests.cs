using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Forguncy.Properties;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class LocalizationTests
    {
        /// <summary>
        /// Each member covers one case: a resource key that is found, a key that is missing, no
        /// attribute, SRDescription with two keys, and SRDescription with a missing key.
        /// </summary>
        public enum Sample
        {
            [EnumDisplay("TheLastDay")]
            Shown,
            [EnumDisplay("NoSuchText")]
            Missing,
            Plain,
            [SRDescription("CustomFileDllNotFound", "CurrentUser")]
            Joined,
            [SRDescription("NoSuchText")]
            Unknown
        }

        [Fact]
        public void EnumTextsComeFromTheResources()
        {
            Assert.Equal("Last Day", Sample.Shown.GetEnumDescription());
            // A missing key falls back to the key text itself, and a member without the attribute
            // falls back to its own name.
            Assert.Equal("NoSuchText", Sample.Missing.GetEnumDescription());
            Assert.Equal("Plain", Sample.Plain.GetEnumDescription());
            // Calling the extension method on a null enum returns an empty string instead of
            // throwing.
            Assert.Equal("", ((Enum)null).GetEnumDescription());

            Assert.Equal("Everyone can visit the pages", SRDescriptionAttribute.GetEnumResourceByDescription(VisitMode.Anonymous, out var found));
            Assert.True(found);
            // With two keys, the second key's text is placed into the first key's message, which
            // is how "Current User" ends up inside the quotes.
            Assert.Equal("The referenced assembly \"Current User\" could not be found.", SRDescriptionAttribute.GetEnumResourceByDescription(Sample.Joined));
            // An unknown key returns the member name and reports found as false.
            Assert.Equal("Unknown", SRDescriptionAttribute.GetEnumResourceByDescription(Sample.Unknown, out found));
            Assert.False(found);
            // A combination of flags has no resource of its own, so it yields the enum's
            // comma-joined ToString and found is false.
            Assert.Equal("Anonymous, LogonUser", SRDescriptionAttribute.GetEnumResourceByDescription(VisitMode.Anonymous | VisitMode.LogonUser, out found));
            Assert.False(found);

            var source = TypeUtilities.GetEnumSource(typeof(VisitMode));
            // Pairs come back as (text, value) in declaration order, starting with None and ending
            // with Custom.
            Assert.Equal(new[] { "None", "Everyone can visit the pages", "Logged-in users can visit the pages", "Custom" }, source.Select(s => s.Item1));
            Assert.Equal(VisitMode.Custom, source.Last().Item2);
            // A type that is not an enum is rejected with ArgumentException.
            Assert.Throws<ArgumentException>(() => TypeUtilities.GetEnumSource(typeof(string)));
        }

        [Fact]
        public void ResourceTextIsFoundByNameInAnyCase()
        {
            // The prefix and name are matched ignoring case, so "createby" finds the entry. An
            // unknown name gives an empty string, not null.
            Assert.Equal("Created By", ResourcesUtilities.GetCurrentLanguageResourceText("TableColumnUsage_", "createby"));
            Assert.Equal(string.Empty, ResourcesUtilities.GetCurrentLanguageResourceText("TableColumnUsage_", "Nothing"));
        }

        [Fact]
        public void DateDictionariesUseTheUiCultureAndResourceTexts()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
                // Only the UI culture is French. Day and month names follow it, while the "Last
                // Day", "Last" and "Second" texts come from resources and stay English here.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");

                Assert.Equal("lundi", DateTimeUtilities.ConvertDayOfWeeksToDictionary(new[] { DayOfWeek.Monday })[DayOfWeek.Monday]);
                var months = DateTimeUtilities.ConvertMonthsToDictionary(new[] { 1, 12 });
                Assert.Equal(new[] { "janvier", "décembre" }, months.Values);
                var days = DateTimeUtilities.ConvertDaysOfMonthToDictionary(new[] { DateTimeUtilities.LastDayOfMonth, 15 });
                // The dictionary values keep the input order, so LastDayOfMonth comes before 15.
                Assert.Equal(new[] { "Last Day", "15" }, days.Values);
                var weeks = DateTimeUtilities.ConvertWeeksOfMonthToDictionary(new[] { WeekOfMonth.Last, WeekOfMonth.Second });
                Assert.Equal(new[] { "Last", "Second" }, weeks.Values);
                // A repeated month is a duplicate dictionary key and throws.
                Assert.Throws<ArgumentException>(() => DateTimeUtilities.ConvertMonthsToDictionary(new[] { 2, 2 }));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
            }
        }

        [Fact]
        public void ProductInfoFileReplacesNamesCopyrightAndHelpUrl()
        {
            var path = Path.Combine(Path.GetDirectoryName(typeof(ResourceChecker).Assembly.Location), "ProductInfoConfig");
            using (new StartupState())
            {
                try
                {
                    // Before the file exists, text is returned unchanged.
                    Assert.Equal("velrivia ©", ResourceChecker.ReplaceOEM("velrivia ©"));
                    File.WriteAllLines(path, new[] { "Acme Corp", "Acme Builder", "https://help.test/", "(c) Acme" });

                    ResourceHelper.Init(false, "cn");

                    Assert.True(ResourceHelper.IsOEM);
                    Assert.Equal("Acme Corp tools", ResourceChecker.ReplaceOEM("velrivia tools"));
                    Assert.Equal("(c) Acme", ResourceChecker.ReplaceOEM("© 2020 velrivia"));
                    Assert.Equal("https://help.test/", URLResources.Document);
                    // Resource texts without the brand word are not altered.
                    Assert.Equal("Custom", Resources.AuthorityManagerWindow_Custom);

                    StartupState.SetProductInfo(new ProductInfoConfig { CompanyName = "Acme Corp", ProductName = "Acme Builder" });
                    Assert.Equal("© 2020 Acme Corp", ResourceChecker.ReplaceOEM("© 2020 velrivia"));
                }
                finally
                {
                    // Deleting the file keeps later tests from seeing the product-info override.
                    File.Delete(path);
                }
            }
        }
    }
}
