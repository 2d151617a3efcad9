using System.Linq;
using System.Runtime.InteropServices;

namespace SharedSources
{
    /// <summary>
    /// The read call uses the Unicode entry point and returns the number of characters copied,
    /// excluding the terminating null; nSize should equal the char array length.
    /// </summary>
    public static class Kernel32
    {
        /// <summary>
        /// Retrieves a string from the specified section in an initialization file.
        /// </summary>
        /// <param name="lpAppName">
        ///  [in, optional] Pointer to a null-terminated string that specifies the 
        ///  section containing the key name.
        /// </param>
        /// <param name="lpKeyName">
        ///  [in, optional] Pointer to a null-terminated string that specifies the 
        ///  key name whose associated string is to be retrieved.
        /// </param>
        /// <param name="lpDefault">
        ///  [in, optional] Pointer to a null-terminated default string. If the 
        ///  lpKeyName key cannot be found in the initialization file, 
        ///  GetPrivateProfileString copies the default string to the lpReturnedString buffer.
        /// </param>
        /// <param name="lpReturnedString">
        ///  [out]Pointer to the buffer that receives the retrieved string.
        /// </param>
        /// <param name="nSize">
        ///  [in] Size of the buffer pointed to by the lpReturnedString parameter, in characters.
        /// </param>
        /// <param name="lpFilename">
        ///  [in, optional] Pointer to a null-terminated string that specifies the name of 
        ///  the initialization file. If this parameter does not contain a full path to the 
        ///  file, the system searches for the file in the Windows directory.
        /// </param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault,
             [In, Out] char[] lpReturnString, int nSize, string lpFilename);

        /// <summary>
        /// No CharSet is given, so the default ANSI marshalling applies and the ANSI export is
        /// used; characters outside the current code page can change on write.
        /// </summary>
        [DllImport("kernel32")]
        public static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
    }
}
