/*
 * Scans the WIA device manager for connected devices and keeps only those whose description
 * contains "apple", ignoring case, and that report a non-empty unique ID. Each kept device is
 * wrapped in a DeviceInfoModel together with its lowercased ID. Every RefreshDeviceList call
 * clears and rebuilds the shared DeviceModelList. Exceptions are logged and not thrown, so after a
 * failure the list may hold only the devices added before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WIA;
using ToolsHelper.Helper;
using ToolsHelper.SysLog;
using SyncPhotoUI.PortableDevice;
using SyncPhotoUI.Utilities;
using System.ServiceModel;
using System.Runtime.InteropServices;

namespace SyncPhotoUI.PortableDevice
{
    public partial class ProtableDeviceControl
    {
        private WIA.DeviceManager _deviceManager = null;

        /// <summary>
        /// Set from VerifyWiaAUTRegSvr.IsSystemXP when the object is constructed.
        /// </summary>
        private bool _isSystemXP = false;
        public bool IsSystemXP
        {
            get { return _isSystemXP; }
            set { _isSystemXP = value; }
        }

        private List<DeviceInfoModel> _deviceModelList = null;
        public List<DeviceInfoModel> DeviceModelList
        {
            get { return _deviceModelList; }
            set { _deviceModelList = value; }
        }

        public ProtableDeviceControl()
        {
            // One COM device manager is created per instance and reused by every refresh.
            _deviceManager = new WIA.DeviceManagerClass();
            if (DeviceModelList == null)
            {
                DeviceModelList = new List<DeviceInfoModel>();
            }
            this.IsSystemXP = VerifyWiaAUTRegSvr.IsSystemXP;
        }

        /// <summary>
        /// 刷新设备列表
        /// </summary>
        public void RefreshDeviceList()
        {
            try
            {
                if (this.DeviceModelList != null || DeviceModelList.Count > 0)
                {
                    // The old entries are cleared first, so the list reflects only the current
                    // scan.
                    this.DeviceModelList.Clear();
                }

                if (_deviceManager.DeviceInfos != null && _deviceManager.DeviceInfos.Count > 0)
                {

                    foreach (DeviceInfo item in _deviceManager.DeviceInfos)
                    {
                        string manufacturer = GetDeviceDescription(item.Properties);

                        if (CheckDeviceIsApple(manufacturer))
                        {
                            // A device with no unique ID is logged and skipped, even when it
                            // matches the description check.
                            string uniqueDeviceID = GetDeviceUniqueDeviceID(item.Properties);
                            if (!string.IsNullOrEmpty(uniqueDeviceID))
                            {
                                DeviceInfoModel deviceModel = new DeviceInfoModel();
                                deviceModel.DeviceInfoItem = item;
                                // Lowercasing makes IDs that differ only in letter case equal; for
                                // example, "ABC1" and "abc1" are both stored as "abc1".
                                deviceModel.UniqueDeviceID = uniqueDeviceID.ToLower();
                                this.DeviceModelList.Add(deviceModel);
                            }
                            else
                            {
                                LogMessager.WriteInfo("Unique Device ID Is Null.");
                            }
                        }
                    }
                }
                else
                {
                    LogMessager.WriteInfo("Devices Count 0");
                }
            }
            catch (COMException ex)
            {
                // COM failures and all other exceptions are written to the log as errors with
                // stack trace and message. The method never throws to its caller.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
        }

        /// <summary>
        /// Null or empty input returns false. Otherwise the text is lowercased before matching:
        /// "Apple Inc." becomes "apple inc.", which contains "apple", so the result is true.
        /// </summary>
        private bool CheckDeviceIsApple(string manufacturer)
        {
            bool isApple = false;
            if (!string.IsNullOrEmpty(manufacturer))
            {
                if (manufacturer.ToLower().Contains("apple"))
                {
                    isApple = true;
                }
            }
            return isApple;
        }
    }

    /// <summary>
    /// Pairs a WIA DeviceInfo with its lowercased unique ID; the ID defaults to "" and the device
    /// to null until assigned.
    /// </summary>
    public class DeviceInfoModel
    {
        private string _uniqueDeviceID = "";
        public string UniqueDeviceID
        {
            get { return _uniqueDeviceID; }
            set { _uniqueDeviceID = value; }
        }

        private WIA.DeviceInfo _deviceInfoItem = null;
        public WIA.DeviceInfo DeviceInfoItem
        {
            get { return _deviceInfoItem; }
            set { _deviceInfoItem = value; }
        }
    }

}
