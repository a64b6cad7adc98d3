/*
 * Keeps trial-related dates in the local-machine registry, under a path chosen by install language
 * and product major version. Outside code reaches it through the static
 * InstallInjector.InstallInfo hook. AdjustNow keeps a timestamp under a Checker subkey and returns
 * the later of that value and the current clock, then writes the result back, so no call returns a
 * time earlier than a previous call stored. GetInstallData reads the install-date blob from the
 * WOW6432Node path first and the plain path second, and writes a new blob when neither exists.
 * SaveInstallDate returns true when a blob is found and otherwise reports whether its own write
 * succeeded.
 */
using System;
using System.IO;
using System.Text;

namespace CommonUtilities
{
    public class InstallInjector
    {
        /// <summary>
        /// Outside code sets this; it stays null until assigned, so it must be set before any
        /// caller uses it.
        /// </summary>
        public static IInstallInfo InstallInfo { get; set; }
    }

    /// <summary>
    /// 安装信息。用来判断试用过期。
    /// 因为日期是记录在注册表中，所以可以提供一个 API 来供桌面设计器和服务器设计器共用。
    /// </summary>
    class InstallInfo : IInstallInfo
    {
        /// <summary>
        /// Reads the stored timestamp, creating it from the current time on first use, and returns
        /// whichever is later: a stored value ahead of the clock is returned and rewritten
        /// unchanged, and otherwise the clock time replaces it.
        /// </summary>
        public DateTime AdjustNow()
        {
            string majorVersion = Forguncy.ForguncyVersion.Version.Major.ToString();

            // Built from the non-WOW path; when the language is not Japanese, Korean or Chinese,
            // GetRegistryPath returns an empty string and the key is only the major version
            // followed by Checker.
            string installInfoRegistrySubkey = GetRegistryPath(false) + majorVersion + @"\Checker";

            // A missing value, or one that is not a byte array, counts as first use and is seeded
            // with the current time.
            if (RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, installInfoRegistrySubkey) is not byte[] installInfoTimestampData)
            {
                installInfoTimestampData = Encoding.UTF8.GetBytes(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, installInfoRegistrySubkey, installInfoTimestampData);
            }

            DateTime oldInstallInfoDateTime = DateTime.Parse(Encoding.UTF8.GetString(installInfoTimestampData));

            // The result is never earlier than the stored value, even if the system clock is moved
            // back.
            DateTime newInstallInfoDateTime = DateTime.Now > oldInstallInfoDateTime ? DateTime.Now : oldInstallInfoDateTime;

            // Written on every call; the format drops fractions of a second, so the stored copy is
            // truncated to whole seconds while the returned value keeps them.
            installInfoTimestampData = Encoding.UTF8.GetBytes(newInstallInfoDateTime.ToString("yyyy/MM/dd HH:mm:ss"));
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, installInfoRegistrySubkey, installInfoTimestampData);

            return newInstallInfoDateTime;
        }

        /// <summary>
        /// Returns a SOFTWARE path that ends in a separator, with a WOW6432Node segment after
        /// SOFTWARE when is64Bit is true. The languages are checked in the order Japanese, Korean,
        /// Chinese, and any other language gives an empty string.
        /// </summary>
        private string GetRegistryPath(bool is64Bit)
        {
            char separatorChar = Path.DirectorySeparatorChar;
            string registryPath = "";
            string temp = string.Empty;

            if (is64Bit)
            {
                temp = string.Format(@"WOW6432Node{0}", separatorChar);
            }

            if (ResourceHelper.IsJapanese())
            {
                registryPath = string.Format(@"SOFTWARE{0}{1}GrapeCity{2}ForguncyServerJP{3}InstallInfo{4}", separatorChar, temp, separatorChar, separatorChar, separatorChar);
            }
            else if (ResourceHelper.IsKorean())
            {
                registryPath = string.Format(@"SOFTWARE{0}{1}GrapeCity{2}ForguncyServerKR{3}InstallInfo{4}", separatorChar, temp, separatorChar, separatorChar, separatorChar);
            }
            else if (ResourceHelper.IsChinese())
            {
                registryPath = string.Format(@"SOFTWARE{0}{1}GrapeCity{2}ForguncyServerCN{3}InstallInfo{4}", separatorChar, temp, separatorChar, separatorChar, separatorChar);
            }

            return registryPath;
        }

        /// <summary>
        /// When neither path holds a byte array, a fresh blob is written, but this call still
        /// returns null.
        /// </summary>
        public byte[] GetInstallData()
        {
            string majorVersion = Forguncy.ForguncyVersion.Version.Major.ToString();
            byte[] installInfo = RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, this.GetRegistryPath(true) + majorVersion + Path.DirectorySeparatorChar) as byte[];

            if (installInfo == null)
            {
                installInfo = RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, this.GetRegistryPath(false) + majorVersion + Path.DirectorySeparatorChar) as byte[];
            }

            if (installInfo == null)
            {
                this.DoSaveInstallDate();
            }

            return installInfo;
        }

        /// <summary>
        /// Returns true at once when a blob already exists; otherwise it returns whether the write
        /// succeeded.
        /// </summary>
        public bool SaveInstallDate()
        {
            var installInfo = this.GetInstallData();
            if(installInfo != null)
            {
                return true;
            }
            return this.DoSaveInstallDate();
        }

        /// <summary>
        /// Writes today's date as 29 bytes: one XOR check byte, a 20-byte HMAC-SHA1 and the eight
        /// bit-inverted yyyyMMdd bytes. The blob always goes under the WOW6432Node path, and any
        /// exception is traced and reported as false.
        /// </summary>
        private bool DoSaveInstallDate()
        {
            try
            {
                string majorVersion = Forguncy.ForguncyVersion.Version.Major.ToString();
                string registryPath = this.GetRegistryPath(true) + majorVersion + Path.DirectorySeparatorChar;
                string systemtime = DateTime.Today.ToString("yyyyMMdd", System.Globalization.DateTimeFormatInfo.InvariantInfo);
                byte[] systembytes = Encoding.ASCII.GetBytes(systemtime);
                byte tempflag = 0x00;

                // tempflag takes each byte before it is inverted, so it is the XOR of the plain
                // date digits, not of the stored bytes.
                for (int i = 0; i < systembytes.Length; i++)
                {
                    tempflag ^= systembytes[i];
                    systembytes[i] = (byte)~systembytes[i];
                }

                // The HMAC key is the major version text and the MAC covers the inverted bytes, so
                // blobs written under different major versions carry different MACs.
                var secrectKey = Encoding.ASCII.GetBytes(majorVersion);
                System.Security.Cryptography.HMACSHA1 hmacsha1 = new System.Security.Cryptography.HMACSHA1(secrectKey);
                byte[] mac = hmacsha1.ComputeHash(systembytes);

                //隐藏的symflag，和HMACSHA1
                var list = new System.Collections.Generic.List<byte>() { tempflag };
                list.AddRange(mac);
                list.AddRange(systembytes);

                byte[] systembytes64 = list.ToArray();
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, registryPath, systembytes64);
                return true;
            }
            catch (Exception ex)
            {
                TraceHelper.TraceException(ex, nameof(SaveInstallDate));
                return false;
            }
        }
    }
}
