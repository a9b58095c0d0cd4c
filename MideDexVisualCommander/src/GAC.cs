/*
 * Looks up an assembly's path in the global assembly cache through the fusion.dll assembly cache
 * COM interface. QueryAssemblyInfo creates the cache object and passes it an ASSEMBLY_INFO holding
 * a preallocated path buffer. It returns the path it gets back, or null if either native call
 * fails.
 */
using System.Runtime.InteropServices;

namespace MideDex.VisualCommander
{
    class NativeMethods
    {
        [DllImport("fusion.dll")]
        internal static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, uint dwReserved);
    }

    class GAC
    {
        /// <summary>
        /// Path buffer length in characters, matching the Windows MAX_PATH limit.
        /// </summary>
        const int MAX_PATH = 260;
        const int S_OK = 0;

        /// <summary>
        /// Asks fusion to validate the assembly's files during the lookup.
        /// </summary>
        const uint QUERYASMINFO_FLAG_VALIDATE = 0x00000001;

        public static string QueryAssemblyInfo(string assemblyName)
        {
            IAssemblyCache pCache = null;
            int hr = NativeMethods.CreateAssemblyCache(out pCache, 0);
            if (hr != S_OK)
            {
                return null;
            }
            ASSEMBLY_INFO info = new ASSEMBLY_INFO();
            info.cchBuf = MAX_PATH;
            // The string is filled with 260 null characters so the marshaled buffer has room for
            // the path, and cchBuf tells fusion its size.
            info.pszCurrentAssemblyPathBuf = new string('\0', MAX_PATH);
            hr = pCache.QueryAssemblyInfo(QUERYASMINFO_FLAG_VALIDATE, assemblyName, ref info);
            // The caller sees any HRESULT other than S_OK, including one for a name not found in
            // the cache, only as null.
            if (hr != S_OK)
            {
               return null;
            }
            return info.pszCurrentAssemblyPathBuf;
        }
    }
}

namespace MideDex.VisualCommander
{
    /// <summary>
    /// The fusion assembly cache, as fusion.h declares it; only QueryAssemblyInfo is called.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    interface IAssemblyCache
    {
        /// <summary>
        /// Members are declared in the interface's vtable order, and calls are dispatched by slot
        /// position, so removing or reordering members would make calls reach the wrong native
        /// method.
        /// </summary>
        [PreserveSig]
        int UninstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, System.IntPtr pRefData, out uint pulDisposition);
        [PreserveSig]
        int QueryAssemblyInfo(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName, ref ASSEMBLY_INFO pAsmInfo);
        [PreserveSig]
        int CreateAssemblyCacheItem(uint dwFlags, System.IntPtr pvReserved, out System.IntPtr ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);
        [PreserveSig]
        int CreateAssemblyScavenger(out System.IntPtr ppAsmScavenger);
        [PreserveSig]
        int InstallAssembly(uint dwFlags, [MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath, System.IntPtr pRefData);
    }

    /// <summary>
    /// Sequential Unicode layout, so the fields marshal in the native struct's order with a
    /// wide-character path string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    struct ASSEMBLY_INFO
    {
        public uint cbAssemblyInfo;
        public uint dwAssemblyFlags;
        public ulong uliAssemblySizeInKB;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pszCurrentAssemblyPathBuf;
        public uint cchBuf;
    }
}
