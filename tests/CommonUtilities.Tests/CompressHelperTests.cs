/*
 * Checks CompressHelper against real files: splitting a folder into numbered volumes and joining
 * them back, cutting one file into pieces, rejecting a volume folder with a stray file, zipping
 * with skip lists, updating an existing zip in place, and extracting a published zip. xUnit builds
 * a new instance for each test, so the constructor gives every test its own empty folder and
 * Dispose deletes it with everything inside.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace CommonUtilities.Tests
{
    public class CompressHelperTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps parallel or leftover runs from sharing a folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ch-" + Guid.NewGuid().ToString("N"));

        public CompressHelperTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Writes text under _root, creating missing parent folders first, and returns the full
        /// path; relative may use forward slashes, as in "in/a.txt".
        /// </summary>
        private string Write(string relative, string text)
        {
            var path = Path.Combine(_root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        private static string[] Entries(string zip)
        {
            using (var archive = ZipFile.OpenRead(zip))
            {
                // Ordinal sorting makes the expected arrays independent of culture and of the
                // order the archive stores its entries in.
                return archive.Entries.Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }

        [Fact]
        public void CompressDirectory_SplitsIntoVolumesThatUnCompressBackToTheSameFolder()
        {
            // A fixed seed gives the same 5000 bytes each run; random bytes hardly compress, so
            // the archive stays well above 1024 bytes and must split into several volumes.
            var bytes = new byte[5000];
            new Random(7).NextBytes(bytes);
            var input = Path.Combine(_root, "in");
            Directory.CreateDirectory(Path.Combine(input, "sub"));
            // An empty folder checks that folders holding no files survive the round trip.
            Directory.CreateDirectory(Path.Combine(input, "empty"));
            File.WriteAllBytes(Path.Combine(input, "data.bin"), bytes);
            File.WriteAllText(Path.Combine(input, "sub", "a.txt"), "alpha");
            var volumes = Path.Combine(_root, "volumes");

            CompressHelper.CompressDirectory(input, volumes, 1024);

            var names = Directory.GetFiles(volumes).Select(Path.GetFileName).ToArray();
            Assert.True(names.Length > 1);
            // Volumes are named 0, 1, 2 and so on with no gaps; names are sorted as numbers so
            // that "10" comes after "9".
            Assert.Equal(Enumerable.Range(0, names.Length).Select(i => i.ToString()), names.OrderBy(n => int.Parse(n)));
            // Every volume but the last is exactly the volume size; only the last may be shorter.
            Assert.All(Enumerable.Range(0, names.Length - 1), i => Assert.Equal(1024, new FileInfo(Path.Combine(volumes, i.ToString())).Length));

            var output = Path.Combine(_root, "out");
            CompressHelper.UnCompress(volumes, output);

            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(output, "data.bin")));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(output, "sub", "a.txt")));
            Assert.True(Directory.Exists(Path.Combine(output, "empty")));
        }

        [Fact]
        public void SplitFiles_CutsExactMultiplesWithoutEmptyTailAndDefaultsToOneMebibyte()
        {
            var file = Path.Combine(_root, "big");
            File.WriteAllBytes(file, new byte[2048]);
            var folder = Path.Combine(_root, "exact");
            Directory.CreateDirectory(folder);

            // 2048 bytes at 1024 per piece gives exactly the pieces 0 and 1, with no empty third
            // piece, and the source file is deleted afterwards.
            CompressHelper.SplitFiles(folder, file, 1024);

            Assert.False(File.Exists(file));
            Assert.Equal(new[] { "0", "1" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));

            File.WriteAllBytes(file, new byte[3000]);
            var single = Path.Combine(_root, "single");
            Directory.CreateDirectory(single);
            // With the default piece size, 3000 bytes fit into one piece named 0.
            CompressHelper.SplitFiles(single, file);

            Assert.Equal(3000, new FileInfo(Path.Combine(single, "0")).Length);
            Assert.Single(Directory.GetFiles(single));
        }

        [Fact]
        public void UnCompress_FailsWhenTheVolumeFolderHoldsAnExtraFile()
        {
            Write("in/a.txt", "alpha");
            var volumes = Path.Combine(_root, "volumes");
            CompressHelper.CompressDirectory(Path.Combine(_root, "in"), volumes);
            // A file whose name is not a volume number makes UnCompress throw
            // FileNotFoundException instead of being passed over.
            File.WriteAllText(Path.Combine(volumes, "readme"), "x");

            Assert.Throws<FileNotFoundException>(() => CompressHelper.UnCompress(volumes, Path.Combine(_root, "out")));
        }

        [Fact]
        public void ZipFolder_LeavesOutSkippedFilesAndFoldersAndCreatesTheTargetFolder()
        {
            Write("src/keep.txt", "kept");
            Write("src/skip.txt", "no");
            Write("src/sub/skip.txt", "no");
            Write("src/sub/inner.txt", "inner");
            // A skipped folder name such as "bin" drops its whole subtree, while a skipped file
            // name matches at any depth, as sub/skip.txt shows.
            Write("src/bin/x.dll", "no");
            // A folder that holds only skipped files gets no entry at all, unlike the truly empty
            // folder below, which appears as "empty/".
            Write("src/onlyskipped/skip.txt", "no");
            Directory.CreateDirectory(Path.Combine(_root, "src", "empty"));
            // The zip's parent folder does not exist yet; ZipFolder has to create it.
            var zip = Path.Combine(_root, "missing", "pack.zip");

            CompressHelper.ZipFolder(zip, Path.Combine(_root, "src"), new[] { "skip.txt" }, new[] { "bin" });

            // Entry names use "/" between parts, and folder entries end with "/".
            Assert.Equal(new[] { "empty/", "keep.txt", "sub/inner.txt" }, Entries(zip));
            Assert.Equal("inner", CompressHelper.ReadFileFromZip(zip, "sub/inner.txt"));
        }

        [Fact]
        public void ZipFolder_UpdatesAnExistingZipToMatchTheFolder()
        {
            Write("src/same.txt", "same");
            Write("src/changed.txt", "old");
            Write("src/removed.txt", "gone");
            Directory.CreateDirectory(Path.Combine(_root, "src", "oldEmpty"));
            var zip = Path.Combine(_root, "pack.zip");
            CompressHelper.ZipFolder(zip, Path.Combine(_root, "src"));

            Write("src/changed.txt", "new and longer");
            File.Delete(Path.Combine(_root, "src", "removed.txt"));
            Directory.Delete(Path.Combine(_root, "src", "oldEmpty"));
            Write("src/added/new.txt", "added");
            Directory.CreateDirectory(Path.Combine(_root, "src", "newEmpty"));
            // The second call rewrites the existing zip: changed content is replaced, the removed
            // file and the removed empty folder are dropped, and the new file and new empty folder
            // are added.
            CompressHelper.ZipFolder(zip, Path.Combine(_root, "src"));

            Assert.Equal(new[] { "added/new.txt", "changed.txt", "newEmpty/", "same.txt" }, Entries(zip));
            Assert.Equal("new and longer", CompressHelper.ReadFileFromZip(zip, "changed.txt"));
            Assert.Equal("same", CompressHelper.ReadFileFromZip(zip, "same.txt"));
        }

        [Fact]
        public void UnCompressBakeAndPublishFile_ExtractTheZipAndThePublishFileIsRemoved()
        {
            Write("src/a.txt", "alpha");
            var zip = Path.Combine(_root, "pub", "app.zip");
            CompressHelper.ZipFolder(zip, Path.Combine(_root, "src"));

            // UnCompressBakeFile extracts into the given folder and leaves the zip in place, which
            // the next call still needs.
            CompressHelper.UnCompressBakeFile(zip, Path.Combine(_root, "bake"));
            // UnCompressPublishFile extracts into the zip's own folder "pub" and then deletes the
            // zip.
            CompressHelper.UnCompressPublishFile(zip);

            Assert.Equal("alpha", File.ReadAllText(Path.Combine(_root, "bake", "a.txt")));
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(_root, "pub", "a.txt")));
            Assert.False(File.Exists(zip));
        }
    }
}
