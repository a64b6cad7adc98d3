namespace Forguncy.Common
{
    /// <summary>
    /// The directory operations FileUtilities goes through, so that callers can swap the file
    /// system.
    /// </summary>
    public interface IDirectoryContext
    {
        bool Exists(string path);

        string[] GetDirectories(string path);

        string[] GetFiles(string path);

        void Delete(string path, bool recursive);

        void CreateDirectory(string path);

        void Move(string sourceDirName, string destDirName);
    }
}
