using System.Runtime.InteropServices;
using System.Text;

namespace ToolsHelper.WindowAPI
{
    /// <summary>
    /// The kernel32 ini-file calls. The buffer is grown to the size passed, as callers hand in
    /// StringBuilders smaller than that size.
    /// </summary>
    public static class Win32API
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileString")]
        private static extern int NativeGetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileString")]
        private static extern bool NativeWritePrivateProfileString(string section, string key, string value, string filePath);

        public static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath)
        {
            retVal.EnsureCapacity(size);
            return NativeGetPrivateProfileString(section, key, def, retVal, size, filePath);
        }

        public static bool WritePrivateProfileString(string section, string key, string value, string filePath)
        {
            return NativeWritePrivateProfileString(section, key, value, filePath);
        }
    }
}
