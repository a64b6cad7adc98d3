/*
 * Data classes serialized into encrypted license text: a server license entry, and a plugin
 * license that groups plugin GUID and version entries under a server key.
 */
using System.Collections.Generic;

namespace CommonUtilities
{
    internal class LicenseInfo
    {
        public string ServerLicenseKey { get; set; }
        public string CopyrightInfo { get; set; }
        /// <summary>
        /// Defaults to this machine's name whenever an instance is created, unless deserialization
        /// supplies another value.
        /// </summary>
        public string ComputerName { get; set; } = System.Environment.MachineName;
        public System.DateTime? TermTime { get; set; }
        public ForguncySystemInfo ForguncySystem { get; set; }
    }


    internal class PlugInLicense
    {
        public string ServerLicenseKey { get; set; }
        /// <summary>
        /// Starts null; a license returned for a missing file leaves it unset.
        /// </summary>
        public List<PlugInDetail> plugInDetails { get; set; }
    }

    internal class PlugInDetail
    {
        public string Guid { get; set; }
        public string Version { get; set; }
        public string Name { get; set; }
    }
}
