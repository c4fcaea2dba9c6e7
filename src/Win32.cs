using System;
using System.Runtime.InteropServices;
using System.Text;

namespace talnelor
{
    /// <summary>
    /// Windows shell functions (shlwapi) used for the library's ordering and file lookups.
    /// </summary>
    public static class Win32
    {
        public const int ASSOCSTR_EXECUTABLE = 2;

        /// <summary>
        /// Compares as Explorer does: digits by numeric value, so "file2" comes before "file10".
        /// </summary>
        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int StrCmpLogicalW(string psz1, string psz2);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern int SHLoadIndirectString(string pszSource, StringBuilder pszOutBuf, int cchOutBuf, IntPtr ppvReserved);

        [DllImport("shlwapi.dll", CharSet = CharSet.Unicode)]
        public static extern uint AssocQueryString(int flags, int str, string pszAssoc, string pszExtra, StringBuilder pszOut, ref uint pcchOut);
    }
}
