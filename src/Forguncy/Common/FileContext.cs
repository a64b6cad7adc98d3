/*
 * Gives the library a file layer that can be swapped: FileContext.Instance returns one shared
 * IFileContext, built as FileContextImp on first read unless a caller has set another.
 * FileContextImp forwards each call unchanged to System.IO.File, so a missing file or a denied
 * access surfaces as the exception File itself throws.
 */
using System.IO;
using System.Text;

namespace Forguncy.Common
{
    public class FileContext
    {
        /// <summary>
        /// Lazy and not locked; setting Instance replaces the file system for every caller, for
        /// example with an in-memory one in tests.
        /// </summary>
        static IFileContext _instance;

        public static IFileContext Instance
        {
            get
            {
                // Two threads reading together before any set may each build one, and either may
                // end up stored; FileContextImp has no fields, so both behave alike.
                if (_instance == null)
                {
                    _instance = new FileContextImp();
                }
                return _instance;
            }
            // Assigning null restores the default: the next read builds a new FileContextImp.
            set { _instance = value; }
        }
    }

    public class FileContextImp : IFileContext
    {
        public bool Exists(string path)
        {
            return File.Exists(path);
        }

        public FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(path);
        }

        public void SetAttributes(string path, FileAttributes fileAttributes)
        {
            File.SetAttributes(path, fileAttributes);
        }

        public void Delete(string path)
        {
            File.Delete(path);
        }

        /// <summary>
        /// With overwrite false, an existing destination makes File.Copy throw IOException.
        /// </summary>
        public void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            File.Copy(sourceFileName, destFileName, overwrite);
        }

        public void Move(string sourceFileName, string destFileName)
        {
            File.Move(sourceFileName, destFileName);
        }

        /// <summary>
        /// Creates the file when it is absent and appends otherwise, writing with the given
        /// encoding.
        /// </summary>
        public void AppendAllText(string path, string contents, Encoding encoding)
        {
            File.AppendAllText(path, contents, encoding);
        }
    }
}
