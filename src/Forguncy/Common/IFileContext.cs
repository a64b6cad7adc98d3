using System.IO;
using System.Text;

namespace Forguncy.Common
{
    /// <summary>
    /// The file operations FileUtilities goes through, so that callers can swap the file system.
    /// </summary>
    public interface IFileContext
    {
        bool Exists(string path);

        FileAttributes GetAttributes(string path);

        void SetAttributes(string path, FileAttributes fileAttributes);

        void Delete(string path);

        void Copy(string sourceFileName, string destFileName, bool overwrite);

        void Move(string sourceFileName, string destFileName);

        void AppendAllText(string path, string contents, Encoding encoding);
    }
}
