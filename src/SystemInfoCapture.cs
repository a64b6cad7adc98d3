/*
 * Gathers machine details through WMI queries for processor, disk drive and operating system. It
 * also keeps a generated computer id and activation tokens under one HKEY_CLASSES_ROOT key through
 * RegistryHelper. The public builder runs the three queries and reads or creates the computer id
 * immediately. It passes the token methods as delegates, so they touch the registry only when the
 * caller invokes them.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Management;
using System.Text;

namespace CommonUtilities
{

    class SystemInfoCapture
    {
        /// <summary>
        /// Each table name is paired with the properties selected from it; BuildCommand and
        /// BuildOutput both keep this property order.
        /// </summary>
        static string CPUTableName = "Win32_Processor";
        static string[] CPUProperties = new string[] { "Name", "ProcessorId" };

        static string HDTableName = "Win32_DiskDrive";
        static string[] HDProperties = new string[] { "DeviceID" };

        static string OSTableName = "Win32_OperatingSystem";
        static string[] OSProperties = new string[] { "Caption" };

        /// <summary>
        /// Fixed key names joined as path segments under Licenses: computerID and activeToken both
        /// sit directly below forguncyActiveIds.
        /// </summary>
        static string forguncyActiveIds = @"5944312E-CA4B-4FB9-BC4B-E1D34604ADDB";
        static string computerID = "A9CEF236-4FC5-412F-8CF9-B83DD2134E48";
        static string activeToken = "23F5A726-1269-40D4-8AB4-CB43A3E54071";

        public static ForguncySystemInfo GetForguncySystemInfo()
        {
            return new ForguncySystemInfo
            {
                CPUInfo = GetCPUInfo(),
                HDInfo = GetHDInfo(),
                OSInfo = GetOSInfo(),
                ComputerId = GetComputerId(),
                GetActiveToken = GetActiveToken,
                SaveActiveToken = SaveActiveToken
            };
        }

        private static string GetOSInfo()
        {
            // Any WMI failure becomes fixed text, so each field of the result has a value. The CPU
            // and disk queries below follow the same pattern.
            try
            {
                return GetInfos(OSTableName, OSProperties);
            }
            catch (Exception)
            {
                return "No OS Info";
            }
        }

        private static string GetCPUInfo()
        {
            try
            {
                return GetInfos(CPUTableName, CPUProperties);
            }
            catch (Exception)
            {
                return "No Cpu Info";
            }
           
        }

        private static string GetHDInfo()
        {
            try
            {
                return GetInfos(HDTableName, HDProperties);
            }
            catch (Exception)
            {
                return "No HD Info";
            }
            
        }

        private static string GetInfos(string tableName, string[] properties)
        {
            using (var searcher = new ManagementObjectSearcher(BuildCommand(tableName, properties)))
            {
                var result = searcher.Get();
                var infoList = new System.Collections.Generic.List<string>();
                foreach (var retObject in result)
                {
                    infoList.Add(BuildOutput(properties, retObject));
                }

                // Example: two drives with ids A and B give "A++B". Line breaks are removed, and
                // an empty result, such as no matching objects, becomes "No Info".
                var info = string.Join("++", infoList).Replace("\r\n", "").Replace("\r","").Replace("\n", "");
                info = info?.Trim();
                if (string.IsNullOrEmpty(info))
                {
                    return "No Info";
                }
                return info;
            }
        }

        private static string BuildCommand(string tableName, string[] properties)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");
            for (int i = 0; i < properties.Length; i++)
            {
                sb.AppendFormat("{0},", properties[i]);
            }

            // Drops the trailing comma: "SELECT Name,ProcessorId," becomes "SELECT
            // Name,ProcessorId", and " FROM Win32_Processor" is then appended.
            sb.Remove(sb.Length - 1, 1);
            sb.AppendFormat(" FROM {0}", tableName);
            return sb.ToString();
        }

        private static string BuildOutput(string[] properties, ManagementBaseObject retObject)
        {
            // A null property value joins as an empty string, so a name with a null id gives
            // "name,".
            return string.Join(",", properties.Select(propertyName => retObject[propertyName]));
        }

        internal static string GetComputerId()
        {
            var args = new[] { "Licenses", forguncyActiveIds, computerID };
            string computerId = RegistryHelper.Instance.Get(RegistryRoot.ClassesRoot, string.Join("\\", args)) as string;
            // The id is created once and stored, so later calls return the same value. A stored
            // value that is not a string counts as missing and is overwritten with a new GUID.
            if (computerId == null)
            {
                computerId = Guid.NewGuid().ToString();
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.ClassesRoot, string.Join("\\", args), computerId);
            }

            return computerId;
        }

        internal static void SaveActiveToken(string key, string token)
        {
            // Each token key gets its own subkey. GetActiveToken returns null when nothing was
            // saved under that key or the stored value is not a string.
            var args = new[] { "Licenses", forguncyActiveIds, activeToken, key };
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.ClassesRoot, string.Join("\\", args), token);
        }

        internal static string GetActiveToken(string key)
        {
            var args = new[] { "Licenses", forguncyActiveIds, activeToken, key };
            return RegistryHelper.Instance.Get(RegistryRoot.ClassesRoot, string.Join("\\", args)) as string;
        }
    }
}
