using ImobiePodLib;
using ImobiePodLib.CPod;
using ToolsHelper.RegisterInfo;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// Trial limits per device: true once the device's import, export or delete count has reached
    /// the limit of the program. A registered program has no limit.
    /// </summary>
    public static class TransLimitManager
    {
        public static bool IsReachImportLimitedCnt(string identity)
        {
            return IsReachLimitedCnt(identity, RegKeyEnum.Count_Import_Enum, SoftwareInfo.getInstence().ImportNum);
        }

        public static bool IsReachExportLimitedCnt(string identity)
        {
            return IsReachLimitedCnt(identity, RegKeyEnum.Count_Export_Enum, SoftwareInfo.getInstence().ExportNum);
        }

        public static bool IsReachDeleteLimitedCnt(string identity)
        {
            return IsReachLimitedCnt(identity, RegKeyEnum.Count_Delete_Enum, SoftwareInfo.getInstence().DeleteNum);
        }

        private static bool IsReachLimitedCnt(string identity, RegKeyEnum counter, int limit)
        {
            if (SoftwareInfo.getInstence().IsRegister)
            {
                return false;
            }
            // The counts are kept per device serial number, as InformationViewModel reads them.
            IPod pod = CIPodManager.getInstence().GetCIPodByKey(identity);
            string serialNumber = pod != null ? pod.DeviceInfo.SerialNumber : identity;
            return DeviceRegInfo.getInstence().CheckIniUsedTime(serialNumber, counter) >= limit;
        }
    }
}
