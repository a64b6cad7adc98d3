/*
 * Checks the global and load-balancing configuration managers against files on disk. Each test
 * points the current directory at a fresh folder two levels below _root and clears both cached
 * configurations, so the first read of Config or LoadBalancingConfig loads, or creates, files
 * under _root/ForguncySites/ForguncyServer. Dispose puts back the directory, the culture and the
 * empty caches, so no test sees another's state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CommonUtilities.Configuration;
using Forguncy.Properties;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Current directory, thread culture and the static caches are shared by the whole process; the
    /// collection keeps these tests from running in parallel with others in it.
    /// </summary>
    [Collection(ProcessStateCollection.Name)]
    public class ConfigurationTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDirectory = Environment.CurrentDirectory;
        private readonly CultureInfo _oldCulture = Thread.CurrentThread.CurrentCulture;

        public ConfigurationTests()
        {
            // The working folder sits at _root/a/b, so the server folder resolves to
            // _root/ForguncySites/ForguncyServer, which ServerFolder expects.
            Directory.CreateDirectory(Path.Combine(_root, "a", "b"));
            Environment.CurrentDirectory = Path.Combine(_root, "a", "b");
            // Invariant culture makes number formatting predictable; one test switches to de-DE on
            // purpose.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            // Clearing the caches forces the next read to load from this test's folder rather than
            // keep a configuration from an earlier test.
            GlobalConfigurationManager.Config = null;
            LoadBalancingConfigurationManager.LoadBalancingConfig = null;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _oldDirectory;
            Thread.CurrentThread.CurrentCulture = _oldCulture;
            GlobalConfigurationManager.Config = null;
            LoadBalancingConfigurationManager.LoadBalancingConfig = null;
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// The folder the managers derive from the current directory: two levels up, then
        /// ForguncySites/ForguncyServer.
        /// </summary>
        private string ServerFolder => Path.Combine(_root, "ForguncySites", "ForguncyServer");

        [Fact]
        public void GlobalConfigIsSavedWithCommentsAndAppSettingsFallBackToGlobal()
        {
            // With no file present, reading Config creates a default configuration and writes
            // GlobalConfig.xml with the resource texts as XML comments, which the next lines look
            // for.
            Assert.Equal(string.Empty, GlobalConfigurationManager.Config.AppRootPath);
            var text = File.ReadAllText(Path.Combine(ServerFolder, "GlobalConfig.xml"));
            Assert.Contains("<!--" + Resources.GlobalConfiguration_Comments_Global1 + "-->", text);
            Assert.Contains("<!--" + Resources.GlobalConfiguration_Comments_LinuxAppRootPath + "-->", text);

            GlobalConfigurationManager.SetAppConfig("XFrameOptions", "DENY");
            GlobalConfigurationManager.SetAppConfig("DomainName", "sales.test", "Sales");
            GlobalConfigurationManager.SetAppConfig("CookieKey", "k2", "Sales");
            // Clearing the cache makes the following reads come from the saved file, so the
            // assertions check what was persisted, not what is in memory.
            GlobalConfigurationManager.Config = null;

            Assert.Equal("DENY", GlobalConfigurationManager.GetAppConfig("XFrameOptions"));
            // App values come from the matching Apps entry; a property not set for the app, or an
            // unknown app name, falls back to the global value, and an unknown property gives
            // null.
            Assert.Equal("sales.test", GlobalConfigurationManager.GetAppConfig("DomainName", "Sales"));
            Assert.Equal("k2", GlobalConfigurationManager.GetAppConfig("CookieKey", "Sales"));
            Assert.Equal("DENY", GlobalConfigurationManager.GetAppConfig("XFrameOptions", "Sales"));
            Assert.Equal("DENY", GlobalConfigurationManager.GetAppConfig("XFrameOptions", "NoSuchApp"));
            Assert.Null(GlobalConfigurationManager.GetAppConfig("NoSuchProperty"));
            // Setting a property for an app not yet present adds one Apps entry, and setting a
            // second property for it reuses that entry.
            Assert.Single(GlobalConfigurationManager.Config.Apps, app => app.AppName == "Sales");
        }

        [Fact]
        public void RefreshConfigReadsTheFileAndKeepsTheCachedConfigWhenItIsBroken()
        {
            var path = Path.Combine(ServerFolder, "GlobalConfig.xml");
            GlobalConfigurationManager.SetAppConfig("DefaultApp", "First");
            // Editing the file behind the manager shows that RefreshConfig reloads from disk.
            File.WriteAllText(path, File.ReadAllText(path).Replace(">First<", ">Second<"));
            GlobalConfigurationManager.RefreshConfig();
            Assert.Equal("Second", GlobalConfigurationManager.Config.DefaultApp);

            // Truncated XML cannot be parsed; RefreshConfig then keeps the cached configuration
            // rather than throwing or clearing it.
            File.WriteAllText(path, "<GlobalConfiguration><DefaultApp>");
            GlobalConfigurationManager.RefreshConfig();
            Assert.Equal("Second", GlobalConfigurationManager.Config.DefaultApp);
        }

        [Fact]
        public void AppRootFolderDefaultsToServerFolderAndMustExistWhenSet()
        {
            // With AppRootPath empty, the root folder is the server folder.
            Assert.Equal(ServerFolder, GlobalConfigurationManager.GetAppRootFolder());

            GlobalConfigurationManager.Config.AppRootPath = _root;
            Assert.Equal(_root, GlobalConfigurationManager.GetAppRootFolder());

            GlobalConfigurationManager.Config.AppRootPath = Path.Combine(_root, "missing");
            // A set AppRootPath whose folder does not exist makes GetAppRootFolder throw
            // DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => GlobalConfigurationManager.GetAppRootFolder());
        }

        [Fact]
        public void GetCommentsGivesTheResourceTexts()
        {
            // GetComments returns an object whose properties hold the resource texts; backupFolder
            // is read by reflection because the object's type is not named here.
            var comments = GlobalConfigurationManager.GetComments();
            var value = comments.GetType().GetProperty("backupFolder").GetValue(comments);
            Assert.Equal(Resources.GlobalConfiguration_Comments_ScheduleBackupFolder, value);
        }

        [Fact]
        public void AppAndUserServiceSettingsRoundTripThroughTheFile()
        {
            var app = new AppConfiguration("Sales")
            {
                CookieKey = "ck",
                CookieSecurityKey = "csk",
                DomainName = "d.test",
                AutoBackUpPath = "/bk",
                XFrameOptions = "DENY",
                AllowUrlReferrer = "r.test",
                ServerCommandLogLevel = 3
            };
            var userService = new UserServiceConfiguration
            {
                DBFolder = "/db",
                AutoCacheWindowsDomainUsers = false,
                ShouldSyncWindowsUsers = true,
                SyncWindowsUsersToDbIntervalOfHours = 1.5,
                SyncWindowsDomainUsersStartTime = new TimeSpan(2, 5, 0),
                LatestSyncWindowsUsersDateTimeString = "sync",
                ConcurrencyLogPath = "/log",
                IsScheduleBackupEnabled = true,
                ScheduleBackupFolder = "/sb",
                ScheduleBackupIntervalDay = 3,
                ScheduleBackupMaxCount = 9,
                ScheduleBackupTimeOfDay = new TimeSpan(23, 59, 58),
                ScheduleBackupLatestSuccessDateTime = new DateTime(2024, 3, 5, 6, 7, 8),
                XFrameOptions = "SAMEORIGIN",
                AllowUrlReferrer = "u.test",
                DomainName = "us.test",
                EnableUserServiceSSL = true
            };
            // Apps and UserService are set as whole objects through the same SetAppConfig used for
            // single values.
            GlobalConfigurationManager.SetAppConfig("Apps", new List<AppConfiguration> { app });
            GlobalConfigurationManager.SetAppConfig("UserService", userService);
            GlobalConfigurationManager.Config = null;

            var readApp = GlobalConfigurationManager.Config.Apps.Single();
            Assert.Equal(
                new object[] { "Sales", "ck", "csk", "d.test", "/bk", "DENY", "r.test", 3 },
                new object[] { readApp.AppName, readApp.CookieKey, readApp.CookieSecurityKey, readApp.DomainName, readApp.AutoBackUpPath, readApp.XFrameOptions, readApp.AllowUrlReferrer, readApp.ServerCommandLogLevel });
            var read = GlobalConfigurationManager.Config.UserService;
            // Fractional hours, TimeSpans with seconds and a full DateTime come back exactly;
            // ScheduleBackupIntervalDay comes back as a short, so the expected 3 is cast to match.
            Assert.Equal(
                new object[] { "/db", false, true, 1.5, userService.SyncWindowsDomainUsersStartTime, "sync", "/log", true, "/sb", (short)3, 9, userService.ScheduleBackupTimeOfDay, userService.ScheduleBackupLatestSuccessDateTime, "SAMEORIGIN", "u.test", "us.test", true },
                new object[] { read.DBFolder, read.AutoCacheWindowsDomainUsers, read.ShouldSyncWindowsUsers, read.SyncWindowsUsersToDbIntervalOfHours, read.SyncWindowsDomainUsersStartTime, read.LatestSyncWindowsUsersDateTimeString, read.ConcurrencyLogPath, read.IsScheduleBackupEnabled, read.ScheduleBackupFolder, read.ScheduleBackupIntervalDay, read.ScheduleBackupMaxCount, read.ScheduleBackupTimeOfDay, read.ScheduleBackupLatestSuccessDateTime, read.XFrameOptions, read.AllowUrlReferrer, read.DomainName, read.EnableUserServiceSSL });
        }

        [Fact]
        public void UnknownElementsAndBadNumbersKeepDefaults()
        {
            Directory.CreateDirectory(ServerFolder);
            // The file mixes unknown elements, text where numbers belong, empty elements and
            // out-of-range values; loading has to skip each bad value and still read the good ones
            // after it.
            File.WriteAllText(Path.Combine(ServerFolder, "GlobalConfig.xml"),
                "<GlobalConfiguration><AutoDisconnectTimeout>x</AutoDisconnectTimeout><Extra>e</Extra><DefaultApp>Main</DefaultApp>"
                + "<Apps><AppConfiguration AppName=\"A\"><ServerCommandLogLevel>x</ServerCommandLogLevel><Other>o</Other>"
                + "<ReverseProxyPath>/p</ReverseProxyPath><CookieKey></CookieKey></AppConfiguration></Apps>"
                + "<UserService><AutoCacheWindowsDomainUsers></AutoCacheWindowsDomainUsers><ScheduleBackupIntervalDay>99999</ScheduleBackupIntervalDay>"
                + "<ScheduleBackupMaxCount>n</ScheduleBackupMaxCount><ScheduleBackupTimeOfDay>25:00</ScheduleBackupTimeOfDay>"
                + "<SyncWindowsUsersToDbIntervalOfHours>h</SyncWindowsUsersToDbIntervalOfHours>"
                + "<SyncWindowsDomainUsersStartTime>t</SyncWindowsDomainUsersStartTime></UserService></GlobalConfiguration>");

            var config = GlobalConfigurationManager.Config;
            var defaults = new UserServiceConfiguration();
            // "x" for AutoDisconnectTimeout leaves 0, and the unknown Extra element does not stop
            // DefaultApp, later in the file, from being read.
            Assert.Equal(0, config.AutoDisconnectTimeout);
            Assert.Equal("Main", config.DefaultApp);
            var app = config.Apps.Single();
            // "x" for ServerCommandLogLevel keeps 1, ReverseProxyPath after the unknown Other
            // element is still read, and an empty CookieKey reads as an empty string, not null.
            Assert.Equal(new object[] { "A", 1, "/p", string.Empty }, new object[] { app.AppName, app.ServerCommandLogLevel, app.ReverseProxyPath, app.CookieKey });
            var us = config.UserService;
            // An empty boolean element leaves the nullable AutoCacheWindowsDomainUsers unset.
            Assert.Null(us.AutoCacheWindowsDomainUsers);
            // 99999 for the interval, "n" for the count and 25:00 for the time of day are each
            // rejected, so all three keep the values a new UserServiceConfiguration has.
            Assert.Equal(defaults.ScheduleBackupIntervalDay, us.ScheduleBackupIntervalDay);
            Assert.Equal(defaults.ScheduleBackupMaxCount, us.ScheduleBackupMaxCount);
            Assert.Equal(defaults.ScheduleBackupTimeOfDay, us.ScheduleBackupTimeOfDay);
            // Text that is not a number gives 24 hours, and a start time that does not parse gives
            // TimeSpan.Zero.
            Assert.Equal(24, us.SyncWindowsUsersToDbIntervalOfHours);
            Assert.Equal(TimeSpan.Zero, us.SyncWindowsDomainUsersStartTime);
        }

        [Fact]
        public void FractionalSyncIntervalIsReadTheSameUnderACommaDecimalCulture()
        {
            Directory.CreateDirectory(ServerFolder);
            File.WriteAllText(Path.Combine(ServerFolder, "GlobalConfig.xml"),
                "<GlobalConfiguration><UserService><SyncWindowsUsersToDbIntervalOfHours>1.5</SyncWindowsUsersToDbIntervalOfHours></UserService></GlobalConfiguration>");
            // Under de-DE the decimal separator is a comma; reading "1.5" as 1.5 shows the file's
            // numbers are parsed without regard to the thread culture.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");

            Assert.Equal(1.5, GlobalConfigurationManager.Config.UserService.SyncWindowsUsersToDbIntervalOfHours);
        }

        [Fact]
        public void LoadBalancingConfigIsSavedAndReadBack()
        {
            var config = LoadBalancingConfigurationManager.LoadBalancingConfig;
            var path = Path.Combine(ServerFolder, "LoadBalancingConfig.xml");
            // The first read creates LoadBalancingConfig.xml with comments; load balancing starts
            // off and scheduled tasks start set to run once.
            Assert.Contains("<!--" + Resources.GlobalConfiguration_Comments_EnableLoadBalancing + "-->", File.ReadAllText(path));
            Assert.False(config.EnableLoadBalancing);
            Assert.True(config.ExecuteScheduleTaskOnceWhenLoadBalancing);

            config.EnableLoadBalancing = true;
            config.ExecuteScheduleTaskOnceWhenLoadBalancing = false;
            config.LoadBalancingShareStoragePath = "/share";
            config.LoadBalancingSqlTypeString = "MySQL";
            config.LoadBalancingSqlConnectionString = "Server=db";
            config.LoadBalancingRedisServer = "redis.test:6380";
            config.LoadBalancingRedisPassword = "pw";
            config.LocalAppRootCacheFolder = "/cache";
            // SaveLoadBalancingConfig writes the cached object; clearing the cache then forces a
            // fresh read, so NotSame shows the values came from disk.
            LoadBalancingConfigurationManager.SaveLoadBalancingConfig();
            LoadBalancingConfigurationManager.LoadBalancingConfig = null;

            var read = LoadBalancingConfigurationManager.LoadBalancingConfig;
            Assert.NotSame(config, read);
            Assert.Equal(
                new object[] { true, false, "/share", "MySQL", "Server=db", "redis.test:6380", "pw", "/cache" },
                new object[] { read.EnableLoadBalancing, read.ExecuteScheduleTaskOnceWhenLoadBalancing, read.LoadBalancingShareStoragePath, read.LoadBalancingSqlTypeString, read.LoadBalancingSqlConnectionString, read.LoadBalancingRedisServer, read.LoadBalancingRedisPassword, read.LocalAppRootCacheFolder });
            // The text "MySQL" maps to mysql, so the SQL type is matched without regard to case.
            Assert.Equal(UserServiceExternalSqlType.mysql, LoadBalancingConfigurationManager.UserServiceExternalSqlType);
            Assert.Equal("/cache", LoadBalancingConfigurationManager.LocalAppRootCacheFolder);

            // Without arguments the Redis options come from the configuration: "host:port" becomes
            // a DnsEndPoint with that host and port, and the password is passed through.
            var options = LoadBalancingConfigurationManager.GetRedisConfigurationOptions();
            Assert.Equal("pw", options.Password);
            var endPoint = (DnsEndPoint)options.EndPoints.Single();
            Assert.Equal(("redis.test", 6380), (endPoint.Host, endPoint.Port));
            options = LoadBalancingConfigurationManager.GetRedisConfigurationOptions("127.0.0.1:7000", "");
            Assert.Equal("", options.Password);
            Assert.Equal("127.0.0.1:7000", options.EndPoints.Single().ToString());
        }

        [Fact]
        public void BadLoadBalancingValuesKeepDefaultsAndABrokenFileKeepsTheCache()
        {
            var path = Path.Combine(ServerFolder, "LoadBalancingConfig.xml");
            Directory.CreateDirectory(ServerFolder);
            // "yes" and "1" are not taken as booleans, so both keep their defaults, and the
            // unknown SQL type "oracle" gives undefined.
            File.WriteAllText(path, "<LoadBalancingConfiguration><EnableLoadBalancing>yes</EnableLoadBalancing>"
                + "<ExecuteScheduleTaskOnceWhenLoadBalancing>1</ExecuteScheduleTaskOnceWhenLoadBalancing>"
                + "<LoadBalancingSqlTypeString>oracle</LoadBalancingSqlTypeString></LoadBalancingConfiguration>");
            var config = LoadBalancingConfigurationManager.LoadBalancingConfig;
            Assert.False(config.EnableLoadBalancing);
            Assert.True(config.ExecuteScheduleTaskOnceWhenLoadBalancing);
            Assert.Equal(UserServiceExternalSqlType.undefined, LoadBalancingConfigurationManager.UserServiceExternalSqlType);
            // With no LocalAppRootCacheFolder set, the cache folder is ForguncyServerLBCache
            // beside the server folder, and it exists once it has been read.
            Assert.Equal(Path.Combine(_root, "ForguncySites", "ForguncyServerLBCache"), LoadBalancingConfigurationManager.LocalAppRootCacheFolder);
            Assert.True(Directory.Exists(LoadBalancingConfigurationManager.LocalAppRootCacheFolder));

            File.WriteAllText(path, "<LoadBalancingConfiguration>");
            // Refreshing from a broken file keeps the very same cached object.
            LoadBalancingConfigurationManager.RefreshLoadBalancingConfig();
            Assert.Same(config, LoadBalancingConfigurationManager.LoadBalancingConfig);
            // Upper-case "SQLSERVER" parses too, again regardless of case.
            Assert.Equal(UserServiceExternalSqlType.sqlserver, GlobalConfigurationManager.ParseUserServiceExternalSqlType("SQLSERVER"));
        }

        [Fact]
        public void SharedStoragePathsLieUnderTheSharePath()
        {
            var share = Path.Combine(_root, "share");
            // Assigning the cache directly means no file is read; the remote paths below are built
            // from this share path.
            LoadBalancingConfigurationManager.LoadBalancingConfig = new LoadBalancingConfiguration { LoadBalancingShareStoragePath = share };
            var configFolder = LoadBalancingConfigurationManager.RemoteConfigPath.Value;
            var zip = LoadBalancingConfigurationManager.RemoteSecurityProviderZip.Value;

            // The config folder path ends with a directory separator and exists once read; for the
            // zip only its parent folder is created, and no folder is made at the zip's own path.
            Assert.Equal(Path.Combine(share, "UserService", "Config") + Path.DirectorySeparatorChar, configFolder);
            Assert.True(Directory.Exists(configFolder));
            Assert.Equal(Path.Combine(share, "UserService", "SecurityProvider", "SecurityProvider.zip"), zip);
            Assert.True(Directory.Exists(Path.GetDirectoryName(zip)));
            Assert.False(Directory.Exists(zip));
            // The data-operation log path lies under the share path as well.
            Assert.StartsWith(share, LoadBalancingConfigurationManager.DefaultDataOperationLogPath.Value);
        }
    }
}
