/*
 * Exercises FileUtilities against a real directory tree under the temp path. Each test instance
 * creates its own unique root, Write builds files relative to it, and Tree lists the result for
 * comparison. Dispose clears read-only flags before deleting everything. xUnit builds a new
 * instance for every test, so no two tests share files. The tests cover copying with ignore lists
 * and sync, moving and merging, cleaning and removing folders, read-only flags, trimming old
 * files, path containment, unique-name checks and separator handling.
 */
using System;
using System.IO;
using System.Linq;
using Forguncy.Common;
using Xunit;

namespace CommonUtilities.Tests
{
    public class FileUtilitiesTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so every instance gets a distinct
        /// root name.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "fu-" + Guid.NewGuid().ToString("N"));

        public FileUtilitiesTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            // Several tests leave read-only files behind, and a recursive Directory.Delete fails
            // on read-only files on Windows, so the flags are cleared first.
            FileUtilities.MakeFolderNotReadOnly(_root);
            Directory.Delete(_root, true);
        }

        private string P(string relative)
        {
            return Path.Combine(_root, relative);
        }

        /// <summary>
        /// Creates any missing parent folders, so a nested path such as "s/sub/b.txt" takes a
        /// single call. It returns the full path so the result can go straight into FileUtilities
        /// calls.
        /// </summary>
        private string Write(string relative, string text)
        {
            var path = P(relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>
        /// Lists every file and folder below the given folder relative to it, for example
        /// root/d/sub/b.txt becomes sub/b.txt. Ordinal sorting gives the expected arrays a fixed
        /// order.
        /// </summary>
        private string[] Tree(string relative)
        {
            var folder = P(relative);
            return Directory.GetFileSystemEntries(folder, "*", SearchOption.AllDirectories)
                .Select(f => f.Substring(folder.Length + 1)).OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        private static bool IsReadOnly(string file)
        {
            return (File.GetAttributes(file) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
        }

        [Fact]
        public void CopyFolder_CopiesAndSyncsTheTreeLeavingIgnoredFilesAndFoldersAlone()
        {
            Write("s/a.txt", "a");
            Write("s/logo.PNG", "img");
            Write("s/sub/b.txt", "b");
            Write("s/sub/Skip.TXT", "no");
            Write("s/bin/c.txt", "no");
            Write("d/old.png", "kept");
            Write("d/cache/c.txt", "kept");
            Write("d/stale.txt", "gone");

            // The expected tree shows ".png" matched as an extension and "skip.txt" as a whole
            // name, both regardless of case. This is why logo.PNG and Skip.TXT are not copied, and
            // neither is the bin folder.
            FileUtilities.CopyFolder(P("s"), P("d"), new[] { ".png", "skip.txt" }, new[] { "bin", "cache" }, false, true);

            // stale.txt is gone because sync is on. The destination's own old.png and cache folder
            // survive because they match the ignore lists.
            Assert.Equal(new[] { "a.txt", "cache", "cache/c.txt", "old.png", "sub", "sub/b.txt" }, Tree("d"));
            Assert.Equal("b", File.ReadAllText(P("d/sub/b.txt")));
        }

        [Fact]
        public void CopyFolder_SyncRemovesExtrasAndOverwritesOnlyChangedOrForcedFiles()
        {
            Write("s/a.txt", "new");
            Write("s/same.txt", "src");
            Write("d/a.txt", "old content");
            Write("d/same.txt", "dst");
            Write("d/extra.txt", "x");
            Write("d/extraDir/y.txt", "y");
            // Both copies of same.txt get the same UTC write time, so they look unchanged even
            // though their contents differ.
            var time = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(P("s/same.txt"), time);
            File.SetLastWriteTimeUtc(P("d/same.txt"), time);
            // The target a.txt is read-only, so the copy has to overwrite it anyway.
            FileUtilities.MakeFileReadOnly(P("d/a.txt"));

            FileUtilities.CopyFolder(P("s"), P("d"), false, true);

            // Sync removes extra files and whole extra folders such as extraDir.
            Assert.Equal(new[] { "a.txt", "same.txt" }, Tree("d"));
            Assert.Equal("new", File.ReadAllText(P("d/a.txt")));
            // Still holding "dst" shows that a file with a matching write time is skipped when
            // overwriting is not forced.
            Assert.Equal("dst", File.ReadAllText(P("d/same.txt")));

            // With the first flag true, same.txt is overwritten despite the equal timestamps.
            FileUtilities.CopyFolder(P("s"), P("d"), true, false);

            Assert.Equal("src", File.ReadAllText(P("d/same.txt")));
        }

        [Fact]
        public void MoveFolder_MovesWholeTreeOrMergesIntoAnExistingTargetDroppingIgnoredEntries()
        {
            Write("s1/sub/a.txt", "a");
            // The parent "new" does not exist yet, so the move must create it.
            FileUtilities.MoveFolder(P("s1"), P("new/d1"));

            Assert.False(Directory.Exists(P("s1")));
            Assert.Equal("a", File.ReadAllText(P("new/d1/sub/a.txt")));

            Write("s2/a.txt", "moved");
            Write("s2/keep.log", "no");
            Write("s2/cache/c.txt", "no");
            Write("s2/sub/b.txt", "b");
            Write("d2/a.txt", "old");
            Write("d2/own.txt", "own");

            // Merges into an existing target. a.txt is replaced and own.txt is kept. The ignored
            // keep.log and cache are not carried over, yet s2 still disappears entirely.
            FileUtilities.MoveFolder(P("s2"), P("d2"), new[] { ".log" }, new[] { "cache" }, true);

            Assert.False(Directory.Exists(P("s2")));
            Assert.Equal(new[] { "a.txt", "own.txt", "sub", "sub/b.txt" }, Tree("d2"));
            Assert.Equal("moved", File.ReadAllText(P("d2/a.txt")));
        }

        [Fact]
        public void EnsureCleanFolderAndRemoveFolder_EmptyOrRemoveReadOnlyContentAndKeepSkippedFolders()
        {
            // A missing folder is created rather than reported.
            FileUtilities.EnsureCleanFolder(P("created"));
            Assert.True(Directory.Exists(P("created")));

            Write("f/a.txt", "a");
            FileUtilities.MakeFileReadOnly(Write("f/sub/ro.txt", "ro"));
            Write("f/keep/k.txt", "k");

            // a.txt is removed, and so is sub along with its read-only ro.txt. The skipped "keep"
            // folder stays untouched.
            FileUtilities.EnsureCleanFolder(P("f"), new[] { "keep" });

            Assert.Equal(new[] { "keep", "keep/k.txt" }, Tree("f"));

            FileUtilities.MakeFileReadOnly(Write("f/sub/ro.txt", "ro"));
            FileUtilities.RemoveFolder(P("f"));
            // The second call runs on a folder that no longer exists and must not throw.
            FileUtilities.RemoveFolder(P("f"));

            Assert.False(Directory.Exists(P("f")));
        }

        [Fact]
        public void ReadOnlyFlags_AreSetAndClearedPerFileAndAcrossAFolder()
        {
            var file = Write("r/a.txt", "a");
            var nested = Write("r/sub/b.txt", "b");

            FileUtilities.MakeFileReadOnly(file);
            FileUtilities.MakeFileReadOnly(nested);
            // A missing file is expected to pass without an exception.
            FileUtilities.MakeFileReadOnly(P("r/missing.txt"));
            Assert.True(IsReadOnly(file));
            Assert.True(IsReadOnly(nested));

            FileUtilities.MakeFileNotReadOnly(file);
            Assert.False(IsReadOnly(file));

            FileUtilities.MakeFileReadOnly(file);
            // Clears the flag recursively, which is why the nested file is cleared as well.
            FileUtilities.MakeFolderNotReadOnly(P("r"));
            Assert.False(IsReadOnly(file));
            Assert.False(IsReadOnly(nested));
        }

        [Fact]
        public void ReduceFilesByMaxCount_DeletesTheOldestFilesOfTheExtensionOnly()
        {
            // Gives 0.log through 3.log creation and write times one day apart, so 0.log is the
            // oldest.
            for (int i = 0; i < 4; i++)
            {
                var log = Write("logs/" + i + ".log", "x");
                var time = new DateTime(2020, 1, 1).AddDays(i);
                File.SetCreationTime(log, time);
                File.SetLastWriteTime(log, time);
            }
            Write("logs/old.txt", "x");
            // upper.LOG is newer than every numbered log. If it counted, keeping two would delete
            // 2.log. The expected tree keeps 2.log, so the extension match here is case-sensitive.
            Write("logs/upper.LOG", "x");

            // With a maximum of 2, the two oldest (0.log and 1.log) are deleted. The second call
            // allows 5, more than remain, so it deletes nothing.
            FileUtilities.ReduceFilesByMaxCount(P("logs"), ".log", 2);
            FileUtilities.ReduceFilesByMaxCount(P("logs"), ".log", 5);

            Assert.Equal(new[] { "2.log", "3.log", "old.txt", "upper.LOG" }, Tree("logs"));
        }

        [Fact]
        public void IsChildOf_ResolvesFullPathsIgnoresCaseAndNeedsASeparatorAfterTheRoot()
        {
            var app = P("App");

            Assert.True(FileUtilities.IsChildOf(app, Path.Combine(app, "x", "y.txt")));
            // The root counts as a child of itself.
            Assert.True(FileUtilities.IsChildOf(app, app));
            Assert.True(FileUtilities.IsChildOf(app + Path.DirectorySeparatorChar, Path.Combine(app, "y.txt")));
            Assert.True(FileUtilities.IsChildOf(app, Path.Combine(P("APP"), "y.txt")));
            // App2 starts with "App" but is not inside it, because a separator must follow the
            // root.
            Assert.False(FileUtilities.IsChildOf(app, Path.Combine(P("App2"), "y.txt")));
            // The ".." is resolved to a full path before comparing, which takes the path out of
            // App.
            Assert.False(FileUtilities.IsChildOf(app, Path.Combine(app, "..", "y.txt")));

            FileUtilities.CheckOwnerFolder(app, Path.Combine(app, "y.txt"));
            // Assert.Throws needs the exact type, so this expects a plain Exception.
            Assert.Throws<Exception>(() => FileUtilities.CheckOwnerFolder(app, Path.Combine(app, "..", "..", "y.txt")));
        }

        [Fact]
        public void IsUniqueFileName_NeedsGuidHyphensAndUnderscoreBeforeTheName()
        {
            // The default format is 36 characters with hyphens.
            var guid = Guid.NewGuid().ToString();

            Assert.True(FileUtilities.IsUniqueFileName(guid + "_a.png"));
            Assert.False(FileUtilities.IsUniqueFileName(guid));
            Assert.False(FileUtilities.IsUniqueFileName(guid + "-a.png"));
            Assert.False(FileUtilities.IsUniqueFileName(guid.Replace("-", "x") + "_a.png"));
            Assert.False(FileUtilities.IsUniqueFileName(" "));
        }

        [Fact]
        public void GetSafePathCombine_TurnsBothSeparatorStylesIntoThePlatformOne()
        {
            var s = Path.DirectorySeparatorChar;

            // Both backslash and forward slash become the platform separator in either argument.
            Assert.Equal("a" + s + "b" + s + "c" + s + "d.txt", FileUtilities.GetSafePathCombine("a\\b", "c/d.txt"));
        }
    }
}
