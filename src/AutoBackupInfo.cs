/*
 * Plain settable properties describing an automatic backup: a folder, a TimeSpan for when it runs,
 * a recurrence value, a maximum backup count and an enabled flag, with no validation.
 */
using System;

namespace CommonUtilities
{
    public class AutoBackupInfo
    {
        public string BackupFolder
        {
            get;
            set;
        }

        public TimeSpan BackupWhen
        {
            get;
            set;
        }

        public short RecurEvery
        {
            get;
            set;
        }

        public int MaxBackupCount
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }
    }
}
