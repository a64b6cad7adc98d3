/*
 * Reads and writes license data for documents and plugins. A page file carries its license in a
 * trailer: "//", the license encrypted with a SHA1 hash of the page bytes in front of it, then "|"
 * and the encrypted length. The page can therefore only be read back against content that is
 * unchanged. Two fixed strings mark the unrestricted and no-authority cases and are compared
 * before anything is decrypted. Plugin licenses are encrypted PlugInLicense files, checked against
 * GUIDs and major versions found by loading plugin assemblies. The folder-level methods walk every
 * page or plugin config and combine the per-file results.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Forguncy.Properties;

namespace CommonUtilities
{
    internal static class IPProtectionHelper
    {

        /// <summary>
        /// license分为两类
        /// 1. 页面license: 可以取到单个页面的license
        /// 2. 设计器license: 仅设计器中才有此license
        /// 
        /// 页面license 定义为
        /// 空： 加密的报表（2014）
        /// unrestrictedLicense： 无限制
        /// unAuthorityLicense： 无权限
        /// 单个授权license： 限制的页面
        /// 
        /// 设计器license定义为
        /// unrestrictedLicense： 无限制
        /// 单个授权license： license文件中所有license信息
        /// 
        /// </summary>
        private static readonly string pluginProtectionFullName = "PluginProtection.INeedPluginProtection";
        /// <summary>
        /// Full type names matched against the base types and interfaces of classes when scanning
        /// plugin assemblies.
        /// </summary>
        private static readonly string commandFullName = "GrapeCity.Forguncy.Commands.Command";
        private static readonly string cellTypeFullName = "GrapeCity.Forguncy.CellTypes.CellType";
        /// <summary>
        /// The two marker strings are compared by exact text and never decrypted here.
        /// </summary>
        private static readonly string unrestrictedLicense = "QF0eJM627D9w3j72cB/7UA87VuBZ4gZA32jBRQC1SuY69FDvYu2x4lXkLfbfLWwNjAsBjpy+Tk+koM0jvAM+xz0O2L74WnqKwaiFNY1+BzEhxQ1kGSc0Rae8+AvMH/hqjzmH9u6y+SimDnGU6fH/QBt7lgQsfEq1CnK0t9JdSxR3G/uNxL+NLDNUthkkpPAE/qcYBp2NYGu4sP81TqCnjBkpNqnvtuIxw2t5V8UZ05SigxrrMNhUEBln6bruLIfZLFxzxjGW1pS8Y54X1DtmBuqqSeZyUGdL7D5HnCSSmryDGDoSADN96a2pPPZOTyxramD/lsZ5c3gss9oE25w3QnZMU9pWvO/0SirIuD207V6doFiPvC554I57ZobRsIzz3QhgxD/IgnaVi/sSy7ZCRELWr9tsLk4NcCKWD2Jr2uCAmc5fCLsdcD9bwiJNdHus+owEw8jH2Qr2h5lgrUC73xunb/He7TfvqBAJl/h03QYzsnyDw46fum6aGud/vzm8VQQdgPp1lF52PEZKUQq7jsFrwKlzSEgRToddmECZkgQNMSzW6RgRaijBnxJYXxEORYzFYM7DexIYe7PHXjNGM7QCuQwX36g0zoRwTBwVYdOcKGWo7O4j5tucoh5Rm0YfVnXYgJYE696kn7f5OI5xxCmkmzuwzlZ5E6TstW+K44k=|";
        private static readonly string unAuthorityLicense = "dx4CRDmTy6/4MmPCsr060TSZbONsZX+J4pRw9MroDwRrlyuG7XZJ0Cut2oHJNzvEvJbS2RFTfofVWyEUheBjaP6Kq+MGyKjDsrKHRM8NbcDMhcYHiSx/5k47+OWPh0EBIZGXQCDlWbUhQpelRmKs3tdSKeF50Ig81H9LQLU1UfcSh96s0EHa1izz7X97D3dJk/6Hg8O2oKvUrWZm+fil0DK/aee2BkjADA6oEnU/J+qW6QLzBYtg5LmiFn8BtrDxZaLTHoav/o7oZ+OqzM+SYLIsBkgJ7keb7c+vpJSHXb2Z0MHU9IGltjUZvuLJ2svwG6yXHb0MWpNMXilybOUGtcnrZbppKEI21XynQYNCugF7XjhIs0iwgcQNlAaXXqijCZ6pjaAtlW6xrqwzZR2b1juuCxBq6JlnnU4FdVxbLEdWZXlkJ6yeV+SkDLNjFeHS5kr1AuH9xaw9FscH/MO/R4z7biYDndgSCex8H7s6BThWFpEiQI/vFrJYg8TJ95hhYKhNmg5xz191q6S/z/qOYCUvqaUIesltSxaT32/GW5e66U9Kla3gUxjs7TboBMdNClYd0c6vDM3CND1oxcZVSAArc3srzSYeWCMpKn92WgubCA8nREft6VUOtHNzN9z6jorLFI5zyEseYh5YemvkQVyHTp/2eoJvvMucTaMOYPA=|";

        internal static PlugInLicense GetLiscenseByFilePath(string filePath)
        {
            // A missing file yields an empty license whose plugInDetails is null, while unreadable
            // content yields null, so callers see two different shapes of failure.
            if (!File.Exists(filePath))
            {
                return new PlugInLicense();
            }
            return GetLiscenseByContent(File.ReadAllText(filePath));
        }

        internal static PlugInLicense GetLiscenseByContent(string content)
        {
            try
            {
                licenseEncryptor licenseEncryptor = new licenseEncryptor();
                // Any decryption or deserialization failure is traced and turned into null.
                return licenseEncryptor.Decrypt<PlugInLicense>(content);
            }
            catch (Exception e)
            {
                TraceHelper.Write(e.Message + "License read failed");
                return null;
            }
        }

        internal static string DownloadLicense(string licenseKey)
        {
            // Builds a single-entry list describing this server: the given key, the machine name
            // from the LicenseInfo default, and the captured system info with both token members
            // cleared. TermTime is left null.
            LicenseInfo licenseInfo = new LicenseInfo();
            licenseInfo.ServerLicenseKey = licenseKey;
            licenseInfo.TermTime = null;
            licenseInfo.ForguncySystem = SystemInfoCapture.GetForguncySystemInfo();
            licenseInfo.ForguncySystem.GetActiveToken = null;
            licenseInfo.ForguncySystem.SaveActiveToken = null;

            licenseEncryptor licenseEncryptor = new licenseEncryptor();
            return licenseEncryptor.Encrypt<List<LicenseInfo>>(new List<LicenseInfo>() { licenseInfo });
        }

        internal static string GetLicenseCopyright(string currentLicenseContent)
        {
            if (currentLicenseContent == unrestrictedLicense)
            {
                return string.Empty;
            }

            if (currentLicenseContent == unAuthorityLicense)
            {
                return Resources.UnAuthorityLicenseTipInfo;
            }

            licenseEncryptor licenseEncryptor = new licenseEncryptor();
            List<LicenseInfo> licenseInfos = licenseEncryptor.Decrypt<List<LicenseInfo>>(currentLicenseContent);
            return licenseInfos.FirstOrDefault().CopyrightInfo;
        }

        internal static string GetUnlimitLicense()
        {
            return unrestrictedLicense;
        }

        internal static string GetUnAuthorityLicense()
        {
            return unAuthorityLicense;
        }

        /// <summary>
        /// 获取license信息
        /// </summary>
        internal static string GetLicenseContent(string filePath)
        {
            return GetLicenseFromPageFilePath(filePath);
        }

        /// <summary>
        /// 检查报表中的license
        /// </summary>
        internal static string CheckTemplateString(string filePath, string serialKey)
        {
            // Scans every non-.dat file under the folder and stops at the first page that needs a
            // notice.
            IEnumerable<string> result = GetAllPagesPath(filePath);
            string resultString = string.Empty;

            foreach (var item in result)
            {
                string license = GetOnePageLicense(item);
                // Empty and unrestricted pages need no key check.
                if (string.IsNullOrEmpty(license.ToString()) || license.ToString() == unrestrictedLicense)
                {
                    continue;
                }
                else if (license.ToString() == unAuthorityLicense)
                {
                    resultString = Resources.UnAuthorityLicenseTipInfo;
                    break;
                }

                licenseEncryptor licenseEncryptor = new licenseEncryptor();
                List<LicenseInfo> licenseInfos = licenseEncryptor.Decrypt<List<LicenseInfo>>(license.ToString());
                if (!licenseInfos.Any(o => !string.IsNullOrWhiteSpace(o.ServerLicenseKey) && o.ServerLicenseKey == serialKey))
                {
                    resultString = licenseInfos[0].CopyrightInfo;
                    break;
                }
            }

            // An empty result means every page passed.
            return resultString;
        }

        /// <summary>
        /// 从文件中清除插件的License
        /// </summary>
        internal static void DeletePlugInLicense(string guid, string version, string path)
        {
            // When this is the only plugin entry, the whole file is deleted instead of being
            // rewritten with an empty list.
            PlugInLicense plugInLicense = GetLiscenseByFilePath(path);
            if (plugInLicense.plugInDetails.Count == 1)
            {
                File.Delete(path);
                return;
            }
            PlugInDetail detail = plugInLicense.plugInDetails.FirstOrDefault(o => o.Guid == guid && o.Version == version);
            // When nothing matches, detail is null and Remove finds nothing, so the file is
            // rewritten with the same entries.
            plugInLicense.plugInDetails.Remove(detail);

            licenseEncryptor licenseEncryptor = new licenseEncryptor();
            string licenseInfoString = licenseEncryptor.Encrypt<PlugInLicense>(plugInLicense);
            File.WriteAllText(path, licenseInfoString);
        }

        /// <summary>
        /// 检查插件的License
        /// </summary>
        internal static string CheckPluginProtection(string filePath, string serverKey, IEnumerable<PlugInLicense> licenseInfos)
        {
            List<PlugInDetail> values = GetPluginValiGuid(filePath);
            List<string> names = new List<string>();
            // Only licenses issued for this server key count.
            List<PlugInLicense> licenseGUIDs = licenseInfos.ToList().FindAll(o => o.ServerLicenseKey == serverKey);
            values.ForEach(o =>
            {
                // A plugin is covered when some license has the same GUID and a major version at
                // least the plugin's. For example, license 3.1 covers plugin 3.9 or 2.0 but not
                // 4.0. Both version strings must parse, or the Version constructor throws.
                if (!licenseGUIDs.Any(licenseGUID => licenseGUID.plugInDetails.Any(details => details.Guid == o.Guid && new Version(details.Version).Major >= new Version(o.Version).Major)))
                {
                    names.Add(o.Name);
                }
            });
            // Returns the comma-joined names of uncovered plugins, or an empty string when all are
            // covered.
            return string.Join(",", names);
        }

        internal static string GetPageContent(string page)
        {
            // Text without "|" is returned whole.
            var index = page.LastIndexOf("|");
            if (index < 0)
            {
                return page;
            }

            var length = page.Substring(index + 1);
            var licenseLength = Convert.ToInt32(length);
            // Same arithmetic as OnePageLicenseInternal: the 3 covers "//" and "|". The text after
            // the last "|" must be a number, or Convert throws.
            var contentLength = page.Length - licenseLength - length.Length - 3;
            return page.Substring(0, contentLength);
        }

        private static string GetOnePageLicense(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
            {
                return OnePageLicenseInternal(stream);
            }
        }

        /// <summary>
        /// Splits the trailer off a page and decrypts the license. Example: a 100-byte page with a
        /// 40-byte license has 145 bytes ("//" + 40 + "|40"); the last "|" sits at 142, the content
        /// length is 145-40-2-3 = 100, and the license is the 40 characters starting at 102.
        /// </summary>
        private static string OnePageLicenseInternal(Stream fs)
        {
            try
            {
                using (HashAlgorithm sha1 = new SHA1CryptoServiceProvider())
                using (MemoryStream currentMs = new MemoryStream())
                {
                    fs.CopyTo(currentMs);
                    byte[] currentMsBytes = currentMs.ToArray();
                    string currentMsString = Encoding.UTF8.GetString(currentMsBytes);
                    int indexLength = currentMsString.LastIndexOf(@"|");
                    string LicenseLength = currentMsString.Substring(indexLength + 1);
                    var licenseLength = System.Convert.ToInt32(LicenseLength);
                    int SourceTemplateStringLength = currentMsBytes.Length - licenseLength - LicenseLength.Length - 3;

                    // The hash of the original content is passed as the key argument, so the page
                    // bytes must match those hashed when the license was saved.
                    byte[] hashBytes = sha1.ComputeHash(currentMsBytes.SubArray(0, SourceTemplateStringLength));
                    // Character positions are mixed with byte counts here; they agree only while
                    // the trailer text is single-byte UTF-8.
                    var result = Protect.CryptUnProtectCommonString(currentMsString.Substring(indexLength - licenseLength, licenseLength), Convert.ToBase64String(hashBytes));
                    return result;
                }
            }
            finally
            {
                // The caller's using disposes the same stream again, which streams allow.
                fs.Dispose();
            }

        }

        /// <summary>
        /// Appends the license trailer. The hash covers the whole file as it is before this call,
        /// which is exactly the prefix that OnePageLicenseInternal hashes when reading.
        /// </summary>
        internal static void SaveOnePage(string fileName, string license)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.ReadWrite))
            {
                //--directly add string at end in page
                using (HashAlgorithm sha1 = new SHA1CryptoServiceProvider())
                {
                    //SHA1对信息摘要
                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, System.Convert.ToInt32(fs.Length));
                    byte[] fsByte = sha1.ComputeHash(buffer);
                    //--加密
                    byte[] btBuf = Encoding.UTF8.GetBytes(Protect.CryptProtectCommonString(license, Convert.ToBase64String(fsByte)));
                    //--写入加密license
                    fs.Seek(0, SeekOrigin.End);
                    // "//" starts the trailer; the reader accounts for its two bytes.
                    fs.Write(Encoding.UTF8.GetBytes(@"//"), 0, 2);
                    fs.Write(btBuf, 0, btBuf.Length);
                    // The decimal byte count of the encrypted license goes last, so the reader can
                    // locate it through the last "|".
                    byte[] btBufLisenseLen = Encoding.UTF8.GetBytes(@"|" + btBuf.Length.ToString());
                    fs.Write(btBufLisenseLen, 0, btBufLisenseLen.Length);
                }
            }
        }

        private static IEnumerable<string> GetAllPagesPath(string path)
        {
            if (!Directory.Exists(path))
            {
                return new List<string>();
            }
            var folderInfo = new DirectoryInfo(path);
            // Every file in all subfolders counts as a page, except .dat files.
            return folderInfo.GetFileSystemInfos("*.*", SearchOption.AllDirectories).Where(w => !(w is DirectoryInfo) && w.Extension != ".dat").Select(f => f.FullName);
        }

        private static List<PlugInDetail> GetPluginValiGuid(string filePath)
        {
            List<PlugInDetail> vlues = new List<PlugInDetail>();
            if (!Directory.Exists(filePath))
            {
                return vlues;
            }
            // Each PluginConfig.json lists assembly file names under "assembly", relative to its
            // own folder, and gives the plugin name under "name".
            string[] configFiles = Directory.GetFiles(filePath, "PluginConfig.json", SearchOption.AllDirectories);
            foreach (var file in configFiles)
            {
                JObject pluginConfigJson = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(file));
                var dllInfos = (IEnumerable<JToken>)pluginConfigJson["assembly"];
                foreach (var item in dllInfos)
                {
                    // Each assembly is loaded into the running process so its types can be
                    // inspected.
                    var types = AssemblyHelper.GetTypes(Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(file), item.ToString())));
                    for (int i = 0; i < types.Length; i++)
                    {
                        Type itemType = types[i];
                        if (itemType != null && itemType.IsClass)
                        {
                            // Only classes whose direct base type name contains the CellType or
                            // Command full name are considered.
                            if (!itemType.BaseType.FullName.Contains(cellTypeFullName) && !itemType.BaseType.FullName.Contains(commandFullName))
                            {
                                continue;
                            }
                            if (itemType.GetInterface(pluginProtectionFullName) != null)
                            {
                                // The type needs a public parameterless constructor, because GUID
                                // and Version are read from a live instance.
                                object obj = Activator.CreateInstance(itemType);
                                string Guid_ = itemType.GetProperty("GUID").GetValue(obj).ToString();
                                string Version = itemType.GetProperty("Version").GetValue(obj).ToString();
                                vlues.Add(new PlugInDetail() { Name = pluginConfigJson["name"].ToString(), Guid = Guid_, Version = Version });
                                // Stops at the first protected type, so each assembly adds at most
                                // one entry.
                                break;
                            }
                        }
                    }
                }
            }
            return vlues;
        }

        private static string GetLicenseFromPageFilePath(string filePath)
        {
            // DocumentInfo is read from the parent directory of the given folder.
            var DocumentInfo = JsonUtilities.ReadObjectFromFile<JObject>(Path.GetFullPath(Path.Combine(filePath, "..", "DocumentInfo")));
            string license = null;

            foreach (var item in GetAllPagesPath(filePath))
            {
                var versionString = DocumentInfo["VersionString"] as JValue;
                // A missing VersionString becomes an empty string, which the Version constructor
                // rejects by throwing.
                Version version = new Version(versionString?.ToString() ?? string.Empty);
                string currentLicenseContent;
                // Documents older than 7.0 have no page trailer and get the older check.
                if (version < new Version("7.0.0.0"))
                {
                    currentLicenseContent = GetLowVersionLicense(item);
                }
                else
                {
                    currentLicenseContent = GetOnePageLicense(item);
                }

                // All pages must share one license. The first nonblank result becomes the
                // reference, and any later page that differs throws, including a blank one after
                // the reference is set.
                if (string.IsNullOrWhiteSpace(license))
                {
                    license = currentLicenseContent;
                }
                else
                {
                    if (license != currentLicenseContent)
                    {
                        throw new Exception(Resources.OpenDocumentLicenseError);
                    }
                }
            }

            // A folder with no pages defaults to the unrestricted marker.
            if (license == null)
            {
                license = unrestrictedLicense;
            }

            return license;

        }

        private static string GetLowVersionLicense(string fileName)
        {
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                byte[] btBuf = new byte[fs.Length];
                fs.Read(btBuf, 0, btBuf.Length);
                string SourceTemplateString = System.Text.Encoding.UTF8.GetString(btBuf);
                // An old-format page containing RowColumnAttachedInfos is rejected; every other
                // old page counts as unrestricted.
                if (SourceTemplateString.Contains(@"RowColumnAttachedInfos"))
                {
                    throw new Exception(Resources.OpenDocumentLicenseError);
                }
                return unrestrictedLicense;
            }
        }
    }
}
