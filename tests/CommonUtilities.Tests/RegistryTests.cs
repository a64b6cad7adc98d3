/*
 * Checks that RegistryHelper keeps values per root and path in an encrypted file at
 * SystemConfigDef.LinuxRegFilePath. SettingsFileBackup clears that file for each test and restores
 * its earlier bytes afterwards, and the collection keeps these tests apart because they share the
 * file and the RegistryHelper.Instance object.
 */
using System;
using System.IO;
using Xunit;

namespace CommonUtilities.Tests
{
    /// <summary>
    /// Keeps the settings file as it was before a test and puts it back afterwards.
    /// </summary>
    internal sealed class SettingsFileBackup : IDisposable
    {
        private readonly byte[] _content;

        public SettingsFileBackup()
        {
            _content = File.Exists(SystemConfigDef.LinuxRegFilePath) ? File.ReadAllBytes(SystemConfigDef.LinuxRegFilePath) : null;
            // Deleting the file gives each test a fresh start even when a file existed before.
            File.Delete(SystemConfigDef.LinuxRegFilePath);
        }

        public void Dispose()
        {
            // A null snapshot means no file existed before, so the one the test created is
            // removed.
            if (_content == null)
            {
                File.Delete(SystemConfigDef.LinuxRegFilePath);
            }
            else
            {
                File.WriteAllBytes(SystemConfigDef.LinuxRegFilePath, _content);
            }
        }
    }

    [Collection(ProcessStateCollection.Name)]
    public class RegistryTests
    {
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        [Fact]
        public void WrittenValuesAreReadBackFromTheEncryptedFile()
        {
            using (new SettingsFileBackup())
            {
                var port = string.Join(Sep, "Software", "TestVendor", "Port");
                var name = string.Join(Sep, "Software", "TestVendor", "Name");
                Assert.Null(RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, port));

                // A trailing separator on the path makes no difference when reading back, and the
                // int comes back as a long.
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, port + Sep, 8080);
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, name, "first");
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, name, "second");

                Assert.Equal(8080L, RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, port));
                Assert.Equal("second", RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, name + Sep));
                // LocalMachine and CurrentUser keep separate values under the same path.
                Assert.Null(RegistryHelper.Instance.Get(RegistryRoot.CurrentUser, name));
                // The stored text must not appear as plain text in the file.
                Assert.DoesNotContain("second", File.ReadAllText(SystemConfigDef.LinuxRegFilePath));
            }
        }

        [Fact]
        public void StoredValuesKeepTheirTypesAfterLaterWrites()
        {
            using (new SettingsFileBackup())
            {
                var blob = string.Join(Sep, "Software", "TestVendor", "Blob");
                // Writing another value later must leave the byte array as a byte array.
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.CurrentUser, blob, new byte[] { 1, 2, 3 });
                RegistryHelper.Instance.EnsureWrite(RegistryRoot.CurrentUser, string.Join(Sep, "Software", "TestVendor", "Name"), "a");

                Assert.Equal(new byte[] { 1, 2, 3 }, RegistryHelper.Instance.Get(RegistryRoot.CurrentUser, blob));
            }
        }

        [Fact]
        public void AnUnreadableFileReadsAsEmptyAndIsReplacedOnWrite()
        {
            using (new SettingsFileBackup())
            {
                var name = string.Join(Sep, "Software", "TestVendor", "Name");
                // Text that cannot be decrypted reads as holding no values instead of raising an
                // error.
                File.WriteAllText(SystemConfigDef.LinuxRegFilePath, "not encrypted");
                Assert.Null(RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, name));

                RegistryHelper.Instance.EnsureWrite(RegistryRoot.LocalMachine, name, "kept");
                Assert.Equal("kept", RegistryHelper.Instance.Get(RegistryRoot.LocalMachine, name));
            }
        }
    }
}
