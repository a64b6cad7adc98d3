/*
 * Carries a server Version, a designer Version and a sameness flag that callers set.
 */
using System;

namespace CommonUtilities
{
    public class CheckDesignerVersionResult
    {
        public bool VersionIsSame { get; set; }

        public Version ServerVersion{get;set;}
        public Version DesignerVersion { get;set; }
    }
}
