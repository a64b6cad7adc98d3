/*
 * Tests helpers that keep process-wide static state: file-based version lookups that mocks can
 * override, a replaceable clock, type enumeration that survives load failures, a nesting suspend
 * counter and a forced garbage collection. Tests that change statics restore them in finally
 * blocks. The class joins ProcessStateCollection so xUnit does not run it alongside the other
 * classes in that collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using Xunit;

namespace CommonUtilities.Tests
{
    [Collection(ProcessStateCollection.Name)]
    public class HelperTests
    {
        /// <summary>
        /// Returns a fixed moment, so a test can tell the replacement apart from the system clock.
        /// </summary>
        class FixedClock : IDateTimeHelper
        {
            public DateTime GetNow()
            {
                return new DateTime(2001, 2, 3, 4, 5, 6);
            }
        }

        /// <summary>
        /// Inner can only be reached through a Holder.
        /// </summary>
        class Holder
        {
            public object Inner = new object();

            /// <summary>
            /// Even an empty finalizer puts the object on the finalization queue. That keeps Inner
            /// alive through a first collection until the finalizer has run.
            /// </summary>
            ~Holder()
            {
            }
        }

        /// <summary>
        /// The library under test provides a real file with version info.
        /// </summary>
        static readonly string LibraryFile = typeof(VersionHelper).Assembly.Location;

        [Fact]
        public void VersionIsReadFromTheFileUntilMocked()
        {
            var fileVersion = new Version(FileVersionInfo.GetVersionInfo(LibraryFile).FileVersion);
            try
            {
                Assert.Equal(fileVersion, VersionHelper.GetServerVersion(LibraryFile));

                // Once the server version is mocked, the lookup ignores the path, even one that
                // does not exist.
                VersionHelper.MockServerVersion(new Version(9, 1));
                Assert.Equal(new Version(9, 1), VersionHelper.GetServerVersion("missing.dll"));
                // The designer version still comes from the file, so the two mocks are
                // independent.
                Assert.Equal(fileVersion, VersionHelper.GetDesignerVersion(LibraryFile));

                VersionHelper.MockDesignerVersion(new Version(8, 2));
                Assert.Equal(new Version(8, 2), VersionHelper.GetDesignerVersion("missing.dll"));
                Assert.Equal(new Version(9, 1), VersionHelper.GetServerVersion("missing.dll"));
            }
            finally
            {
                // Passing null clears the mocks, so later tests read files again.
                VersionHelper.MockServerVersion(null);
                VersionHelper.MockDesignerVersion(null);
            }
        }

        [Fact]
        public void ClockCanBeReplacedAndFallsBackToTheSystemClock()
        {
            var saved = DateTimeHelper.Instance;
            try
            {
                DateTimeHelper.Instance = new FixedClock();
                Assert.Equal(new DateTime(2001, 2, 3, 4, 5, 6), DateTimeHelper.Instance.GetNow());

                // After null is assigned, Instance is expected to fall back to the system clock
                // rather than return null.
                DateTimeHelper.Instance = null;
                // Capturing the time before the call and reading DateTime.Now after it brackets
                // the result.
                var before = DateTime.Now;
                Assert.InRange(DateTimeHelper.Instance.GetNow(), before, DateTime.Now);
            }
            finally
            {
                DateTimeHelper.Instance = saved;
            }
        }

        [Fact]
        public void GetTypesKeepsTheTypesThatLoad()
        {
            Assert.Contains(typeof(SuspendManager), AssemblyHelper.GetTypes(typeof(SuspendManager).Assembly));

            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var baseName = "Base" + Guid.NewGuid().ToString("N");
                // The base assembly is saved to disk in the temp folder so a second assembly can
                // reference it.
                var baseAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(baseName), AssemblyBuilderAccess.Save, folder);
                var baseType = baseAssembly.DefineDynamicModule(baseName, baseName + ".dll").DefineType("BaseType", TypeAttributes.Public);
                baseType.CreateType();
                baseAssembly.Save(baseName + ".dll");

                var usingName = "Using" + Guid.NewGuid().ToString("N");
                var usingAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(usingName), AssemblyBuilderAccess.Save, folder);
                var module = usingAssembly.DefineDynamicModule(usingName, usingName + ".dll");
                // Derived inherits from a type in the base assembly, while Plain depends on
                // nothing outside its own assembly.
                module.DefineType("Derived", TypeAttributes.Public, baseType).CreateType();
                module.DefineType("Plain", TypeAttributes.Public).CreateType();
                usingAssembly.Save(usingName + ".dll");
                // Deleting the base file means Derived cannot load once the using assembly is
                // loaded from disk.
                File.Delete(Path.Combine(folder, baseName + ".dll"));

                var types = AssemblyHelper.GetTypes(Assembly.LoadFile(Path.Combine(folder, usingName + ".dll")));

                // Only Plain loads, and the failed type appears as a null entry instead of an
                // exception.
                Assert.Equal(new[] { "Plain" }, types.Where(t => t != null).Select(t => t.Name));
                Assert.Contains(null, types);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SuspendsNestAndExtraResumesAreIgnored()
        {
            // Two Suspend calls need two Resume calls before IsSuspended turns false.
            var manager = new SuspendManager();
            manager.Suspend();
            manager.Suspend();
            manager.Resume();
            Assert.True(manager.IsSuspended);
            manager.Resume();
            Assert.False(manager.IsSuspended);

            // This Resume comes with no Suspend still open, so it is ignored, and a single later
            // Suspend takes effect.
            manager.Resume();
            manager.Suspend();
            Assert.True(manager.IsSuspended);
        }

        [Fact]
        public void CollectReclaimsObjectsHeldOnlyByFinalizableOnes()
        {
            WeakReference inner = null;
            // Building the Holder on another thread keeps any local here from holding it.
            // trackResurrection true keeps the reference following Inner past finalization, so
            // IsAlive turns false only once the object is actually reclaimed.
            var thread = new Thread(() => inner = new WeakReference(new Holder().Inner, true));
            thread.Start();
            thread.Join();

            // One call is expected to reclaim Inner even though it outlived the first pass behind
            // a finalizable owner.
            GCHelper.Collect();

            Assert.False(inner.IsAlive);
        }
    }
}
