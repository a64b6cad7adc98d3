/*
 * Loads, caches and saves the load-balancing settings kept in LoadBalancingConfig.xml under the
 * common documents folder. From those settings it derives shared-storage paths, a local cache
 * folder and Redis connection options. The LoadBalancingConfig getter is the entry point: it
 * returns the cached object, otherwise reads the file, otherwise creates defaults and writes them
 * out when no file exists. The Lazy path fields and UseLoadBalancing read the configuration on
 * first access and keep that value for the rest of the process. LoadBalancingConfiguration reads
 * and writes its own XML element by element through IXmlSerializable.
 */
using Forguncy.Common;
using StackExchange.Redis;
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using Forguncy.Properties;

namespace CommonUtilities.Configuration
{
    public static class LoadBalancingConfigurationManager
    {
        private const string LoadBalancingConfigFileName = "LoadBalancingConfig.xml";

        /// <summary>
        /// Each Lazy path below is combined from LoadBalancingShareStoragePath on its first .Value
        /// and then cached. That first read also creates the folder through EnsureFolderExist. If
        /// the share path is still null at that moment, Path.Combine throws, and the default Lazy
        /// mode caches and rethrows that exception on later reads.
        /// </summary>
        public static readonly Lazy<string> RemoteConfigPath = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}Config{Path.DirectorySeparatorChar}"));
        });

        /// <summary>
        /// 共享路径下压缩加密包的完整路径
        /// </summary>
        public static readonly Lazy<string> RemoteSecurityProviderZip = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}SecurityProvider{Path.DirectorySeparatorChar}SecurityProvider.zip"));
        });

        /// <summary>
        /// 共享路径下安全性设置的完整路径
        /// </summary>
        public static readonly Lazy<string> RemoteSecurityProviderSetting = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}SecurityProvider{Path.DirectorySeparatorChar}SecurityProviderSetting.json"));
        });

        public static readonly Lazy<string> RemoteSecurityProviderCustomSettingFolder = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}SecurityProvider{Path.DirectorySeparatorChar}CustomSetttings{Path.DirectorySeparatorChar}"));
        });

        /// <summary>
        /// 共享路径下数据操作日志的路径
        /// </summary>
        public static readonly Lazy<string> DefaultDataOperationLogPath = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}log{Path.DirectorySeparatorChar}DataOperationLog{Path.DirectorySeparatorChar}"));
        });

        public static readonly Lazy<string> DefaultForguncyConcurrencyAccessLogPath = new Lazy<string>(() =>
        {
            return EnsureFolderExist(Path.Combine(LoadBalancingConfig.LoadBalancingShareStoragePath,
                $"UserService{Path.DirectorySeparatorChar}log{Path.DirectorySeparatorChar}ForguncyConcurrencyAccessLog{Path.DirectorySeparatorChar}"));
        });

        /// <summary>
        /// Uses the presence of an extension to tell a file path from a folder path. A path ending
        /// in a separator has no extension, so that folder is created. ".../SecurityProvider.zip"
        /// has one, so ".../SecurityProvider.zip/.." (the SecurityProvider folder) is created
        /// instead. A folder name containing a dot is handled as a file. The path is returned
        /// unchanged.
        /// </summary>
        private static string EnsureFolderExist(string path)
        {
            if (!Path.HasExtension(path))
            {
                FileUtilities.EnsureExistFolder(path);
            }
            else
            {
                // 如果 path 是文件路径，那么确保父文件夹存在
                FileUtilities.EnsureExistFolder(Path.Combine(path, ".."));
            }

            return path;
        }

        /// <summary>
        /// Recomputed on every access, and the ForguncyServer folder is created whenever it is
        /// missing.
        /// </summary>
        private static string LoadBalancingConfigPath
        {
            get
            {
                //放到公共文档下
                var appRootFolder = Path.Combine(GlobalConfigurationManager.GetCommonDocumentsFolder(), "ForguncyServer");
                if (!Directory.Exists(appRootFolder))
                {
                    Directory.CreateDirectory(appRootFolder);
                }

                return Path.Combine(appRootFolder, LoadBalancingConfigFileName);
            }
        }

        private static readonly XmlSerializer _loadBalancingConfigXmlSerializer =
            new XmlSerializer(typeof(LoadBalancingConfiguration));

        /// <summary>
        /// A null value means the file has not been loaded yet, or loading failed. The getter below
        /// uses this to decide whether to load, fall back to defaults, or both.
        /// </summary>
        private static LoadBalancingConfiguration _loadBalancingConfiguration = null;

        public static LoadBalancingConfiguration LoadBalancingConfig
        {
            get
            {
                if (_loadBalancingConfiguration != null)
                {
                    return _loadBalancingConfiguration;
                }

                // RefreshLoadBalancingConfig logs and swallows read errors. A corrupt or
                // unreadable file therefore leaves the cache null, and execution falls through to
                // the defaults below.
                if (File.Exists(LoadBalancingConfigPath))
                {
                    RefreshLoadBalancingConfig();
                }

                if (_loadBalancingConfiguration != null)
                {
                    return _loadBalancingConfiguration;
                }

                // The cache is assigned before SaveLoadBalancingConfig runs. Save reads
                // LoadBalancingConfig, and without this assignment that read would come back into
                // this getter and try to save again. Defaults are written only when no file
                // exists, so an existing file that failed to parse is not overwritten.
                _loadBalancingConfiguration = new LoadBalancingConfiguration();
                if (File.Exists(LoadBalancingConfigPath) == false)
                {
                    SaveLoadBalancingConfig();
                }

                return _loadBalancingConfiguration;
            }
            // Replaces the cached object in memory only. SaveLoadBalancingConfig must be called to
            // write it to disk.
            set => _loadBalancingConfiguration = value;
        }

        /// <summary>
        /// Read only by InternalUseLoadBalancing, so it must be set before UseLoadBalancing is
        /// first read.
        /// </summary>
        public static bool RunAtLocal = false;

        static LoadBalancingConfigurationManager()
        {
        }

        public static string LocalAppRootCacheFolder
        {
            get
            {
                // A configured folder is returned as is, without creating it. Otherwise the
                // default folder is used, and that one is created on every access.
                if (string.IsNullOrEmpty(LoadBalancingConfig.LocalAppRootCacheFolder))
                {
                    return DefaultLocalAppRootCacheFolder;
                }
                else
                {
                    return LoadBalancingConfig.LocalAppRootCacheFolder;
                }
            }
        }

        public static string DefaultLocalAppRootCacheFolder
        {
            get
            {
                if (string.IsNullOrEmpty(LoadBalancingConfig.LocalAppRootCacheFolder))
                {
                    return EnsureFolderExist(Path.Combine(
                        GlobalConfigurationManager.GetCommonDocumentsFolder(),
                        "ForguncyServerLBCache"));
                }
                else
                {
                    return LoadBalancingConfig.LocalAppRootCacheFolder;
                }
            }
        }

        public static UserServiceExternalSqlType UserServiceExternalSqlType
        {
            get
            {
                return GlobalConfigurationManager.ParseUserServiceExternalSqlType(LoadBalancingConfig.LoadBalancingSqlTypeString);
            }
        }

        /// <summary>
        /// Opens the file read-only with FileShare.ReadWrite, so the read still works while another
        /// process has it open for writing. On any exception the error is traced and the previous
        /// cached value stays. If the root does not deserialize to LoadBalancingConfiguration, the
        /// as cast stores null.
        /// </summary>
        public static void RefreshLoadBalancingConfig()
        {
            try
            {
                if (!File.Exists(LoadBalancingConfigPath))
                {
                    return;
                }

                using (FileStream fileStream = new FileStream(LoadBalancingConfigPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings()))
                    {
                        _loadBalancingConfiguration = _loadBalancingConfigXmlSerializer.Deserialize(xmlReader) as LoadBalancingConfiguration;
                    }
                }
            }
            catch (Exception e)
            {
                TraceHelper.TraceException(e, null, nameof(RefreshLoadBalancingConfig));
            }
        }

        /// <summary>
        /// An empty or null path means the standard config file. FileMode.Create truncates any
        /// existing file. The two resource comments go above the root element, and the body is then
        /// written by LoadBalancingConfiguration.WriteXml.
        /// </summary>
        public static void SaveLoadBalancingConfig(string path = "")
        {
            if (string.IsNullOrEmpty(path))
            {
                path = LoadBalancingConfigPath;
            }

            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write))
            using (XmlWriter xmlWriter = XmlWriter.Create(fileStream,
                       new XmlWriterSettings { Indent = true }))
            {
                xmlWriter.WriteComment(Resources.GlobalConfiguration_Comments_Global1);
                xmlWriter.WriteComment(Resources.GlobalConfiguration_Comments_Global2);
                _loadBalancingConfigXmlSerializer.Serialize(xmlWriter, LoadBalancingConfig);
            }
        }

        public static bool UseLoadBalancing => InternalUseLoadBalancing.Value;

        /// <summary>
        /// Evaluated once per process. The result is false when RunAtLocal is set, or when the
        /// current process is named "Forguncy" (case-insensitive, current culture). Otherwise it
        /// takes EnableLoadBalancing from the configuration.
        /// </summary>
        private static readonly Lazy<bool> InternalUseLoadBalancing = new Lazy<bool>(() =>
        {
            return RunAtLocal ? false : string.Equals(Process.GetCurrentProcess().ProcessName, "Forguncy", StringComparison.CurrentCultureIgnoreCase) ? false : LoadBalancingConfig.EnableLoadBalancing;
        });

        /// <summary>
        /// Explicit arguments take precedence over the stored Redis server and password. KeepAlive
        /// is 300 seconds and ConnectTimeout is 3000 ms. With AbortOnConnectFail set to false,
        /// StackExchange.Redis keeps retrying in the background instead of failing when the first
        /// connect does not succeed. Database 0 is the default, and admin commands are allowed.
        /// </summary>
        public static ConfigurationOptions GetRedisConfigurationOptions(string redisServer = null, string redisPassword = null)
        {
            var options = new ConfigurationOptions
            {
                KeepAlive = 60 * 5,
                Password = redisPassword ?? LoadBalancingConfig.LoadBalancingRedisPassword,
                DefaultDatabase = 0,
                AbortOnConnectFail = false,
                AllowAdmin = true,
                Ssl = false,
                ConnectTimeout = 3000
            };
            options.EndPoints.Add(redisServer ?? LoadBalancingConfig.LoadBalancingRedisServer);
            return options;
        }
    }




    /// <summary>
    /// Stands in for the XML root element. The initializer defaults (load balancing off, scheduled
    /// tasks run once) remain whenever an element is missing or cannot be parsed.
    /// </summary>
    public class LoadBalancingConfiguration : System.Xml.Serialization.IXmlSerializable
    {
        public bool EnableLoadBalancing { get; set; } = false;

        /// <summary>
        /// 共享存储
        /// </summary>
        public string LoadBalancingShareStoragePath { get; set; }

        /// <summary>
        /// 外部数据库类型
        /// </summary>
        public string LoadBalancingSqlTypeString { get; set; }

        /// <summary>
        /// 外部数据库连接字符串
        /// </summary>
        public string LoadBalancingSqlConnectionString { get; set; }

        /// <summary>
        /// 负载均衡服务器
        /// </summary>
        public string LoadBalancingRedisServer { get; set; }

        /// <summary>
        /// 负载均衡Redis密码
        /// </summary>
        public string LoadBalancingRedisPassword { get; set; }

        /// <summary>
        /// 本地应用程序缓存的跟文件夹
        /// </summary>
        public string LocalAppRootCacheFolder { get; set; }

        public bool ExecuteScheduleTaskOnceWhenLoadBalancing { get; set; } = true;


        #region IXmlSerializable Members

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Starts positioned on the root element and remembers the last element that opened. Each
        /// text node is assigned to the property whose name matches that element, and reading stops
        /// at the root's own end tag. Matching uses the local name only. Unknown elements are
        /// skipped, and an element with no text leaves its property unchanged.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
            var localName = reader.LocalName;
            var lastStartNodeName = localName;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    lastStartNodeName = reader.LocalName;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    switch (lastStartNodeName)
                    {
                        case nameof(EnableLoadBalancing):
                            // In this position, continue moves on to the next reader.Read. A value
                            // such as "yes" is therefore dropped and the default stays.
                            if (!bool.TryParse(reader.Value, out bool enableLoadBalancing))
                            {
                                // 如果值不是布尔类型，忽略
                                continue;
                            }
                            EnableLoadBalancing = enableLoadBalancing;
                            break;
                        case nameof(ExecuteScheduleTaskOnceWhenLoadBalancing):
                            if (!bool.TryParse(reader.Value, out bool execuOnceWhenLB))
                            {
                                // 如果值不是布尔类型，忽略
                                continue;
                            }
                            ExecuteScheduleTaskOnceWhenLoadBalancing = execuOnceWhenLB;
                            break;
                        case nameof(LoadBalancingRedisServer):
                            LoadBalancingRedisServer = reader.Value;
                            break;
                        case nameof(LoadBalancingRedisPassword):
                            LoadBalancingRedisPassword = reader.Value;
                            break;
                        case nameof(LoadBalancingShareStoragePath):
                            LoadBalancingShareStoragePath = reader.Value;
                            break;
                        case nameof(LoadBalancingSqlTypeString):
                            LoadBalancingSqlTypeString = reader.Value;
                            break;
                        case nameof(LoadBalancingSqlConnectionString):
                            LoadBalancingSqlConnectionString = reader.Value;
                            break;
                        case nameof(LocalAppRootCacheFolder):
                            LocalAppRootCacheFolder = reader.Value;
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement && reader.LocalName == localName)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Each element is preceded by a localized comment, and element names equal property names,
        /// which matches the case labels in ReadXml. Because ReadXml matches by name, the order
        /// written here does not affect reading.
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteComment(Resources.GlobalConfiguration_Comments_EnableLoadBalancing);
            writer.WriteElement(nameof(EnableLoadBalancing), EnableLoadBalancing);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ExecuteScheduleTaskOnceWhenLoadBalancing);
            writer.WriteElement(nameof(ExecuteScheduleTaskOnceWhenLoadBalancing), ExecuteScheduleTaskOnceWhenLoadBalancing);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_LoadBalancingShareStoragePath);
            writer.WriteElement(nameof(LoadBalancingShareStoragePath), LoadBalancingShareStoragePath);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_LoadBalancingRedisServer);
            writer.WriteElement(nameof(LoadBalancingRedisServer), LoadBalancingRedisServer);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_LoadBalancingRedisPassword);
            writer.WriteElement(nameof(LoadBalancingRedisPassword), LoadBalancingRedisPassword);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_LoadBalancingSqlTypeString);
            writer.WriteElement(nameof(LoadBalancingSqlTypeString), LoadBalancingSqlTypeString);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_LoadBalancingSqlConnectionString);
            writer.WriteElement(nameof(LoadBalancingSqlConnectionString), LoadBalancingSqlConnectionString);

            writer.WriteComment(Resources.LoadBalancingConfiguration_Comments_LocalAppRootCacheFolder);
            writer.WriteElement(nameof(LocalAppRootCacheFolder), LocalAppRootCacheFolder);
        }
        #endregion
    }


}
