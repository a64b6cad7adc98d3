/*
 * Static helpers for file and directory maintenance. They recognise GUID-prefixed names, toggle
 * read-only flags, and clear, copy, mirror and move folder trees. They also sweep per-user working
 * folders, compare two trees, trim old files and normalise path separators. Many existence checks,
 * deletes, copies and moves go through FileContext.Instance and DirectoryContext.Instance, while
 * some branches call System.IO directly. Recursive operations strip the read-only flag before
 * deleting or overwriting, and several single-file helpers swallow exceptions so one locked file
 * does not stop a batch. CopyFolder and MoveFolderInternal share one skip rule: an existing target
 * with equal length and equal UTC write time is left alone unless overwriting is forced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Forguncy.Common
{
  public static class FileUtilities
  {
    /// <summary>
    /// A single comma-and-space separated string of dotted, lower-case extensions, not an array; a
    /// caller testing an extension has to split it or match against it as text.
    /// </summary>
    public const string ImageExtensions = ".art, .bmp, .cmx, .cod, .dib, .gif, .ico, .ief, .jfif, .jpe, .jpeg, .jpg, .pbm, .pgm, .png, .pnm, .pnz, .ppm, .ras, .rf, .rgb, .svg, .tif, .tiff, .wbmp, .xbm, .xpm, .xwd";

    /// <summary>
    /// These offsets follow the hyphenated 8-4-4-4-12 GUID text form, e.g.
    /// xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx.
    /// </summary>
    public const int GUID_INDEX0 = 8; // GUID 中第一个 - 的位置
    public const int GUID_INDEX1 = 13; // GUID 中第二个 - 的位置
    public const int GUID_INDEX2 = 18; // GUID 中第三个 - 的位置
    public const int GUID_INDEX3 = 23; // GUID 中第四个 - 的位置
    public const int GUID_LENGTH = 36; // GUID 长度
    public const int GUID_FILENAME_POSITION = 37; // 唯一文件名的格式为 {guid}_{filename}, _ 后第一个字符的索引是 37

    /// <summary>
    /// Checks only the shape of the prefix: hyphens at the four GUID offsets and '_' at index 36.
    /// The other 32 characters are not tested for hex digits, and since Length &gt; 36 is enough, a
    /// 37-character string ending in the underscore passes with an empty name after it.
    /// </summary>
    public static bool IsUniqueFileName(string str)
    {
      if (string.IsNullOrWhiteSpace(str))
      {
        return false;
      }

      if (str.Length > GUID_LENGTH && str[GUID_LENGTH] == '_' && str[GUID_INDEX0] == '-' && str[GUID_INDEX1] == '-' && str[GUID_INDEX2] == '-' && str[GUID_INDEX3] == '-')
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Clears just the ReadOnly bit and keeps every other attribute; a missing or already writable
    /// file is left untouched, so calling it before each delete or overwrite costs only the checks.
    /// </summary>
    public static void MakeFileNotReadOnly(string fileName)
    {
      if (FileContext.Instance.Exists(fileName) && (FileContext.Instance.GetAttributes(fileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
      {
        FileAttributes attr = FileContext.Instance.GetAttributes(fileName);
        attr = attr & ~FileAttributes.ReadOnly;
        FileContext.Instance.SetAttributes(fileName, attr);
      }
    }

    /// <summary>
    /// Lists all files in every subfolder through System.IO directly, then clears each file's flag
    /// through FileContext; the folders' own attributes are not changed.
    /// </summary>
    public static void MakeFolderNotReadOnly(string folder)
    {
      if (Directory.Exists(folder))
      {
        string[] fileNames = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
        foreach (string f in fileNames)
        {
          MakeFileNotReadOnly(f);
        }
      }
    }

    /// <summary>
    /// Deletes each per-user working folder under %ProgramData% except workingFolder and any whose
    /// name starts with PluginCache, then empties the older cache folder under the system temp
    /// path, creating it if absent. Admin and non-admin sessions use differently named user
    /// folders, so only the folder matching the current session's role is swept.
    /// </summary>
    public static void DeleteForguncyTempFiles(string workingFolder)
    {
      string tempFolderName = CommonUtilities.SystemUserHelper.IsAdmin ? Environment.UserName + "-579CA8C7" : Environment.UserName;

      // 清理所有用户可能的工作目录
      string userTempFolder = Path.Combine(Environment.ExpandEnvironmentVariables(@"%programdata%"), "Forguncy", tempFolderName);
      // Stays empty when the user folder is absent, so the loop below does nothing.
      string[] folders = new string[0];
      if (Directory.Exists(userTempFolder))
      {
        // 领班可能会遇到，一个 Windows 用户登录两个应用使用，导致临时目录正在使用，但确实无法操作这些正在使用的临时文件
        // 我们这里直接忽略这种情况带来的错误
        folders = DirectoryContext.Instance.GetDirectories(userTempFolder);
      }
      
      foreach (var folder in folders)
      {
        // workingFolder must be in the same full-path form that GetDirectories returns, because
        // this is plain ordinal string inequality; a differently cased path or one with a trailing
        // separator would not match.
        if (workingFolder != folder && !Path.GetFileName(folder).StartsWith("PluginCache"))
        {
          // Emptying first strips read-only flags and deletes item by item, so the recursive
          // delete that follows mostly meets an empty folder; DeleteFolder ignores any failure.
          EnsureCleanFolder(folder);
          DeleteFolder(folder);
        }
      }

      // 清理旧的工作目录
      string forguncyTempFolder = Path.Combine(Path.GetTempPath(), "Forguncy", "ForguncyCacheFiles");
      // Keeps the folder itself and removes only its contents.
      EnsureCleanFolder(forguncyTempFolder);
    }

    /// <summary>
    /// Mirror of MakeFileNotReadOnly: sets only the ReadOnly bit, and does nothing for a missing or
    /// already read-only file.
    /// </summary>
    public static void MakeFileReadOnly(string fileName)
    {
      if (FileContext.Instance.Exists(fileName) && (FileContext.Instance.GetAttributes(fileName) & FileAttributes.ReadOnly) != FileAttributes.ReadOnly)
      {
        FileAttributes attr = FileContext.Instance.GetAttributes(fileName);
        attr |= FileAttributes.ReadOnly;
        FileContext.Instance.SetAttributes(fileName, attr);
      }
    }

    /// <summary>
    /// Deletes the files in path, clearing read-only first and ignoring per-file errors, then
    /// recurses into subfolders not named in skipfolders with deleteFolder true so they are removed
    /// once emptied. skipfolders matches by folder name and applies only at this top level, because
    /// recursive calls pass null. The folder itself is removed only when deleteFolder is set and
    /// its own name is not in skipfolders.
    /// </summary>
    private static void ClearFolder(string path, bool deleteFolder = false, string[] skipfolders=null)
    {
      if (DirectoryContext.Instance.Exists(path))
      {
        var files = GetFiles(path);
        foreach (var f in files)
        {
          try
          {
            MakeFileNotReadOnly(f);
            if (FileContext.Instance.Exists(f))
            {
              FileContext.Instance.Delete(f);
            }
          }
          catch (Exception)
          {
          }
        }

        // Unlike GetFiles, listing subfolders is not wrapped, so an error here propagates to the
        // caller.
        var dirs = DirectoryContext.Instance.GetDirectories(path);
        foreach (var dir in dirs)
        {
          if (skipfolders == null || !skipfolders.Contains( Path.GetFileName(dir)))
          {
            ClearFolder(dir, true);
          }
        }

        if (deleteFolder)
        {
          if (skipfolders != null && skipfolders.Contains(Path.GetFileName(path)))
          {
            return;
          }
          DeleteFolder(path);
        }
      }
    }

    /// <summary>
    /// Recursive delete that swallows every exception, so a locked item can leave the folder partly
    /// in place with no signal to the caller.
    /// </summary>
    public static void DeleteFolder(string path)
    {
      try
      {
        if (DirectoryContext.Instance.Exists(path))
        {
          DirectoryContext.Instance.Delete(path, true);
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Afterwards path exists: an existing folder is emptied but kept, with top-level names in
    /// skipfolders preserved, and a missing one is created. Deletion errors inside are ignored, so
    /// emptying is best effort.
    /// </summary>
    public static void EnsureCleanFolder(string path, string[] skipfolders= null)
    {
      if (DirectoryContext.Instance.Exists(path))
      {
        ClearFolder(path, false, skipfolders);
      }
      else
      {
        DirectoryContext.Instance.CreateDirectory(path);
      }
    }

    public static void EnsureExistFolder(string path)
    {
      if (string.IsNullOrEmpty(path))
      {
        return;
      }
      if (!DirectoryContext.Instance.Exists(path))
      {
        DirectoryContext.Instance.CreateDirectory(path);
      }
    }

    /// <summary>
    /// Returns null rather than an empty array when the folder is missing, so callers must
    /// null-check.
    /// </summary>
    public static string[] GetAllFiles(string path)
    {
      if (DirectoryContext.Instance.Exists(path))
      {
        return DirectoryContext.Instance.GetFiles(path);
      }

      return null;
    }

    public static void CreateFolder(string path)
    {
      if (DirectoryContext.Instance.Exists(path))
      {
        return;
      }

      DirectoryContext.Instance.CreateDirectory(path);
    }

    /// <summary>
    /// Unlike DeleteFolder, this empties the folder item by item first and reports a failing final
    /// delete through TraceHelper. A missing folder returns at once.
    /// </summary>
    public static void RemoveFolder(string path)
    {
      if (DirectoryContext.Instance.Exists(path))
      {
        ClearFolder(path, false);
      }
      else
      {
        return;
      }

      try
      {
        DirectoryContext.Instance.Delete(path, true);
      }
      catch (Exception ex)
      {
        CommonUtilities.TraceHelper.TraceException(ex, null, "RemoveFolder");
      }
    }

    /// <summary>
    /// Makes targetPath mirror originPath: copies with overwrite when the origin exists, otherwise
    /// deletes the target, so a removed source also removes its copy. Read-only is cleared first so
    /// that both the overwrite and the delete can proceed. Exceptions are not caught here.
    /// </summary>
    public static void SynchronizeSingleFile(string originPath, string targetPath)
    {
      if (FileContext.Instance.Exists(targetPath))
      {
        MakeFileNotReadOnly(targetPath);
      }
      string dir = Path.GetDirectoryName(targetPath);

      // GetDirectoryName gives empty or null for a bare file name or a root, and then no folder is
      // created.
      if (!string.IsNullOrEmpty(dir) && !DirectoryContext.Instance.Exists(dir))
      {
        DirectoryContext.Instance.CreateDirectory(dir);
      }
      if (FileContext.Instance.Exists(originPath))
      {
        FileContext.Instance.Copy(originPath, targetPath, true);
      }
      else if (FileContext.Instance.Exists(targetPath))
      {
        FileContext.Instance.Delete(targetPath);
      }
    }

    // 移除 dPath 下存在但是 Spath 不存在的文件
    private static void RemoveNoSameFiles(string sPath, string dPath, Func<string, bool, bool> filter)
    {
      // The default comparer is ordinal and case-sensitive: Readme.txt in dPath and README.txt in
      // sPath count as different names, so the former is deleted.
      var srFiles = new HashSet<string>(GetFiles(sPath).Select(i => Path.GetFileName(i)));
      var dFiles = GetFiles(dPath).Select(i => Path.GetFileName(i));
      List<string> needDelFiles = new List<string>();
      foreach (var dFile in dFiles)
      {
        if (!srFiles.Contains(dFile))
        {
          // The filter gets the bare file name here, whereas CopyFolder passes it full source
          // paths.
          if (filter ==null || filter(dFile, true))
          {
            needDelFiles.Add(dFile);
          }
        }
      }

      foreach (var needDelFile in needDelFiles)
      {
        var file = Path.Combine(dPath, needDelFile);
        MakeFileNotReadOnly(file);
        if (FileContext.Instance.Exists(file))
        {
          FileContext.Instance.Delete(file);
        }
      }
    }

    // 移除 dPath 下存在但是 Spath 不存在的文件夹
    private static void RemoveNoSameFolder(string sPath, string dPath, Func<string, bool, bool> filter)
    {
      var srDirs = new HashSet<string>(Directory.GetDirectories(sPath).Select(i => Path.GetFileName(i)));
      var dDirs = Directory.GetDirectories(dPath).Select(i => Path.GetFileName(i));
      List<string> needDelDirs = new List<string>();
      foreach (var dDir in dDirs)
      {
        if (!srDirs.Contains(dDir))
        {
          if (filter == null || filter(dDir, false))
          {
            needDelDirs.Add(dDir);
          }
        }
      }

      foreach (var needDelDir in needDelDirs)
      {
        FileUtilities.EnsureCleanFolder(Path.Combine(dPath, needDelDir));
        DirectoryContext.Instance.Delete(Path.Combine(dPath, needDelDir), true);
      }
    }

    /// <summary>
    /// 复制文件夹 filter == true的时候  保留
    /// </summary>
    /// <param name="sPath"></param>
    /// <param name="dPath"></param>
    /// <param name="overWriteSameFile"></param>
    /// <param name="removeNoSameFiles">同步文件(删除源文件夹不存在的文件和目录)</param>
    /// <param name="filter">过滤条件  path file 保留吧</param>
    public static void CopyFolder(string sPath, string dPath, bool overWriteSameFile, bool removeNoSameFiles,
      Func<string, bool, bool> filter
      )
    {
      // With a missing source nothing happens, and the destination is not created.
      if (!DirectoryContext.Instance.Exists(sPath))
      {
        return;
      }

      if (!DirectoryContext.Instance.Exists(dPath))
      {
        DirectoryContext.Instance.CreateDirectory(dPath);
      }

      // With removeNoSameFiles each level becomes a mirror: extra files go here, extra folders
      // after the files are copied, and each recursive call repeats this for its subfolder.
      if (removeNoSameFiles)
      {
        // 如果首先原文件不存在这个文件，删除目标文件夹下的文件
        RemoveNoSameFiles(sPath, dPath, filter);
      }

      foreach (var file in GetFiles(sPath))
      {
        FileInfo fileInfo = null;
        FileInfo targetFileInfo = null;
        var target = dPath + Path.DirectorySeparatorChar + Path.GetFileName(file);

        // 未定义 filter 或 filter 保留该文件
        if (filter== null || filter(file,true))
        {
          bool isExist = File.Exists(target);
          if (isExist)
          {
            fileInfo = new FileInfo(file);
            targetFileInfo = new FileInfo(target);
          }

          // overWriteSameFile 必须搭配下方的检查，否则XLSX或DOCX 这样的文件始终无法通过
          if (!overWriteSameFile & isExist && fileInfo?.Length == targetFileInfo?.Length && fileInfo?.LastWriteTimeUtc == targetFileInfo?.LastWriteTimeUtc)
          {
            continue;
          }

          // If stripping read-only or the first copy throws, the copy is tried once more in the
          // catch; a second failure propagates.
          try
          {
            FileUtilities.MakeFileNotReadOnly(target); // 去掉文件的 ReadOnly 属性，否则会出现权限异常！
            FileContext.Instance.Copy(file, target, true);
          }
          catch
          {
            FileContext.Instance.Copy(file, target, true);
          }
        }
      }

      if (removeNoSameFiles)
      {
        // 如果首先原文件不存在这个文件，删除目标文件夹下的文件夹
        RemoveNoSameFolder(sPath, dPath, filter);
      }
      // 递归copy dir
      foreach (string dir in Directory.GetDirectories(sPath))
      {
        // 未定义 filter 或 filter 保留该目录
        if (filter== null || filter( dir,false))
        {
          CopyFolder(dir, dPath + Path.DirectorySeparatorChar + Path.GetFileName(dir), overWriteSameFile,
            removeNoSameFiles, filter
          );
        }
      }
    }

    public static void CopyFolder(string sPath, string dPath, bool overWriteSameFile=false, bool removeNoSameFiles = false)
    {
      CopyFolder(sPath, dPath, overWriteSameFile, removeNoSameFiles, null);
    }

    /// <summary>
    /// Builds a filter from the ignore lists. A file is dropped when IsMatchIgnoreFile matches it,
    /// case-insensitively; a folder is dropped when its name is exactly in ignoreDirs, which is
    /// case-sensitive. With removeNoSameFiles, the same filter also keeps ignored entries in the
    /// destination from being deleted.
    /// </summary>
    public static void CopyFolder(string sPath, string dPath, string[] ignoreFiles, string[] ignoreDirs, bool overWriteSameFile=false, bool removeNoSameFiles = false)
    {
      CopyFolder(sPath, dPath, overWriteSameFile, removeNoSameFiles,
        (path, isFile) =>
        {
          if (isFile)
          {
            if (ignoreFiles != null && IsMatchIgnoreFile(ignoreFiles, path))
            {
              return false;
            }
          }
          else if (ignoreDirs != null && ignoreDirs.Contains(Path.GetFileName(path)))
          {
            return false;
          }

          return true;
        });
    }

    /// <summary>
    /// Entries starting with '.' match by suffix; others must equal the whole file name, both after
    /// ToLower. E.g. with {".LOG", "thumbs.db"}: app.Log matches the first, Thumbs.DB the second,
    /// and db.thumbs neither.
    /// </summary>
    private static bool IsMatchIgnoreFile(string[] ignoreFiles, string file)
    {
      if (ignoreFiles == null)
      {
        return false;
      }
      foreach (var ignore in ignoreFiles)
      {
        var fileName = Path.GetFileName(file).ToLower();
        var lowerIgnore = ignore.ToLower();
        if (lowerIgnore.StartsWith("."))
        {
          if (fileName.EndsWith(lowerIgnore))
          {
            return true;
          }
        }
        else if (fileName == lowerIgnore)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Swallows every failure, so the caller cannot tell whether the file moved.
    /// </summary>
    public static void MoveFile(string sourceFileName, string destFileName)
    {
      try
      {
        FileContext.Instance.Move(sourceFileName, destFileName);
      }
      catch
      {
      }
    }

    /// <summary>
    /// Errors such as a locked file are swallowed, and the read-only flag is not cleared here.
    /// </summary>
    public static void DeleteFile(string fileName)
    {
      try
      {
        // 此处不用File.Exists是为了让测试更容易
        if (FileContext.Instance.Exists(fileName))
        {
          FileContext.Instance.Delete(fileName);
        }
      }
      catch
      {
      }
    }

    /// <summary>
    /// Runs cmd's del /f in an elevated, hidden process and waits for it. Double quotes are removed
    /// from the path because the path is wrapped in quotes on the command line; a null path becomes
    /// empty.
    /// </summary>
    public static void UacDeleteFile(string path)
    {
      CreateHiddeUACCmd(string.Format(@"/C del ""{0}"" /f", path?.Replace("\"", string.Empty)));
    }

    /// <summary>
    /// The trailing * after the target makes xcopy treat it as a file rather than prompting
    /// file-or-directory; /y suppresses overwrite prompts and /r lets read-only targets be
    /// overwritten.
    /// </summary>
    public static void UacCopyFile(string sourcePath, string targetPath)
    {
      CreateHiddeUACCmd(string.Format(@"/C xcopy ""{0}"" ""{1}*"" /y/r", sourcePath?.Replace("\"", string.Empty), targetPath?.Replace("\"", string.Empty)));
    }

    public static void CopyFile(string sourceFileName, string destFileName, bool overwrite = true)
    {
      try
      {
        FileContext.Instance.Copy(sourceFileName, destFileName, overwrite);
      }
      catch
      {
      }
    }

    public static void CreateHiddeUACCmd(string arguments)
    {
      CreateHiddeUACProcess("cmd", arguments);
    }

    /// <summary>
    /// The runas verb asks Windows for elevation, and Process.Start throws if the user declines.
    /// The process runs hidden and the call blocks until it exits.
    /// </summary>
    public static void CreateHiddeUACProcess(string application, string arguments)
    {
      ProcessStartInfo info = new ProcessStartInfo(application, arguments);
      info.Verb = "runas";
      info.CreateNoWindow = true;
      info.WindowStyle = ProcessWindowStyle.Hidden;
      Process process = Process.Start(info);
      process.WaitForExit();
    }

    public static void CopyIfSourceExists(string sourceFileName, string targetFileName)
    {
      try
      {
        if (FileContext.Instance.Exists(sourceFileName))
        {
          FileContext.Instance.Copy(sourceFileName, targetFileName, true);
        }
      }
      catch
      {
      }
    }

    public static bool Exists(string fileName)
    {
      return FileContext.Instance.Exists(fileName);
    }

    /// <summary>
    /// Throws a plain Exception when file does not resolve to ownerFolder or a path under it, as
    /// decided by IsChildOf.
    /// </summary>
    public static void CheckOwnerFolder(string ownerFolder, string file)
    {
      if (!IsChildOf(ownerFolder, file))
      {
        throw new Exception("File is valid");
      }
    }

    /// <summary>
    /// Both paths are made absolute, which resolves . and .., and lower-cased, so the test ignores
    /// case. A separator is appended to root so that siblings sharing a prefix fail: for root
    /// C:\data, C:\data2\x is false, while C:\data\x and C:\data itself are true.
    /// </summary>
    public static bool IsChildOf(string root, string path)
    {
      root = Path.GetFullPath(root).ToLower();
      path = Path.GetFullPath(path).ToLower();
      if (path == root || path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar))
      {
        return true;
      }
      return false;
    }

    public static void AppendAllText(string path, string contents, System.Text.Encoding encoding)
    {
      FileContext.Instance.AppendAllText(path, contents, encoding);
    }

    /// <summary>
    /// sPath到dPath 文件循环补全迁移（同名文件则覆盖）
    /// 同目录下移动导致文件夹改名，跨目录则修改文件
    /// </summary>
    /// <param name="sPath"></param>
    /// <param name="dPath"></param>
    /// <param name="overWriteSameFile"></param>
    public static void MoveFolder(string sPath, string dPath, bool overWriteSameFile = false)
    {
      MoveFolder(sPath, dPath, null, null, overWriteSameFile);
    }

    /// <summary>
    /// sPath到dPath 文件循环补全迁移（同名文件则覆盖）
    /// 同目录下移动导致文件夹改名，跨目录则修改文件
    /// </summary>
    /// <param name="sPath"></param>
    /// <param name="dPath"></param>
    /// <param name="ignoreFiles"></param>
    /// <param name="ignoreDirs"></param>
    /// <param name="overWriteSameFile"></param>
    public static void MoveFolder(string sPath, string dPath, string[] ignoreFiles, string[] ignoreDirs, bool overWriteSameFile = false)
    {
      // Roots are compared case-insensitively. Different roots, such as C:\ and D:\, take the
      // copy-then-delete route because a directory move cannot cross volumes; the same root moves
      // entries directly.
      var sourcePathRoot = Path.GetPathRoot(Path.GetFullPath(sPath))?.ToLower();
      var targetPahtRoot = Path.GetPathRoot(Path.GetFullPath(dPath))?.ToLower();

      if (sourcePathRoot != targetPahtRoot)
      {
        // removeNoSameFiles is false, so extra files already in dPath stay. Ignored files and
        // folders are not copied, yet they are deleted with sPath just after.
        CopyFolder(sPath, dPath, ignoreFiles, ignoreDirs, overWriteSameFile, false);
        EnsureCleanFolder(sPath);
        DeleteFolder(sPath);
        return;
      }

      // dPath must have a parent. Creating it lets the whole-folder move in MoveFolderInternal
      // succeed when dPath itself is missing.
      var parent = Directory.GetParent(dPath);

      if (!parent.Exists)
      {
        DirectoryContext.Instance.CreateDirectory(parent.FullName);
      }
      MoveFolderInternal(sPath, dPath, ignoreFiles, ignoreDirs, overWriteSameFile);
    }

    /// <summary>
    /// When dPath is missing, the whole source folder is moved in one step and the ignore lists are
    /// not applied. Otherwise files are moved one by one, with recursion into subfolders not named
    /// in ignoreDirs. Finally sPath is deleted together with anything left in it, such as ignored
    /// files or files skipped as equal.
    /// </summary>
    public static void MoveFolderInternal(string sPath, string dPath, string[] ignoreFiles, string[] ignoreDirs, bool overWriteSameFile = false)
    {
      FileInfo fileInfo = null;
      FileInfo targetFileInfo = null;
      if (!DirectoryContext.Instance.Exists(sPath))
      {
        return;
      }

      if (!DirectoryContext.Instance.Exists(dPath))
      {
        DirectoryContext.Instance.Move(sPath, dPath);
        return;
      }

      foreach (var file in GetFiles(sPath))
      {
        var target = dPath + Path.DirectorySeparatorChar + Path.GetFileName(file);

        if (!IsMatchIgnoreFile(ignoreFiles,file))
        {
          bool isExist = File.Exists(target);
          if (!isExist)
          {
            FileContext.Instance.Move(file, target);
          }
          else
          {
            if (isExist)
            {
              fileInfo = new FileInfo(file);
              targetFileInfo = new FileInfo(target);
            }

            // overWriteSameFile 必须搭配下方的检查，否则XLSX或DOCX 这样的文件始终无法通过
            if (!overWriteSameFile & isExist && fileInfo?.Length == targetFileInfo?.Length && fileInfo?.LastWriteTimeUtc == targetFileInfo?.LastWriteTimeUtc)
            {
              continue;
            }

            // DeleteFile and MoveFile swallow their own errors; a file that fails to move stays in
            // sPath and is removed by the cleanup below.
            try
            {
              DeleteFile(target);
              MoveFile(file, target);
            }
            catch
            {
              DeleteFile(target);
              MoveFile(file, target);
            }
          }
        }
      }

      foreach (string dir in Directory.GetDirectories(sPath))
      {
        if (ignoreDirs == null || !ignoreDirs.Contains(Path.GetFileName(dir)))
        {
          MoveFolderInternal(dir, dPath + Path.DirectorySeparatorChar + Path.GetFileName(dir), ignoreFiles, ignoreDirs, overWriteSameFile);
        }
      }

      EnsureCleanFolder(sPath);
      DeleteFolder(sPath);
    }

    /// <summary>
    /// Logs and returns an empty array instead of throwing, so clearing and copying treat an
    /// unreadable folder as empty.
    /// </summary>
    private static string[] GetFiles(string path)
    {
      try
      {
        return Directory.GetFiles(path);
      }
      catch (Exception e)
      {
        CommonUtilities.TraceHelper.TraceException(e, null, "GetFiles");
        return new string[0];
      }
    }

    /// <summary>
    /// Two trees count as the same when they hold the same set of relative file paths and every
    /// pair has equal length and UTC write time; contents are not read. Two missing folders compare
    /// equal, since both dictionaries are empty.
    /// </summary>
    internal static bool IsSameFolder(string designerPluginGlobalCacheFolder, string pluginFolder)
    {
      Dictionary<string, string> cacheDic = GetDicByRelatedPath(designerPluginGlobalCacheFolder);
      Dictionary<string, string> pluginDic = GetDicByRelatedPath(pluginFolder);
      if (cacheDic.Count != pluginDic.Count)
      {
        return false;
      }

      foreach (var kv in cacheDic)
      {
        if (!pluginDic.TryGetValue(kv.Key, out var pluginFile))
        {
          return false;
        }

        if (!File.Exists(kv.Value) || !File.Exists(pluginFile))
        {
          return false;
        }
        FileInfo cacheFileInfo = new FileInfo(kv.Value);
        FileInfo pluginFileInfo = new FileInfo(pluginFile);

        if (cacheFileInfo?.Length == pluginFileInfo?.Length && cacheFileInfo?.LastWriteTimeUtc == pluginFileInfo?.LastWriteTimeUtc)
        {
          continue;
        }

        return false;
      }

      return true;
    }

    /// <summary>
    /// Keys are paths relative to folder, e.g. C:\p and C:\p\a\b.dll give \a\b.dll; values are the
    /// paths as listed. A trailing separator on folder drops the leading one from the keys, so both
    /// folders passed to IsSameFolder must use the same form. Keys compare case-sensitively.
    /// </summary>
    private static Dictionary<string, string> GetDicByRelatedPath(string folder)
    {
      Dictionary<string, string> result = new Dictionary<string, string>();
      if (!Directory.Exists(folder))
      {
        return result;
      }
      string[] fileNames = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
      string prefix = Path.GetFullPath(folder);
      foreach (var f in fileNames)
      {
        string fullPath = Path.GetFullPath(f);
        string relatedPath = fullPath.Substring(prefix.Length);
        result.Add(relatedPath, f);
      }
      return result;
    }

    /// <summary>
    /// Keeps the newest maxCount files by creation time and deletes the rest. extension must
    /// include the dot and match case exactly, since FileInfo.Extension is compared with ==. E.g.
    /// twelve .log files with maxCount 10 lose the two oldest; a maxCount of 0 or less deletes all
    /// matching files.
    /// </summary>
    public static void ReduceFilesByMaxCount(string folder, string extension, int maxCount)
    {
      var logs = Directory.GetFiles(folder).Select(f => new FileInfo(f)).Where(f => f.Extension == extension);

      int oldCount = logs.Count();

      if (oldCount > maxCount)
      {
        var logsDelete = logs.OrderBy(f => f.CreationTime).Take(oldCount - maxCount);

        foreach (var log in logsDelete)
        {
          FileUtilities.DeleteFile(log.FullName);
        }
      }
    }

    /// <summary>
    /// Rewrites the other platform's separator to the local one: backslashes become / on Unix and
    /// macOS, and forward slashes become \ elsewhere. A null path throws.
    /// </summary>
    public static string GetSafeDirPath(string path)
    {
      if (Environment.OSVersion.Platform == PlatformID.Unix ||
        Environment.OSVersion.Platform == PlatformID.MacOSX)
      {
        path = path.Replace('\\', Path.DirectorySeparatorChar);
      }
      else
      {
        path = path.Replace('/', Path.DirectorySeparatorChar);
      }

      return path;
    }

    /// <summary>
    /// Normalises each part in place, so an array passed directly by the caller is modified before
    /// the parts are combined.
    /// </summary>
    public static string GetSafePathCombine(params string[] paths)
    {
      for (int i = 0; i < paths.Length; i++)
      {
        paths[i] = GetSafeDirPath(paths[i]);
      }
      return Path.Combine(paths);
    }
  }
}
