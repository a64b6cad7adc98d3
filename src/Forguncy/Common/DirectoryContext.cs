/*
 * Gives the library a directory layer that can be swapped: DirectoryContext.Instance hands out one
 * shared IDirectoryContext, built as DirectoryContextImp on first read unless a caller has set
 * another. DirectoryContextImp passes each call unchanged to System.IO.Directory, so results and
 * exceptions are those of Directory.
 */
using System.IO;

namespace Forguncy.Common
{
    public class DirectoryContext
    {
        /// <summary>
        /// Lazy and not locked; setting Instance replaces the file system for every caller, for
        /// example with an in-memory one in tests.
        /// </summary>
        static IDirectoryContext _instance;

        public static IDirectoryContext Instance
        {
            get
            {
                // Two threads reading together before any set may each build one, and either may
                // end up stored; DirectoryContextImp has no fields, so both behave alike.
                if (_instance == null)
                {
                    _instance = new DirectoryContextImp();
                }
                return _instance;
            }
            // Assigning null makes the next read build a fresh DirectoryContextImp.
            set { _instance = value; }
        }
    }

    public class DirectoryContextImp : IDirectoryContext
    {
        public bool Exists(string path)
        {
            return Directory.Exists(path);
        }

        public string[] GetDirectories(string path)
        {
            return Directory.GetDirectories(path);
        }

        public string[] GetFiles(string path)
        {
            return Directory.GetFiles(path);
        }

        public void Delete(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }

        public void Move(string sourceDirName, string destDirName)
        {
            Directory.Move(sourceDirName, destDirName);
        }
    }
}
