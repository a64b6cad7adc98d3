/*
 * Reads and writes values by path under one of the roots in RegistryRoot, whose members mirror the
 * standard Windows registry hive names.
 */
using Forguncy.Common;

namespace CommonUtilities
{
    public interface IRegistry
    {
        void EnsureWrite(RegistryRoot root, string path, object value);
        object Get(RegistryRoot root, string path);
    }

        public enum RegistryRoot
    {
        ClassesRoot,
        CurrentConfig,
        CurrentUser,
        LocalMachine,
        PerformanceData,
        Users
    }
}
