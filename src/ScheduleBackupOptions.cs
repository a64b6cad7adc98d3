/*
 * Holds the scheduled-backup settings. GetDefault builds a disabled schedule that recurs every day
 * at midnight and keeps seven backups in a folder under the common documents folder.
 */
using System;
using System.IO;
using CommonUtilities.Configuration;
using Forguncy.Common;


namespace CommonUtilities
{
    public class ScheduleBackupOptions
    {
        public static ScheduleBackupOptions GetDefault()
        {
            var backupFolder = Path.Combine(GlobalConfigurationManager.GetCommonDocumentsFolder(), "ForguncyServerBackup");
            // The folder is created on disk if needed each time defaults are built, so calling
            // GetDefault touches the file system.
            FileUtilities.EnsureExistFolder(backupFolder);

            return new ScheduleBackupOptions()
            {
                BackupFolder = backupFolder,
                BackupWhen = new TimeSpan(0, 0, 0),
                RecurEvery = 1,
                MaxBackupCount = 7,
                IsEnabled = false,
            };
        }

        public string BackupFolder { get; set; }

        /// <summary>
        /// 每天的备份时间
        /// </summary>
        public TimeSpan BackupWhen { get; set; }

        /// <summary>
        /// 备份间隔天数
        /// </summary>
        public short RecurEvery { get; set; }

        /// <summary>
        /// 最大备份数量
        /// </summary>
        public int MaxBackupCount { get; set; }

        /// <summary>
        /// 是否开启定时备份
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
