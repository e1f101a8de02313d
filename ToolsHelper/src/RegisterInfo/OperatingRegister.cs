using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The program's own registry key, HKCU\Software\calriVio\&lt;AppName&gt;[\subKey], and the
    /// serial number of the system volume.
    /// </summary>
    public static class OperatingRegister
    {
        [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
        private static extern bool GetVolumeInformation(string rootPathName, StringBuilder volumeNameBuffer, int volumeNameSize,
            out uint volumeSerialNumber, out uint maximumComponentLength, out uint fileSystemFlags,
            StringBuilder fileSystemNameBuffer, int fileSystemNameSize);

        private static string GetAppKeyPath(string subKey)
        {
            string path = "Software\\calriVio\\" + SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString();
            if (!string.IsNullOrEmpty(subKey))
            {
                path = path + "\\" + subKey;
            }
            return path;
        }

        /// <summary>
        /// Writes one string value; false when the key cannot be created or written.
        /// </summary>
        public static bool WriteReg(string subKey, string name, string value)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetAppKeyPath(subKey)))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes the key with everything under it; "" deletes the program's whole key.
        /// </summary>
        public static void DeleteRegSubkey(string subKey)
        {
            try
            {
                Registry.CurrentUser.DeleteSubKeyTree(GetAppKeyPath(subKey), false);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The serial number of the system volume as 8 hex digits. Throws when it cannot be read.
        /// </summary>
        public static string GetHardDiskID()
        {
            // Off Windows there is no system directory: the root volume is used.
            string system = Environment.SystemDirectory;
            string root = string.IsNullOrEmpty(system) ? Path.DirectorySeparatorChar.ToString() : Path.GetPathRoot(system);
            uint serial;
            uint maxLength;
            uint flags;
            if (!GetVolumeInformation(root, null, 0, out serial, out maxLength, out flags, null, 0))
            {
                throw new Exception("GetVolumeInformation failed for " + root);
            }
            return serial.ToString("X8");
        }
    }
}
