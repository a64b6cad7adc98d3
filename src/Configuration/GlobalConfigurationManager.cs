using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Xml;
using CommonUtilities.Configuration;
using Forguncy.Properties;
using System.Reflection;

namespace CommonUtilities.Configuration
{
    /// <summary>
    /// Keeps one cached GlobalConfiguration per process, loaded from GlobalConfig.xml.
    /// </summary>
    public static class GlobalConfigurationManager
    {
        #region CommonFolder

        public static string DefaultAppRootFolder
        {
            get
            {
                return Path.Combine(GetCommonDocumentsFolder(), "ForguncyServer");
            }
        }

        private const string _configFileName = "GlobalConfig.xml";

        /// <summary>
        /// On Unix the folder is ForguncySites under the grandparent of the working directory, and
        /// it is created if absent. For example, /opt/x/app/bin gives /opt/x/ForguncySites.
        /// </summary>
        public static string GetCommonDocumentsFolder()
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // This depends on Environment.CurrentDirectory, not on where the executable lives.
                // With fewer than two parents, appFolder is null and the result is
                // "/ForguncySites".
                string appFolder = new DirectoryInfo(Environment.CurrentDirectory).Parent?.Parent?.FullName.TrimEnd(Path.DirectorySeparatorChar);
                string sitesfolder = appFolder + Path.DirectorySeparatorChar + "ForguncySites";
                if (!Directory.Exists(sitesfolder))
                {
                    Directory.CreateDirectory(sitesfolder);
                }
                return sitesfolder;
            }

            return Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);
        }

        #endregion

        #region GlobalConfig

        private static XmlSerializer _xmlSerializer = new XmlSerializer(typeof(GlobalConfiguration));

        private static GlobalConfiguration _config = null;

        public static string DefaultDataOperationLogPath => Path.GetTempPath();

        /// <summary>
        /// Reading this creates the default root folder as a side effect, even when the caller only
        /// checks whether the file exists.
        /// </summary>
        internal static string ConfigPath
        {
            get
            {
                if (!Directory.Exists(DefaultAppRootFolder))
                {
                    Directory.CreateDirectory(DefaultAppRootFolder);
                }

                return Path.Combine(DefaultAppRootFolder, _configFileName);
            }
        }

        /// <summary>
        /// Loads lazily. If the file is missing or unreadable, a default instance is used. The
        /// default is written only when no file exists, so a file that fails to parse is not
        /// overwritten.
        /// </summary>
        public static GlobalConfiguration Config
        {
            get
            {
                if (_config == null)
                {
                    if (File.Exists(ConfigPath))
                    {
                        RefreshConfig();
                    }
                    if (_config == null)
                    {
                        _config = new GlobalConfiguration();
                        if (!File.Exists(ConfigPath))
                        {
                            // _config is already set here, so the Config read inside SaveConfig
                            // does not come back to this branch.
                            SaveConfig();
                        }
                    }
                }
                return _config;
            }
            // Replaces the cached instance without writing it to disk.
            set
            {
                _config = value;
            }
        }

        public static object GetComments()
        {
            return new
            {
                domainName = Forguncy.Properties.Resources.GlobalConfiguration_Comments_AppConfiguration_DomainName,
                autobackupPath = Forguncy.Properties.Resources.GlobalConfiguration_Comments_AppConfiguration_AutoBackupPath,
                XFrameOptions = Forguncy.Properties.Resources.GlobalConfiguration_Comments_XFrameOptions,
                UrlReferrer = Forguncy.Properties.Resources.GlobalConfiguration_Comments_AllowUrlReferrer,
                dbFloder = Forguncy.Properties.Resources.GlobalConfiguration_Comments_UserService_DBFolder,
                backupIsEnable = Forguncy.Properties.Resources.GlobalConfiguration_Comments_IsScheduleBackupEnabled,
                backupFolder = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ScheduleBackupFolder,
                backupIntervalDay = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ScheduleBackupIntervalDay,
                backUpMaxcount = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ScheduleBackupMaxCount,
                backBegintime = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ScheduleBackupTimeOfDay,
                latestsuccesstime = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ScheduleBackupLatestSuccessDateTime,
                ServerManagerSSLEnabled = Forguncy.Properties.Resources.GlobalConfiguration_Comments_ServerManager_EnableSSL,
            };
        }

        /// <summary>
        /// Replaces the cache with the file's content. Any failure is traced and leaves the
        /// previous _config in place. FileShare.ReadWrite allows the read while another handle has
        /// the file open for writing.
        /// </summary>
        public static void RefreshConfig()
        {
            try
            {
                if (File.Exists(ConfigPath))
                {
                    using (var fileStream = new FileStream(ConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        using (XmlReader reader = XmlReader.Create(fileStream, new XmlReaderSettings()))
                        {
                            _config = _xmlSerializer.Deserialize(reader) as GlobalConfiguration;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex, null, nameof(RefreshConfig));
            }
        }

        /// <summary>
        /// A configured AppRootPath must exist, otherwise DirectoryNotFoundException is thrown. An
        /// empty or null value falls back to the default folder.
        /// </summary>
        public static string GetAppRootFolder()
        {
            string retVal = Config?.AppRootPath;
            if (!string.IsNullOrEmpty(retVal))
            {
                if (!Directory.Exists(retVal))
                {
                    throw new DirectoryNotFoundException();
                }

                return retVal;
            }

            return DefaultAppRootFolder;
        }

        /// <summary>
        /// A null or empty path means ConfigPath. FileMode.Create truncates an existing file. Two
        /// header comments come before the serialized root.
        /// </summary>
        internal static void SaveConfig(string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = ConfigPath;
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(fileStream, new XmlWriterSettings { Indent = true }))
                {
                    xmlWriter.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_Global1);
                    xmlWriter.WriteComment(Forguncy.Properties.Resources.GlobalConfiguration_Comments_Global2);
                    _xmlSerializer.Serialize(xmlWriter, Config);
                }
            }
        }

        /// <summary>
        /// Properties are found by exact, case-sensitive name, and an unknown name gives null. If
        /// the app's value counts as empty by IsEmpty, the global property of the same name is
        /// returned instead.
        /// </summary>
        public static object GetAppConfig(string propertyName, string appName = null)
        {
            if (string.IsNullOrEmpty(appName))
            {
                return Config.GetType().GetProperty(propertyName)?.GetValue(Config);
            }

            var appConfig = Config.Apps.FirstOrDefault(app => app.AppName == appName);
            var result = appConfig?.GetType().GetProperty(propertyName)?.GetValue(appConfig);
            if (result.IsEmpty())
            {
                return GetAppConfig(propertyName);
            }

            return result;
        }

        /// <summary>
        /// The config is reloaded from disk first so that edits made to the file since the last
        /// load are kept. Then one property is set and the whole config is saved. An unknown app
        /// name adds a new AppConfiguration.
        /// </summary>
        public static void SetAppConfig(string propertyName, object propertyValue, string appName = null)
        {
            RefreshConfig();

            if (string.IsNullOrEmpty(appName))
            {
                Config.GetType().GetProperty(propertyName)?.SetValue(Config, propertyValue);
            }
            else
            {
                var appConfig = Config.Apps.FirstOrDefault(app => app.AppName == appName);
                if (appConfig == null)
                {
                    appConfig = new AppConfiguration(appName);
                    appConfig.GetType().GetProperty(propertyName)?.SetValue(appConfig, propertyValue);

                    Config.Apps.Add(appConfig);
                }
                else
                {
                    appConfig.GetType().GetProperty(propertyName)?.SetValue(appConfig, propertyValue);
                }
            }

            SaveConfig();
        }

        #endregion

        /// <summary>
        /// "mysql" and "sqlserver" match in any case; anything else, null included, gives
        /// undefined.
        /// </summary>
        public static UserServiceExternalSqlType ParseUserServiceExternalSqlType(string sqlType)
        {
            if (string.Equals(sqlType, nameof(UserServiceExternalSqlType.mysql), StringComparison.OrdinalIgnoreCase))
            {
                return UserServiceExternalSqlType.mysql;
            }
            if (string.Equals(sqlType, nameof(UserServiceExternalSqlType.sqlserver), StringComparison.OrdinalIgnoreCase))
            {
                return UserServiceExternalSqlType.sqlserver;
            }
            return UserServiceExternalSqlType.undefined;
        }
    }
}
