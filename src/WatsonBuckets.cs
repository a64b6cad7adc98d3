/*
 * Sequential struct for passing to native code: an init flag, an event type name and ten parameter
 * strings, each marshalled inline as a fixed-size character buffer.
 */
using System.Runtime.InteropServices;

namespace CommonUtilities
{
    /// <summary>
    /// LayoutKind.Sequential keeps declaration order, so fields must stay in the order the native
    /// side expects. CharSet.Auto picks Unicode on modern Windows, which sets the byte width of
    /// each inline buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct WatsonBuckets
    {
        internal int fInited;

        /// <summary>
        /// ByValTStr with SizeConst 255 embeds 255 characters including the terminating null, so
        /// strings longer than 254 characters are truncated when marshalled; the same applies to
        /// each param field below.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string pszEventTypeName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param0;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param2;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param3;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param4;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param5;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param6;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param7;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param8;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
        internal string param9;
    };
}
