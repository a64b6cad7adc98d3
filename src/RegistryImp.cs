/*
 * Stores and reads single values by a root plus a separator-delimited path, using the Windows
 * registry or, on Unix, one protected JSON file in its place. EnsureWrite and Get both trim
 * trailing separators and then branch on the platform. On Windows the last path segment is the
 * value name and the earlier segments are subkeys, walked from the hive that GetRoot picks. On
 * Unix every call rereads the whole file and decodes it through Protect with the haskey field.
 * Entries are keyed by root and path joined with an underscore, and each write rewrites the whole
 * file.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace CommonUtilities
{
    internal class RegistryImp : IRegistry
    {
        /// <summary>
        /// Key text passed to Protect both when encoding and when decoding the Unix file; reads and
        /// writes must use the same value or stored data cannot be read back.
        /// </summary>
        private string haskey = Convert.ToBase64String(Encoding.UTF7.GetBytes("{REGISTRY-PROTECTION-KEY-PLACEHOLDER}"));
        public void EnsureWrite(RegistryRoot root, string path, object value)
        {
            // Trailing separators are stripped so that "A\B\" and "A\B" map to the same value name
            // and the same Unix file key.
            path = path.TrimEnd(Path.DirectorySeparatorChar);

            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                SaveRegInfoLinux(root, path, value);
                return;
            }
            SaveRegInfoWindows(root, path, value);
        }

        private void SaveRegInfoWindows(RegistryRoot root, string path, object value)
        {
            var reg = GetRoot(root);
            // Empty segments from doubled separators are dropped here, while Get splits with None
            // and keeps them.
            var keys = path.Split(new[] { Path.DirectorySeparatorChar.ToString() }, StringSplitOptions.RemoveEmptyEntries);
            // Every segment but the last is a subkey, opened writable and created when missing.
            // For example, "Software\X\Port" walks Software, then X, and sets the value Port on X.
            for (int i = 0; i < keys.Length - 1; i++)
            {
                var temp = reg.OpenSubKey(keys[i], true);
                if (temp == null)
                {
                    temp = reg.CreateSubKey(keys[i]);
                }
                reg = temp;
            }
            // With a single-segment path the loop does nothing and the value is set directly on
            // the root key.
            reg.SetValue(keys.Last(), value);
        }

        private void SaveRegInfoLinux(RegistryRoot root, string path, object value)
        {
            Dictionary<string, object> dataDic = new Dictionary<string, object>();
            // A missing file starts from an empty dictionary. A file that fails to decode or parse
            // is logged and also treated as empty, so the write below replaces its previous
            // contents.
            if (File.Exists(SystemConfigDef.LinuxRegFilePath))
            {
                try
                {
                    dataDic = JsonConvert.DeserializeObject<Dictionary<string, object>>(Protect.CryptUnProtectCommonString(File.ReadAllText(SystemConfigDef.LinuxRegFilePath), haskey), new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All });
                }
                catch (Exception ex)
                {
                    TraceHelper.Write(ex.Message);
                }
                // JSON "null" deserializes to a null dictionary, so it is replaced before use.
                if (dataDic == null)
                {
                    dataDic = new Dictionary<string, object>();
                }
            }

            // The root enum name and the trimmed path form the flat key; for example, CurrentUser
            // with "Software/X" gives "CurrentUser_Software/X". Get builds the same key.
            string key = string.Format("{0}_{1}", root, path);

            if (dataDic.ContainsKey(key))
            {
                dataDic[key] = value;
            }
            else
            {
                dataDic.Add(key, value);
            }
            // Reads and writes both use type names, so every stored value keeps its own type.
            var stringData = JsonConvert.SerializeObject(dataDic, new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All });
            // The whole dictionary is encoded with haskey and written back in one call, so each
            // write replaces the file with all keys, not just the new one.
            File.WriteAllText(SystemConfigDef.LinuxRegFilePath, Protect.CryptProtectCommonString(stringData, haskey));
        }

        /// <summary>
        /// Returns the stored value, or null when the file, key, any subkey or the value is absent.
        /// On Unix, decode or parse errors are logged and also give null.
        /// </summary>
        public object Get(RegistryRoot root, string path)
        {
            path = path.TrimEnd(Path.DirectorySeparatorChar);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                if (File.Exists(SystemConfigDef.LinuxRegFilePath))
                {
                    try
                    {
                        Dictionary<string, object> data = JsonConvert.DeserializeObject<Dictionary<string, object>>(Protect.CryptUnProtectCommonString(File.ReadAllText(SystemConfigDef.LinuxRegFilePath), haskey), new JsonSerializerSettings() { TypeNameHandling = TypeNameHandling.All });
                        string key = string.Format("{0}_{1}", root, path);
                        if (data != null && data.ContainsKey(key))
                        {
                            return data[key];
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceHelper.Write(ex.Message);
                    }
                }
                return null;
            }

            var reg = GetRoot(root);
            // Splitting keeps empty segments, so a doubled separator yields an empty subkey name
            // here, while the writer drops it.
            var keys = path.Split(new[] { Path.DirectorySeparatorChar.ToString() }, StringSplitOptions.None);
            for (int i = 0; i < keys.Length - 1; i++)
            {
                // Subkeys are opened read-only and never created; the first missing one ends the
                // lookup with null.
                var temp = reg.OpenSubKey(keys[i]);
                if (temp == null)
                {
                    return null;
                }
                reg = temp;
            }
            return reg.GetValue(keys.Last());
        }

        /// <summary>
        /// Maps the RegistryRoot enum to the matching registry hive; only the Windows branches call
        /// it.
        /// </summary>
        private RegistryKey GetRoot(RegistryRoot root)
        {
            switch (root)
            {
                case RegistryRoot.ClassesRoot:
                    return Registry.ClassesRoot;
                case RegistryRoot.CurrentConfig:
                    return Registry.CurrentConfig;
                case RegistryRoot.CurrentUser:
                    return Registry.CurrentUser;
                case RegistryRoot.LocalMachine:
                    return Registry.LocalMachine;
                case RegistryRoot.PerformanceData:
                    return Registry.PerformanceData;
                case RegistryRoot.Users:
                    return Registry.Users;
                default:
                    break;
            }
            // Any enum value not listed above, such as a cast integer, is rejected here.
            throw new ArgumentOutOfRangeException(nameof(root));
        }
    }
}
