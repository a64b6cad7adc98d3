/*
 * Packs a folder into a zip archive and can cut that archive into fixed-size numbered volume
 * files, and reverses this by joining the volumes and extracting them. CompressDirectory runs
 * ZipFolder into an intermediate file named Full, then SplitFiles writes volumes 0, 1, 2 … beside
 * it and deletes Full. UnCompress rebuilds Full from those volumes with CombinFile before
 * extracting it. ZipFolder walks the source tree through EnumAllFiles and EnumEmptyFolders and
 * keys every path by its slash-separated relative name. It then either builds a new archive or
 * makes an existing one match the folder through UpdateZipFile, leaving out any path that an
 * optional filter rejects.
 */
using Forguncy.Common;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Collections.Generic;

namespace CommonUtilities
{
    public class CompressHelper
    {
        /// <summary>
        /// Opens the archive read-only and returns the named entry's whole content as text, using
        /// StreamReader's default decoding. The entry must exist, because GetEntry returns null for
        /// a missing name and Open is called on the result directly.
        /// </summary>
        public static string ReadFileFromZip(string zipFile, string fileName)
        {
            using (ZipArchive zipArchive = ZipFile.Open(zipFile, ZipArchiveMode.Read))
            {
                using (var stream = zipArchive.GetEntry(fileName).Open())
                {
                    using (var sr = new StreamReader(stream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }

        /// <summary>
        /// volumeSize is the byte size of each volume; passing 0 makes SplitFiles use 1 MiB.
        /// </summary>
        public static void CompressDirectory(string inFolder, string outFolder, int volumeSize = 0)
        {
            Directory.CreateDirectory(outFolder);
            // Full is only an intermediate archive, and SplitFiles deletes it once the numbered
            // volumes exist. If a file of this name is already present, ZipFolder updates it
            // instead of creating a new one.
            string fullFileName = Path.Combine(outFolder, "Full");
            ZipFolder(fullFileName, inFolder);
            SplitFiles(outFolder, fullFileName, volumeSize);
        }

        public static void UnCompress(string inFolder, string outFolder)
        {
            string fullFileName = Path.Combine(inFolder, "Full");
            // CombinFile creates Full with FileMode.CreateNew, so this throws if a file named Full
            // is already in inFolder.
            CombinFile(inFolder, fullFileName);
            ZipFile.ExtractToDirectory(fullFileName, outFolder);
        }

        public static void UnCompressBakeFile(string inFile, string outFolder)
        {
            ZipFile.ExtractToDirectory(inFile, outFolder);
        }

        /// <summary>
        /// Rebuilds the archive by appending files named 0, 1, 2 … in numeric order. The number of
        /// volumes read equals the count of files in inFolder, taken before combinFile is created,
        /// so inFolder must hold only the volumes written by SplitFiles.
        /// </summary>
        private static void CombinFile(string inFolder, string combinFile)
        {
            string[] files = Directory.GetFiles(inFolder);
            using (FileStream fsWrite = new FileStream(combinFile, FileMode.CreateNew, FileAccess.Write))
            {
                for (int i = 0; i < files.Length; i++)
                {
                    // Names are built from the index instead of being taken from files, because
                    // GetFiles returns paths in no guaranteed numeric order; "10" could come
                    // before "2".
                    byte[] bytes = File.ReadAllBytes(Path.Combine(inFolder, i.ToString()));
                    fsWrite.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// Cuts fileName into consecutive chunks written as files 0, 1, 2 … in folder, then deletes
        /// fileName. Example with the default 1 MiB and a 2,621,440-byte file: volumes 0 and 1 hold
        /// 1,048,576 bytes each. The remaining 524,288 bytes are fewer than the volume size, so the
        /// last chunk shrinks to that and volume 2 brings the remainder to zero.
        /// </summary>
        public static void SplitFiles(string folder, string fileName, int volumeSize = 0)
        {
            int iFileNumber = 0;
            int iVolumeSize = volumeSize == 0 ? 1024 * 1024 : volumeSize;
            using (FileStream fsRead = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                long fileLength = fsRead.Length;

                // A do-while, so an empty input still produces one file: a fileLength of 0 sets
                // the chunk size to 0, writes an empty volume 0 and exits.
                do
                {
                    if (fileLength < iVolumeSize)
                    {
                        // Only the final chunk is shortened. The cast cannot overflow, because
                        // fileLength is below an int value here.
                        iVolumeSize = (int)fileLength;
                    }

                    fileLength -= iVolumeSize;
                    byte[] buffer = new byte[iVolumeSize];
                    fsRead.Read(buffer, 0, iVolumeSize);
                    File.WriteAllBytes(Path.Combine(folder, iFileNumber.ToString()), buffer);

                    iFileNumber++;
                }
                while (fileLength != 0);
            }

            File.Delete(fileName);
        }

        /// <summary>
        /// Extracts the archive at the given path into the folder that contains it, then deletes
        /// the archive.
        /// </summary>
        public static void UnCompressPublishFile(string publishFileDirectory)
        {
            ZipFile.ExtractToDirectory(publishFileDirectory, Path.GetDirectoryName(publishFileDirectory));
            FileUtilities.DeleteFile(publishFileDirectory);
        }

        //压缩指定文件夹
        public static void ZipFolder(string fileName, string folder, string[] skipFiles, string[] skipFolders)
        {
            // A file is rejected when its name exactly matches an entry of skipFiles, compared
            // case-sensitively. A directory is rejected when its last path segment matches
            // skipFolders, and its whole subtree is then left out because it is not descended
            // into. A null list skips nothing.
            ZipFolder(fileName, folder, (path, isFile) =>
            {
                if (isFile)
                {
                    //跳过指定的文件
                    if (skipFiles != null)
                    {
                        var file = Path.GetFileName(path);
                        if (skipFiles.Any(i => i == file))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    //获取文件夹名
                    var folderName = Path.GetFileName(path);
                    if (skipFolders != null && skipFolders.Any(i => i == folderName))
                    {
                        return false;
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Builds a fresh archive at fileName, or, when one already exists, updates it so its
        /// entries mirror the folder. Both dictionaries map the archive entry name (the relative
        /// path with forward slashes) to the full source path.
        /// </summary>
        public static void ZipFolder(string fileName, string folder, Func<string, bool, bool> filter = null)
        {
            //如果目标文件夹不存在，创建它
            FileUtilities.EnsureExistFolder(Path.GetDirectoryName(fileName));
            ZipArchiveMode mode = ZipArchiveMode.Create;
            if (File.Exists(fileName))
            {
                mode = ZipArchiveMode.Update; // 如果文件存在，更新文件，否则创建文件
            }

            var allFiles = EnumAllFiles(folder, filter);
            //使空文件夹可被压缩
            var emptyFolders = EnumEmptyFolders(folder, filter);

            var folderFullPath = Path.GetFullPath(folder);
            // Relative names use '/' so they compare equal to the existing entry names, which
            // UpdateZipFile normalizes the same way.
            var savingFileDic = allFiles.ToDictionary(f => GetRelativePath(f, folderFullPath), f => f);
            var savingFolderDic = emptyFolders.ToDictionary(f => GetRelativePath(f, folderFullPath), f => f);
            using (ZipArchive archive = ZipFile.Open(fileName, mode))
            {
                if (mode == ZipArchiveMode.Create)
                {
                    CreateZipFile(savingFileDic, savingFolderDic, archive);
                }
                else
                {
                    UpdateZipFile(folder, savingFileDic, savingFolderDic, archive);
                }
            }
        }

        /// <summary>
        /// Lazily yields accepted files, depth first: a folder's own files come first, then those
        /// of each accepted subfolder.
        /// </summary>
        private static IEnumerable<string> EnumAllFiles(string folder, Func<string, bool, bool> filter)
        {
            var names = Directory.GetFiles(folder);
            foreach (var file in names)
            {
                if (filter == null || filter(file, true))
                {
                    yield return file;
                }
            }

            var directs = Directory.GetDirectories(folder);
            foreach (var direct in directs)
            {
                if (filter == null || filter(direct, false))
                {
                    foreach (var item in EnumAllFiles(direct, filter))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Yields accepted folders that have no entries at all and recurses into non-empty ones.
        /// Emptiness is judged on the raw directory contents, before the filter is applied to them.
        /// Empty folders need explicit entries ending in '/', because a zip holds no folder
        /// otherwise.
        /// </summary>
        private static IEnumerable<string> EnumEmptyFolders(string folder, Func<string, bool, bool> filter)
        {
            var directs = Directory.GetDirectories(folder);
            foreach (var direct in directs)
            {
                if (filter == null || filter(direct, false))
                {
                    if (Directory.EnumerateFileSystemEntries(direct).Any())
                    {
                        foreach (var item in EnumEmptyFolders(direct, filter))
                        {
                            yield return item;
                        }
                    }
                    else
                    {
                        yield return direct;
                    }
                }
            }
        }

        /// <summary>
        /// Makes an existing archive match the folder in three passes. The first keeps, replaces or
        /// deletes each existing entry, the second adds source files that have no entry, and the
        /// third adds an entry for each empty folder that lacks one.
        /// </summary>
        private static void UpdateZipFile(string tempFolder, Dictionary<string, string> savingFileDic, Dictionary<string, string> savingFolderDic, ZipArchive archive)
        {
            //source里是所有已有的文件
            var savedFileDic = archive.Entries.ToList().ToDictionary(i => i.FullName.Replace("\\", "/"), i => i);
            foreach (var arch in savedFileDic)
            {
                //看该文件是否在保存地子目录中存在，存在的话比较该文件差别
                if (arch.Key.EndsWith("/"))
                {
                    // A folder entry is kept as long as that folder exists on disk under
                    // tempFolder, whether or not it is still empty.
                    if (Directory.Exists(Path.Combine(tempFolder, arch.Key.Substring(0, arch.Key.Length - 1))) == false)
                    {
                        arch.Value.Delete();
                    }
                }
                else
                {
                    string newFile;
                    if (savingFileDic.TryGetValue(arch.Key, out newFile))
                    {
                        FileInfo fi = new FileInfo(newFile);
                        if (fi.Length == arch.Value.Length)
                        {
                            // 20,000,000 ticks of 100 ns make 2 seconds. Equal length plus a write
                            // time within that window counts as unchanged, and the entry is kept
                            // as it is.
                            if (Math.Abs(fi.LastWriteTime.Ticks - arch.Value.LastWriteTime.Ticks) <= 20000000) // 误差允许2s
                                continue;
                        }

                        //说明有更新，现将文件删除，再重新写入
                        arch.Value.Delete();
                        CreateEntryFromFile(archive, arch.Key, newFile);
                    }
                    else
                    {
                        //已保存的文件新目录中不存在，需要将其从归档中删除
                        arch.Value.Delete();
                    }
                }
            }

            // The lookup uses the snapshot taken before the first pass. Files replaced there are
            // already in it, so they are not written twice.
            foreach (var file in savingFileDic)
            {
                //需要保存的文件不存在，需要把已有的文件新目录中的文件写入归档
                if (savedFileDic.ContainsKey(file.Key) == false)
                {
                    CreateEntryFromFile(archive, file.Key, file.Value);
                }
            }

            foreach (var dic in savingFolderDic)
            {
                // Folder entries are stored with a trailing '/', so the relative folder name gets
                // that suffix before the lookup.
                if (savedFileDic.ContainsKey(dic.Key + "/") == false)
                {
                    archive.CreateEntry(dic.Key + "/");
                }
            }
        }

        private static void CreateZipFile(Dictionary<string, string> savingFileDic, Dictionary<string, string> savingFolderDic, ZipArchive archive)
        {
            foreach (var file in savingFileDic)
            {
                CreateEntryFromFile(archive, file.Key, file.Value);
            }

            foreach (var dic in savingFolderDic)
            {
                archive.CreateEntry(dic.Key + "/");
            }
        }

        /// <summary>
        /// DLLs and the three listed image formats are stored with NoCompression, and every other
        /// file gets the library's default level. The extension is lower-cased first, so .PNG
        /// matches too.
        /// </summary>
        private static void CreateEntryFromFile(ZipArchive archive, string entryName, string file)
        {
            // dll 和 绝大部分图片都不能进行压缩，已经是压缩格式了，再压缩会变大
            var extension = Path.GetExtension(file)?.ToLower();
            if (extension == ".dll" || extension == ".jpg" || extension == ".gif" || extension == ".png")
            {
                archive.CreateEntryFromFile(file, entryName, CompressionLevel.NoCompression);
            }
            else
            {
                archive.CreateEntryFromFile(file, entryName);
            }
        }

        /// <summary>
        /// Strips the folder prefix by its length and normalizes separators. Example: folder
        /// C:\data and file C:\data\sub\a.txt give \sub\a.txt, then /sub/a.txt, then sub/a.txt.
        /// </summary>
        private static string GetRelativePath(string file, string folderFullPath)
        {
            var result = Path.GetFullPath(file).Substring(folderFullPath.Length);
            result = result.Replace("\\", "/");
            if (result.StartsWith("/"))
            {
                result = result.Substring(1);
            }

            return result;
        }
    }
}
