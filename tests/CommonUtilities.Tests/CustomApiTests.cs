/*
 * Exercises discovery of custom API types and methods in plugin libraries, both in the test's own
 * application domain and through a new domain that returns plain text lines. The tests rely on
 * prebuilt libraries in the plugins, search, pair and pair-search folders under the base
 * directory. A plugin there references PluginRef, which is resolved only when the search folder is
 * passed. Each test switches the current directory to the base directory and restores it
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Forguncy.Properties;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, which matters because the current directory is
    /// process-wide.
    /// </summary>
    [Collection(ProcessStateCollection.Name)]
    public class CustomApiTests : IDisposable
    {
        private readonly string _currentDirectory = Environment.CurrentDirectory;
        private readonly string _plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");
        private readonly string _search = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "search");

        /// <summary>
        /// xUnit builds a new instance per test, so every test starts in the base directory and
        /// Dispose puts the previous directory back.
        /// </summary>
        public CustomApiTests()
        {
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _currentDirectory;
        }

        [Fact]
        public void GetApiList_ListsQualifyingTypesAndMethodsWithLowerCasedKeys()
        {
            // A private copy: Mono shares a library image between domains, and the one in plugins/
            // must never be bound to this (shadow-copied) domain or the new-domain tests break.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.Copy(Path.Combine(_plugins, "PluginApi.dll"), Path.Combine(folder, "PluginApi.dll"));
            CustomApiList list;
            try
            {
                // The call sits inside try so the temporary folder is removed even when discovery
                // throws.
                list = CustomApiListHelper.GetApiList(new List<string> { folder }, true, _search);
            }
            finally
            {
                Directory.Delete(folder, true);
            }

            // Type and method keys are stored lower-cased, yet the lookup with "OrderApi"
            // succeeds, so the dictionaries ignore case. A method such as Both appears under both
            // GET and POST.
            Assert.Equal(new[] { "orderapi" }, list.Types.Keys);
            Assert.Equal(new[] { "both", "list" }, list.GetMethods["OrderApi"].Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal("List", list.GetMethods["orderapi"]["list"].Name);
            Assert.Equal(new[] { "both", "save" }, list.PostMethods["orderapi"].Keys.OrderBy(k => k, StringComparer.Ordinal));
            var schedule = list.SchedulaMethods["orderapi"];
            // Scheduled methods with a bad or zero interval are still listed but marked invalid.
            // hourly starts with the server, and daily starts at 8:15.
            Assert.Equal(new[] { "bad", "daily", "hourly", "zero" }, schedule.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.True(schedule["hourly"].IsValid && schedule["hourly"].StartWhenServerStart);
            Assert.Equal(TimeSpan.FromHours(1), schedule["hourly"].Interval);
            Assert.Equal("Hourly", schedule["hourly"].Method.Name);
            Assert.True(schedule["daily"].IsValid && !schedule["daily"].StartWhenServerStart);
            Assert.Equal(new TimeSpan(8, 15, 0), schedule["daily"].StartWhen);
            Assert.False(schedule["bad"].IsValid || schedule["zero"].IsValid);
            // The referenced library must have been loaded into this domain from the search
            // folder, not from beside the plugin.
            var reference = AppDomain.CurrentDomain.GetAssemblies().Single(a => a.GetName().Name == "PluginRef");
            Assert.Equal(Path.Combine(_search, "PluginRef.dll"), reference.Location);
        }

        [Fact]
        public void GetApiListInNewDomain_GivesApiLinesAndScheduleTexts()
        {
            CustomApiListHelper.GetApiListInNewDomain(_plugins, _search, out var get, out var post, out var schedule);

            // The out lists come back in no fixed order, so they are sorted ordinally before
            // comparing.
            Assert.Equal(new[] { "orderapi/both", "orderapi/list" }, get.OrderBy(s => s, StringComparer.Ordinal));
            Assert.Equal(new[] { "orderapi/both", "orderapi/save" }, post.OrderBy(s => s, StringComparer.Ordinal));
            // Schedule lines use the default TimeSpan text, so a one-day interval shows as
            // 1.00:00:00. Invalid entries give the error text with only the method name.
            var expected = new[]
            {
                string.Format(Resources.CustomApi_ScheduleApi_ErrorInterval, "bad"),
                string.Format(Resources.CustomApi_ScheduleApi_StringFormat, "daily", "08:15:00", "1.00:00:00"),
                string.Format(Resources.CustomApi_ScheduleApi_StringFormat, "hourly", Resources.CustomApi_ScheduleApi_StartWhenServerStart, "01:00:00"),
                string.Format(Resources.CustomApi_ScheduleApi_ErrorInterval, "zero"),
            };
            Assert.Equal(expected, schedule.OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public void GetApiListInNewDomain_ReferenceOutsideSearchFolders_IsReported()
        {
            // Without a search folder PluginRef cannot be resolved, and the failure surfaces as an
            // IOException naming it.
            var ex = Assert.Throws<IOException>(() => CustomApiListHelper.GetApiListInNewDomain(_plugins, null, out _, out _, out _));

            Assert.Equal(string.Format(Resources.CustomFileDllNotFound, "PluginRef"), ex.Message);
        }

        [Fact]
        public void AssemblyLoader_AfterAReferenceFromTheSearchPath_StillLooksBesideThePlugin()
        {
            var loader = new AssemblyLoader { ReferenceSearchPath = new[] { Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pair-search") } };

            var plugin = loader.LoadAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "pair", "PluginPair.dll"));

            // The expected text names both the search path and the plugin's own folder, showing
            // that both references were resolved.
            Assert.Equal("searched,beside", plugin.GetType("PluginPair.Pair").GetMethod("Names").Invoke(null, null));
        }

        [Fact]
        public void GetApiList_MissingFolder_ListsNothing()
        {
            // A folder that does not exist yields an empty list rather than an exception.
            var list = CustomApiListHelper.GetApiList(new List<string> { Path.Combine(_plugins, "missing") });

            Assert.Empty(list.Types);
        }

        [Fact]
        public void CustomApiInfo_Texts()
        {
            var hourly = new SchedulaInfo { IsValid = true, StartWhenServerStart = true, Interval = TimeSpan.FromHours(1) };
            var daily = new SchedulaInfo { IsValid = true, StartWhen = new TimeSpan(8, 15, 0), Interval = TimeSpan.FromDays(1) };
            // bad has a valid-looking interval, but IsValid is left at false, so only the error
            // text is produced.
            var bad = new SchedulaInfo { StartWhenServerStart = true, Interval = TimeSpan.FromHours(1) };

            Assert.Equal(string.Format(Resources.CustomApi_ScheduleApi_StringFormat, "hourly", Resources.CustomApi_ScheduleApi_StartWhenServerStart, "01:00:00"), new CustomApiInfo("orderapi", "hourly", hourly).GetSchedulaCustomApiString());
            Assert.Equal(string.Format(Resources.CustomApi_ScheduleApi_StringFormat, "daily", "08:15:00", "1.00:00:00"), new CustomApiInfo("orderapi", "daily", daily).GetSchedulaCustomApiString());
            Assert.Equal(string.Format(Resources.CustomApi_ScheduleApi_ErrorInterval, "bad"), new CustomApiInfo("orderapi", "bad", bad).GetSchedulaCustomApiString());
            Assert.Equal("http://" + Resources.CustomWebApiPanelViewModel_InitApiUrl_DomainUrl + "/customapi/orderapi/list", new CustomApiInfo("orderapi", "list").GetCustomApiString());
        }
    }
}
