/*
 * Tests the install-date record and the clock check of the IInstallInfo that
 * CommonUtilitiesWindows.Init provides. These tests change process-wide state: the thread culture
 * and the settings file at SystemConfigDef.LinuxRegFilePath. The constructor backs that file up
 * and deletes it so each test starts empty, and Dispose deletes whatever the test wrote and
 * restores the backup. Registry values are written with RegistryHelper.Instance under
 * LocalMachine, at key paths obtained from the info object's private GetRegistryPath.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// xUnit does not run tests of the same collection in parallel, which keeps these state changes
    /// from overlapping with other tests in that collection.
    /// </summary>
    [Collection(ProcessStateCollection.Name)]
    public class InstallInfoTests : IDisposable
    {
        readonly string _settingsFile = SystemConfigDef.LinuxRegFilePath;
        /// <summary>
        /// This stays null when no settings file existed, so Dispose then leaves no file behind.
        /// </summary>
        readonly byte[] _savedSettings;
        readonly CultureInfo _savedCulture = Thread.CurrentThread.CurrentCulture;
        readonly IInstallInfo _info;

        public InstallInfoTests()
        {
            if (File.Exists(_settingsFile))
            {
                _savedSettings = File.ReadAllBytes(_settingsFile);
                File.Delete(_settingsFile);
            }
            // Under the invariant culture, the "/" and ":" in TimeBytes' format string come out
            // literally, so stored times have a fixed form.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            ResourceHelper.ResetCulture();
            CommonUtilitiesWindows.Init();
            _info = InstallInjector.InstallInfo;
        }

        public void Dispose()
        {
            File.Delete(_settingsFile);
            if (_savedSettings != null)
            {
                File.WriteAllBytes(_settingsFile, _savedSettings);
            }
            Thread.CurrentThread.CurrentCulture = _savedCulture;
        }

        string InstallPath(bool wow64)
        {
            // Reflection calls the non-public GetRegistryPath(bool) so the tests write to the same
            // key the code under test reads. The major version number is then appended to form the
            // install key.
            var folder = (string)_info.GetType().GetMethod("GetRegistryPath", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(_info, new object[] { wow64 });
            return folder + Forguncy.ForguncyVersion.Version.Major;
        }

        static byte[] TimeBytes(DateTime time)
        {
            return Encoding.UTF8.GetBytes(time.ToString("yyyy/MM/dd HH:mm:ss"));
        }

        static DateTime ToSecond(DateTime time)
        {
            // Drops the sub-second ticks to match the seconds precision of the stored text, so
            // equality checks against AdjustNow are exact.
            return new DateTime(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond);
        }

        [Fact]
        public void SavedInstallDateIsReadBackAsTodayWithItsCheckCode()
        {
            Assert.True(_info.SaveInstallDate());
            var data = _info.GetInstallData();

            // The record is 29 bytes. Byte 0 is the XOR of the eight ASCII "yyyyMMdd" digits.
            // Bytes 1 to 20 are an HMAC-SHA1, keyed with the ASCII major version, over bytes 21 to
            // 28. Bytes 21 to 28 hold those digits bitwise-complemented.
            Assert.Equal(29, data.Length);
            var date = data.Skip(21).Select(b => (byte)~b).ToArray();
            Assert.Equal(DateTime.Today.ToString("yyyyMMdd"), Encoding.ASCII.GetString(date));
            Assert.Equal(date.Aggregate((byte)0, (flag, b) => (byte)(flag ^ b)), data[0]);
            var key = Encoding.ASCII.GetBytes(Forguncy.ForguncyVersion.Version.Major.ToString());
            using (var hmac = new HMACSHA1(key))
            {
                Assert.Equal(hmac.ComputeHash(data.Skip(21).ToArray()), data.Skip(1).Take(20).ToArray());
            }
        }

        [Fact]
        public void StoredInstallDataIsKeptAndTheWow64ViewComesFirst()
        {
            var earlier = new byte[] { 7, 7, 7 };
            // Data already present in the non-WOW64 view is left untouched: SaveInstallDate still
            // returns true but does not overwrite it.
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, InstallPath(false), earlier);

            Assert.True(_info.SaveInstallDate());
            Assert.Equal(earlier, _info.GetInstallData());

            var wow64 = new byte[] { 6, 4 };
            // Once the WOW64 view also has data, GetInstallData returns that first.
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, InstallPath(true), wow64);
            Assert.Equal(wow64, _info.GetInstallData());
        }

        [Fact]
        public void InstallDataSurvivesTheCheckerWriteOfAdjustNow()
        {
            Assert.True(_info.SaveInstallDate());
            var saved = _info.GetInstallData();

            // AdjustNow writes its own time under a "Checker" subkey of the install path, and that
            // write must not change the install record.
            _info.AdjustNow();

            Assert.NotNull(saved);
            Assert.Equal(saved, _info.GetInstallData());
        }

        [Fact]
        public void AdjustNowNeverGoesBackBeforeTheLastSeenTime()
        {
            var checkerPath = InstallPath(false) + @"\Checker";
            var before = ToSecond(DateTime.Now);
            var first = _info.AdjustNow();
            // The first call, with no stored checker time, returns the current clock.
            Assert.InRange(first, before, DateTime.Now);

            var later = ToSecond(DateTime.Now.AddDays(2));
            // A stored time two days ahead wins over the clock, and a second call still returns it
            // unchanged.
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, checkerPath, TimeBytes(later));
            Assert.Equal(later, _info.AdjustNow());
            Assert.Equal(later, _info.AdjustNow());

            // A stored time in the past is ignored, and the current clock is returned again.
            RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, checkerPath, TimeBytes(first.AddDays(-2)));
            before = ToSecond(DateTime.Now);
            Assert.InRange(_info.AdjustNow(), before, DateTime.Now);
        }
    }
}
