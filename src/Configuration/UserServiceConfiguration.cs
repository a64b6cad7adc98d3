/*
 * Holds the user service settings and serializes them to and from XML: database folder, Windows
 * domain user sync, concurrency log path, scheduled backup, response header values, domain and the
 * SSL switch. WriteXml writes each property as a child element after a localized comment, using
 * the XmlWriterReaderExtensions helpers declared here. ReadXml reads the children back by element
 * name, parsing booleans, numbers, times and dates. Absent or unparsable values mostly leave the
 * constructor defaults in place. GetCustomClone copies every property into a fresh instance.
 */
using CommonUtilities;
using System;
using System.Globalization;
using System.Xml.Serialization;
using Forguncy.Properties;
using System.Xml;
using System.Xml.Schema;

namespace CommonUtilities.Configuration
{
    public class UserServiceConfiguration : IXmlSerializable
    {
        /// <summary>
        /// Schedule backup properties are seeded from ScheduleBackupOptions.GetDefault(), so XML
        /// lacking those elements still leaves backup values set. AutoCacheWindowsDomainUsers
        /// starts null, which WriteElement writes as an empty element and which reads back as null.
        /// </summary>
        public UserServiceConfiguration()
        {
            this.DBFolder = string.Empty;
            this.AutoCacheWindowsDomainUsers = null;
            var scheduleBackupOptions = ScheduleBackupOptions.GetDefault();
            this.ScheduleBackupFolder = scheduleBackupOptions.BackupFolder;
            this.ScheduleBackupIntervalDay = scheduleBackupOptions.RecurEvery;
            this.ScheduleBackupMaxCount = scheduleBackupOptions.MaxBackupCount;
            this.ScheduleBackupTimeOfDay = scheduleBackupOptions.BackupWhen;
            this.IsScheduleBackupEnabled = scheduleBackupOptions.IsEnabled;
            this.XFrameOptions = string.Empty;
            this.AllowUrlReferrer = string.Empty;
            this.DomainName = string.Empty;
            this.EnableUserServiceSSL = false;
        }

        /// <summary>
        /// TimeSpan custom format: hh is the hours component (0 to 23) and the escaped colons are
        /// literal, so 9 h 5 min writes as "09:05:00". Days are not part of the format, so 1 day 2
        /// hours writes as "02:00:00".
        /// </summary>
        private const string timeOfDayFormat = "hh\\:mm\\:ss";
        public string DBFolder
        {
            get;
            set;
        }

        /// <summary>
        /// Three states: null when the element is absent or empty, otherwise the boolean parsed
        /// from its text.
        /// </summary>
        public bool? AutoCacheWindowsDomainUsers
        {
            get;
            set;
        }

        /// <summary>
        /// 上次的域用户同步时间
        /// </summary>
        public string LatestSyncWindowsUsersDateTimeString
        {
            get;
            set;
        }
        public bool ShouldSyncWindowsUsers
        {
            get;
            set;
        }
        public TimeSpan SyncWindowsDomainUsersStartTime
        {
            get;
            set;
        }
        /// <summary>
        /// Starts at 24 hours.
        /// </summary>
        public double SyncWindowsUsersToDbIntervalOfHours { get; set; } = 24;

        public string ConcurrencyLogPath
        {
            get;
            set;
        }

        public bool IsScheduleBackupEnabled { get; set; }
        public string ScheduleBackupFolder { get; set; }

        public TimeSpan ScheduleBackupTimeOfDay { get; set; }

        public short ScheduleBackupIntervalDay { get; set; }
        public int ScheduleBackupMaxCount { get; set; }

        /// <summary>
        /// The constructor does not set this, so it starts at DateTime.MinValue. It is written with
        /// the resource date format and read back with DateTime.TryParse; unreadable text leaves
        /// the earlier value.
        /// </summary>
        public DateTime ScheduleBackupLatestSuccessDateTime { get; set; }

        public string XFrameOptions
        {
            get;
            set;
        }
        
        public string AllowUrlReferrer { get; set; }
		
        public string DomainName
        {
            get;
            set;
        }

        public bool EnableUserServiceSSL
        {
            get;
            set;
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // Reads no attributes; the reader must be on the start element whose matching end tag
            // stops the loop.
            string tagName = reader.LocalName;
            string currentElement = tagName;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    currentElement = reader.LocalName;
                }
                else if (reader.NodeType == XmlNodeType.Text)
                {
                    if (currentElement == null)
                    {
                        continue;
                    }
                    switch (currentElement)
                    {
                        case "DBFolder":
                            DBFolder = reader.Value;
                            break;
                        case "AutoCacheWindowsDomainUsers":
                            // XmlConvert.ToBoolean accepts "true", "false", "1" and "0" and throws
                            // FormatException on anything else, which propagates out of ReadXml.
                            if (string.IsNullOrEmpty(reader.Value))
                            {
                                AutoCacheWindowsDomainUsers = null;
                            }
                            else
                            {
                                AutoCacheWindowsDomainUsers = XmlConvert.ToBoolean(reader.Value);
                            }
                            break;
                        case "ShouldSyncWindowsUsers":
                            if (string.IsNullOrEmpty(reader.Value))
                            {
                                ShouldSyncWindowsUsers = false;
                            }
                            else
                            {
                                ShouldSyncWindowsUsers = XmlConvert.ToBoolean(reader.Value);
                            }
                            break;

                        case "SyncWindowsUsersToDbIntervalOfHours":
                            // Parsed with the invariant culture it is written with; unparsable text
                            // falls back to 24.
                            SyncWindowsUsersToDbIntervalOfHours = double.TryParse(reader.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var interval) ? interval : 24;
                            break;
                        case "SyncWindowsDomainUsersStartTime":
                            // Unlike ScheduleBackupTimeOfDay, bad text here resets the start time
                            // to TimeSpan.Zero instead of keeping the previous value; e.g. "abc"
                            // gives 00:00:00.
                            SyncWindowsDomainUsersStartTime = TimeSpan.TryParseExact(reader.Value, timeOfDayFormat, null,
                                out var parsedTimeOfDay)
                                ? parsedTimeOfDay
                                : TimeSpan.Zero;
                            break;
                        case "LatestSyncWindowsUsersDateTimeString":
                            LatestSyncWindowsUsersDateTimeString = reader.Value;
                            break;
                        case "ConcurrencyLogPath":
                            ConcurrencyLogPath = reader.Value;
                            break;
                        case "IsScheduleBackupEnabled":
                            if (string.IsNullOrEmpty(reader.Value))
                            {
                                IsScheduleBackupEnabled = false;
                            }
                            else
                            {
                                IsScheduleBackupEnabled = XmlConvert.ToBoolean(reader.Value);
                            }
                            break;
                        case "ScheduleBackupFolder":
                            ScheduleBackupFolder = reader.Value;
                            break;
                        case "ScheduleBackupIntervalDay":
                            // Non-numeric text or a value outside the short range (-32768 to
                            // 32767) leaves the interval from ScheduleBackupOptions.GetDefault().
                            if (short.TryParse(reader.Value, out var intervalDay))
                            {
                                ScheduleBackupIntervalDay = intervalDay;
                            }
                            break;
                        case "ScheduleBackupMaxCount":
                            if (int.TryParse(reader.Value, out var maxBackupCount))
                            {
                                ScheduleBackupMaxCount = maxBackupCount;
                            }

                            break;
                        case "ScheduleBackupTimeOfDay":
                            // Uses the same format as writing, so "02:30:00" round-trips; a failed
                            // parse keeps the default time.
                            if (TimeSpan.TryParseExact(reader.Value, timeOfDayFormat, null, out var timeOfDay))
                            {
                                ScheduleBackupTimeOfDay = timeOfDay;
                            }

                            break;
                        case "ScheduleBackupLatestSuccessDateTime":
                            if (DateTime.TryParse(reader.Value, out var latestSuccessDateTime))
                            {
                                ScheduleBackupLatestSuccessDateTime = latestSuccessDateTime;
                            }
                            break;
                        case "XFrameOptions":
                            XFrameOptions = reader.Value;
                            break;
                        case "AllowUrlReferrer":
                            AllowUrlReferrer = reader.Value;
                            break;
                        case "DomainName":
                            DomainName = reader.Value;
                            break;
                        case "EnableUserServiceSSL":
                            if (string.IsNullOrEmpty(reader.Value))
                            {
                                EnableUserServiceSSL = false;
                            }
                            else
                            {
                                EnableUserServiceSSL = XmlConvert.ToBoolean(reader.Value);
                            }
                            break;
                    }
                }
                else if (reader.NodeType == XmlNodeType.EndElement)
                {
                    if (reader.LocalName == tagName)
                    {
                        break;
                    }
                }
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_DBFolder);
            writer.WriteElement("DBFolder", DBFolder);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_AutoCacheWindowsDomainUsers);
            // The nullable overload writes "true" or "false", or an empty element for null.
            writer.WriteElement("AutoCacheWindowsDomainUsers", AutoCacheWindowsDomainUsers);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_ShouldSyncWindowsUsers);
            writer.WriteElement("ShouldSyncWindowsUsers", ShouldSyncWindowsUsers);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_AutoSyncWindowsDomainUsersInterval);
            writer.WriteElement("SyncWindowsUsersToDbIntervalOfHours", SyncWindowsUsersToDbIntervalOfHours.ToString(CultureInfo.InvariantCulture));
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_SyncWindowsDomainUsersStartTime);
            // Written with the same hh:mm:ss format ReadXml parses.
            writer.WriteElement("SyncWindowsDomainUsersStartTime", SyncWindowsDomainUsersStartTime.ToString(timeOfDayFormat));
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_AutoSyncWindowsDomainUsersToDbLatestSuccessDateTime);
            writer.WriteElement("LatestSyncWindowsUsersDateTimeString", LatestSyncWindowsUsersDateTimeString);
            writer.WriteComment(Resources.GlobalConfiguration_Comments_UserService_ConcurrencyLogPath);
            writer.WriteElement("ConcurrencyLogPath", ConcurrencyLogPath);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_IsScheduleBackupEnabled);
            writer.WriteElement("IsScheduleBackupEnabled", IsScheduleBackupEnabled);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ScheduleBackupFolder);
            writer.WriteElement("ScheduleBackupFolder", ScheduleBackupFolder);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ScheduleBackupIntervalDay);
            writer.WriteElement("ScheduleBackupIntervalDay", ScheduleBackupIntervalDay.ToString());

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ScheduleBackupMaxCount);
            writer.WriteElement("ScheduleBackupMaxCount", ScheduleBackupMaxCount.ToString());

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ScheduleBackupTimeOfDay);
            writer.WriteElement("ScheduleBackupTimeOfDay", ScheduleBackupTimeOfDay.ToString(timeOfDayFormat));

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ScheduleBackupLatestSuccessDateTime);
            // dateTimeFormat is a static field set from resources when the type initializes, so it
            // is ready before any instance writes.
            writer.WriteElement("ScheduleBackupLatestSuccessDateTime", ScheduleBackupLatestSuccessDateTime.ToString(dateTimeFormat));

            writer.WriteComment(Resources.GlobalConfiguration_Comments_XFrameOptions);
            writer.WriteElement("XFrameOptions", this.XFrameOptions);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_AllowUrlReferrer);
            writer.WriteElement("AllowUrlReferrer", this.AllowUrlReferrer);
			
            writer.WriteComment(Resources.GlobalConfiguration_Comments_DomainName);
            writer.WriteElement("DomainName", this.DomainName);

            writer.WriteComment(Resources.GlobalConfiguration_Comments_ServerManager_EnableSSL);
            writer.WriteElement("EnableUserServiceSSL", this.EnableUserServiceSSL);
        }

        /// <summary>
        /// Copies every property into a new instance through an object initializer. All are
        /// strings, value types or nullable booleans, so the copy shares no mutable state with the
        /// original. The constructor runs first, so any property missing from the initializer would
        /// keep its constructor default in the copy.
        /// </summary>
        public object GetCustomClone()
        {
            return new UserServiceConfiguration()
            {
                DBFolder = this.DBFolder,

                ConcurrencyLogPath = this.ConcurrencyLogPath,
                AutoCacheWindowsDomainUsers = this.AutoCacheWindowsDomainUsers,
                ShouldSyncWindowsUsers = this.ShouldSyncWindowsUsers,
                SyncWindowsUsersToDbIntervalOfHours = this.SyncWindowsUsersToDbIntervalOfHours,
                 SyncWindowsDomainUsersStartTime = this.SyncWindowsDomainUsersStartTime,
                LatestSyncWindowsUsersDateTimeString = this.LatestSyncWindowsUsersDateTimeString,

                ScheduleBackupFolder = this.ScheduleBackupFolder,
                ScheduleBackupIntervalDay = this.ScheduleBackupIntervalDay,
                ScheduleBackupMaxCount = this.ScheduleBackupMaxCount,
                ScheduleBackupTimeOfDay = this.ScheduleBackupTimeOfDay,
                IsScheduleBackupEnabled = this.IsScheduleBackupEnabled,
                AllowUrlReferrer = this.AllowUrlReferrer,
                XFrameOptions = this.XFrameOptions,

                DomainName = this.DomainName,

                ScheduleBackupLatestSuccessDateTime = this.ScheduleBackupLatestSuccessDateTime,
                EnableUserServiceSSL = this.EnableUserServiceSSL,
            };
        }
        private static readonly string dateTimeFormat = Resources.DateTimeDefaultFormattingString;
    }

    /// <summary>
    /// Extension methods used by WriteXml in both configuration classes to emit one child element
    /// per setting.
    /// </summary>
    internal static class XmlWriterReaderExtensions
    {
        /// <summary>
        /// Null and empty strings both produce an element with no text, so ReadXml cannot tell them
        /// apart and leaves the property as it was.
        /// </summary>
        internal static void WriteElement(this XmlWriter writer, string propertyName, string propertyValue)
        {
            writer.WriteStartElement(propertyName);
            if (!string.IsNullOrEmpty(propertyValue))
            {
                writer.WriteString(propertyValue);
            }
            else
            {
                writer.WriteString(string.Empty);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// XmlConvert writes true as "true", matching what XmlConvert.ToBoolean parses on reading.
        /// </summary>
        internal static void WriteElement(this XmlWriter writer, string propertyName, bool? propertyValue)
        {
            writer.WriteStartElement(propertyName);
            if (propertyValue != null)
            {
                writer.WriteString(XmlConvert.ToString(propertyValue.Value));
            }
            else
            {
                writer.WriteString(string.Empty);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Lets a nested IXmlSerializable write its own content inside the wrapper element, so its
        /// WriteXml must not write the wrapper start or end tag itself.
        /// </summary>
        internal static void WriteElement(this XmlWriter writer, string propertyName, IXmlSerializable propertyValue)
        {
            writer.WriteStartElement(propertyName);
            if (propertyValue != null)
            {
                propertyValue.WriteXml(writer);
            }
            else
            {
                writer.WriteString(string.Empty);
            }
            writer.WriteEndElement();
        }
    }
}
