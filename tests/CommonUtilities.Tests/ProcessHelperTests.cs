/*
 * Runs ProcessHelper and INetFwManger against real child processes, a built stub server and stub
 * firewall tools found through PATH, so the tests rely on a Unix host with /bin/sh, /bin/true and
 * /etc/os-release. The class joins the non-parallel collection because the firewall test rewrites
 * the process-wide PATH and another environment variable. Blocking starts are raced against a
 * delay, so a hang fails the test instead of stalling the run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class ProcessHelperTests
    {
        [Fact]
        public async Task StartServer_StartsTheServerWhichConnectsToThePipe()
        {
            // Depends on the stub project having been built in Debug for net10.0; the returned
            // process is expected to run to a zero exit code.
            var dll = Path.Combine(RemoteServiceFixture.RepoRoot, "stubs", "ServerStub", "bin", "Debug", "net10.0", "ServerStub.dll");

            var start = Task.Run(() => ProcessHelper.StartServer(dll, "http://localhost:5000", "/srv/app"));
            Assert.Same(start, await Task.WhenAny(start, Task.Delay(60000)));
            using (var process = await start)
            {
                Assert.NotNull(process);
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public async Task StartServer_ServerThatExitsWithoutConnecting_GivesNull()
        {
            // A file in a freshly named temp folder does not exist, so the server cannot start and
            // StartServer must give null.
            var dll = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "Missing.dll");

            var start = Task.Run(() => ProcessHelper.StartServer(dll, "http://localhost:5000", "/srv/app"));

            Assert.Same(start, await Task.WhenAny(start, Task.Delay(60000)));
            Assert.Null(await start);
        }

        [Fact]
        public void GetProcessStartInfo_OnUnixRunsTheDllWithDotnet()
        {
            // With the third argument true, the ".exe" path is swapped for ".dll", quoted and
            // placed before the given arguments, and "dotnet" becomes the program.
            var info = ProcessHelper.GetProcessStartInfo("/opt/server/Server.exe", "\"a b\" c", true);

            Assert.Equal("dotnet", info.FileName);
            Assert.Equal("\"/opt/server/Server.dll\" \"a b\" c", info.Arguments);
            Assert.False(info.UseShellExecute);
            Assert.True(info.CreateNoWindow);
        }

        /// <summary>
        /// A quoted executable may contain spaces; an unclosed quote or blank text fails with both
        /// outputs null. Leading blanks, tabs included, are skipped and the argument text is
        /// trimmed at its ends while the double space inside is kept.
        /// </summary>
        [Theory]
        [InlineData("\"/usr/my app\" -a  -b ", true, "/usr/my app", "-a  -b")]
        [InlineData("\"/usr/my app\"", true, "/usr/my app", null)]
        [InlineData("\"/usr/my app -a", false, null, null)]
        [InlineData("  ls\t-l", true, "ls", "-l")]
        [InlineData("ls", true, "ls", null)]
        [InlineData(" ", false, null, null)]
        public void ParseCommandLine_SplitsExecutableAndArguments(string commandLine, bool ok, string executable, string arguments)
        {
            Assert.Equal(ok, ProcessHelper.ParseCommandLine(commandLine, out var exe, out var args));
            Assert.Equal(executable, exe);
            Assert.Equal(arguments, args);
        }

        [Fact]
        public void TryProcessStart_ReturnsExitCodeAndTagsStartFailures()
        {
            // A null process gives -1; otherwise the child's exit code is returned.
            Assert.Equal(-1, ProcessHelper.TryProcessStart(null));
            using (var process = new Process { StartInfo = new ProcessStartInfo("/bin/sh", "-c \"exit 3\"") { UseShellExecute = false } })
            {
                Assert.Equal(3, ProcessHelper.TryProcessStart(process));
            }

            // A start failure is rethrown as Win32Exception carrying two Data flags, both false
            // here, about whether the executable exists as given and in the current directory.
            using (var missing = new Process { StartInfo = new ProcessStartInfo("no-such-tool-" + Guid.NewGuid().ToString("N")) { UseShellExecute = false } })
            {
                var ex = Assert.Throws<Win32Exception>(() => ProcessHelper.TryProcessStart(missing));
                Assert.Equal(false, ex.Data["ExecutableExist"]);
                Assert.Equal(false, ex.Data["ExecutableExistInCurrentDirectory"]);
            }
        }

        [Fact]
        public void TryOpenWithWindows_ReportsWhetherTheProcessStarted()
        {
            Assert.True(ProcessHelper.TryOpenWithWindows(new ProcessStartInfo("/bin/true") { UseShellExecute = false }));
            Assert.False(ProcessHelper.TryOpenWithWindows(new ProcessStartInfo("/no/such/file") { UseShellExecute = false }));
            // Null start info and an empty path both give false rather than throwing.
            Assert.False(ProcessHelper.TryOpenWithWindows((ProcessStartInfo)null));
            Assert.False(ProcessHelper.TryOpenWithWindows(""));
        }

        [Fact]
        public void SetFireWallRules_OpensThePortWithTheDistributionsTool()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            var log = Path.Combine(dir, "firewall.log");
            var path = Environment.GetEnvironmentVariable("PATH");
            var savedLog = Environment.GetEnvironmentVariable("FIREWALL_STUB_LOG");
            try
            {
                // The stub directory goes first in PATH so its tools are found before any system
                // ones, and they write each command line to the file named by FIREWALL_STUB_LOG.
                Environment.SetEnvironmentVariable("PATH", Path.Combine(RemoteServiceFixture.RepoRoot, "stubs", "firewall") + Path.PathSeparator + path);
                Environment.SetEnvironmentVariable("FIREWALL_STUB_LOG", log);

                INetFwManger.SetFireWallRules("Web server", 8123);

                // Ubuntu hosts expect one ufw rule; any other distribution expects the permanent
                // firewall-cmd rule followed by a reload.
                var expected = File.ReadAllText("/etc/os-release").ToLower().Contains("ubuntu")
                    ? new[] { "ufw allow 8123/tcp" }
                    : new[] { "firewall-cmd --zone=public --add-port=8123/tcp --permanent", "firewall-cmd --reload" };
                Assert.Equal(expected, File.ReadAllLines(log));
            }
            finally
            {
                // Both variables are restored even when an assertion fails, because later tests in
                // the process read them.
                Environment.SetEnvironmentVariable("PATH", path);
                Environment.SetEnvironmentVariable("FIREWALL_STUB_LOG", savedLog);
                Directory.Delete(dir, true);
            }
        }
    }
}
