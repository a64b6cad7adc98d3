using Forguncy.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommonUtilities
{
    /// <summary>
    /// Loads a plug-in assembly and, recursively, the references it cannot resolve, looking first
    /// in the plug-in's own folder and then in ReferenceSearchPath.
    /// </summary>
    public class AssemblyLoader
    {
        private readonly Dictionary<string, Assembly> _assemblies = new Dictionary<string, Assembly>();

        private List<string> _referenceSearchPathActure;

        public IEnumerable<string> ReferenceSearchPath { get; set; }

        public Assembly LoadAssembly(string filePath)
        {
            // The cache is keyed by the exact path string, so the same file reached through a
            // differently written path loads again.
            if (_assemblies.TryGetValue(filePath, out var existing))
            {
                return existing;
            }

            if (!File.Exists(filePath))
            {
                throw new IOException(string.Format("Cannot found specified assembly \"{0}\"", filePath));
            }

            // The search list is rebuilt on each call. TryLoadAssembly puts the caller's list back
            // after each nested call, so the plug-in's own folder stays first for the rest of the
            // scan.
            this._referenceSearchPathActure = new List<string>();
            if (ReferenceSearchPath != null)
            {
                this._referenceSearchPathActure.AddRange(ReferenceSearchPath);
            }

            this._referenceSearchPathActure.Insert(0, Path.GetDirectoryName(filePath));

            var thisOne = Assembly.LoadFrom(filePath);
            // It is cached before the references are walked, so a cycle of references ends at the
            // cache instead of recursing forever.
            _assemblies[filePath] = thisOne;

            foreach (var referece in thisOne.GetReferencedAssemblies())
            {
                // Compares full names, so a loaded assembly with a different version does not
                // count as already loaded.
                if (AppDomain.CurrentDomain.GetAssemblies().Any(loaded => loaded.GetName().FullName == referece.FullName))
                {
                    continue;
                }

                try
                {
                    //see if assembly is exist.
                    //no need to use return value, just want get exception :(
                    Assembly.Load(referece);
                }
                catch
                {
                    //When an assembly is not found on the probing paths, assemblyLoader.TryLoadAssembly will be called
                    //Here assemblyLoader.TryLoadAssembly will call assemblyLoader.LoadAssembly again, only when an exception occurs.
                    if (!TryLoadAssembly(referece))
                    {                                    
                        throw new IOException(string.Format(Resources.CustomFileDllNotFound, referece.Name));
                    }
                }
            }

            return thisOne;
        }

        /// <summary>
        /// Tries "&lt;Name&gt;.dll" in each search folder in order. Any failure, including a
        /// missing nested dependency, just moves on to the next folder.
        /// </summary>
        private bool TryLoadAssembly(AssemblyName referenceAssemblyName)
        {
            var searchPath = this._referenceSearchPathActure;
            foreach (var path in searchPath)
            {
                var appPath = Path.Combine(path, referenceAssemblyName.Name + ".dll");
                try
                {
                    this.LoadAssembly(appPath);
                    return true;
                }
                catch
                {
                    //ignore Exception
                }
                finally
                {
                    this._referenceSearchPathActure = searchPath;
                }
            }
            return false;
        }
    }
}
