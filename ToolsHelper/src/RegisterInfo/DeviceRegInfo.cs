using System;
using System.IO;
using System.Text;
using ToolsHelper.WindowAPI;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// How much an unregistered copy has used each device: import, export and delete counts in
    /// calriVioConfig\DeviceReg.ini under app data, one section per device serial number.
    /// </summary>
    public class DeviceRegInfo
    {
        private static DeviceRegInfo _instence;

        private DeviceRegInfo()
        {
        }

        public static DeviceRegInfo getInstence()
        {
            if (null == _instence)
            {
                _instence = new DeviceRegInfo();
            }
            return _instence;
        }

        private static string GetDeviceIniPath()
        {
            return Path.Combine(SoftwareInfo.GetConfigFolder(), "DeviceReg.ini");
        }

        /// <summary>
        /// Loads the device's record; with create, a device seen for the first time gets one with
        /// all counts at 0.
        /// </summary>
        public void GetDeviceRegIniInfoByKey(string serialNumber, bool create)
        {
            if (create && ReadCount(serialNumber, RegKeyEnum.Count_Import_Enum) < 0)
            {
                string path = GetDeviceIniPath();
                Win32API.WritePrivateProfileString(serialNumber, RegKeyEnum.Count_Import_Enum.ToString(), "0", path);
                Win32API.WritePrivateProfileString(serialNumber, RegKeyEnum.Count_Export_Enum.ToString(), "0", path);
                Win32API.WritePrivateProfileString(serialNumber, RegKeyEnum.Count_Delete_Enum.ToString(), "0", path);
            }
        }

        /// <summary>
        /// The used count of one counter; -1 when the device has no record.
        /// </summary>
        public int CheckIniUsedTime(string serialNumber, RegKeyEnum counter)
        {
            return ReadCount(serialNumber, counter);
        }

        /// <summary>Adds the number of photos deleted to the device's delete count.</summary>
        public void WriteIniDeleteNumByKey(string serialNumber, int add)
        {
            WriteIniNumByKey(serialNumber, RegKeyEnum.Count_Delete_Enum, add);
        }

        /// <summary>Adds the number of photos that went through to one of the device's counts.</summary>
        public void WriteIniNumByKey(string serialNumber, RegKeyEnum counter, int add)
        {
            int used = Math.Max(ReadCount(serialNumber, counter), 0);
            Win32API.WritePrivateProfileString(serialNumber, counter.ToString(), (used + add).ToString(), GetDeviceIniPath());
        }

        private static int ReadCount(string serialNumber, RegKeyEnum counter)
        {
            StringBuilder sb = new StringBuilder(32);
            Win32API.GetPrivateProfileString(serialNumber, counter.ToString(), "-1", sb, 32, GetDeviceIniPath());
            int count;
            return int.TryParse(sb.ToString().Trim(), out count) ? count : -1;
        }
    }
}
