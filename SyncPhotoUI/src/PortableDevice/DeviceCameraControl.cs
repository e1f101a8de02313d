/*
 * Finds the WIA device that matches a connected iPod and deletes named pictures from it.
 * CreateInstence returns one shared instance and re-lists devices on each call, which clears any
 * chosen device. ExtractCurrentDevice must therefore run after it and before DeleteDevicesPicture,
 * which returns an empty list while no device is chosen. Deletion walks the device's item tree
 * recursively, matches each item's name and extension against the requested names without regard
 * to case, and reports progress through the message view model.
 */
using System;
using System.Collections.Generic;
using ImobiePodLib;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.ViewModel.Dialog;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.PortableDevice
{
    /// <summary>
    /// Deletes Camera Roll pictures of the connected device through WIA (ProtableDeviceControl).
    /// </summary>
    public class DeviceCameraControl
    {
        /// <summary>WIA item property ids (wiadef.h).</summary>
        private const int WIA_IPA_ITEM_NAME = 4098;
        private const int WIA_IPA_FILENAME_EXTENSION = 4123;

        private static DeviceCameraControl _instence = null;

        private ProtableDeviceControl _deviceControl = null;
        private DeviceInfoModel _currentDevice = null;

        private EnumDevice _enumResult = EnumDevice.NoDevices;
        public EnumDevice EnumResult
        {
            get { return _enumResult; }
        }

        /// <summary>
        /// The one instance, with the WIA devices listed anew.
        /// </summary>
        public static DeviceCameraControl CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new DeviceCameraControl();
            }
            // Re-listing on every call also resets the chosen device, so callers must pick again
            // afterwards.
            _instence.EnumerateDevices();
            return _instence;
        }

        private void EnumerateDevices()
        {
            _currentDevice = null;
            try
            {
                _deviceControl = new ProtableDeviceControl();
            }
            catch (Exception ex)
            {
                // WIA is not registered on this system.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                _deviceControl = null;
                _enumResult = EnumDevice.RegSvrError;
                return;
            }
            _deviceControl.RefreshDeviceList();
            // Success needs at least one WIA device of any kind. Whether one of them is this iPod
            // is settled later by ExtractCurrentDevice.
            _enumResult = _deviceControl.DeviceModelList.Count > 0 ? EnumDevice.Success : EnumDevice.NoDevices;
        }

        /// <summary>
        /// Picks the WIA device of this iPod; false when none of the Apple devices is it.
        /// </summary>
        public bool ExtractCurrentDevice(IPod ipod)
        {
            _currentDevice = null;
            if (_deviceControl != null && ipod != null && !string.IsNullOrEmpty(ipod.DeviceInfo.SerialNumber))
            {
                string serialNumber = ipod.DeviceInfo.SerialNumber.ToLower();
                // The serial is lower-cased, and Contains is case-sensitive, so "ABC123" matches
                // only an id containing "abc123". The first matching device in list order wins.
                _currentDevice = _deviceControl.DeviceModelList.Find(p => p.UniqueDeviceID.Contains(serialNumber));
            }
            return _currentDevice != null;
        }

        /// <summary>
        /// Deletes the pictures with these file names from the device; returns the names deleted.
        /// </summary>
        public List<string> DeleteDevicesPicture(string[] fileNames, MessageViewModel progressVm)
        {
            List<string> deleted = new List<string>();
            if (_currentDevice == null || fileNames == null)
            {
                return deleted;
            }
            // Keys ignore case, so ["a.jpg", "A.JPG"] collapse into one entry whose value is the
            // later spelling. The total passed on still counts both.
            Dictionary<string, string> wanted = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string name in fileNames)
            {
                wanted[name] = name;
            }
            try
            {
                // Connect opens the device. If the walk throws partway, the names already added to
                // deleted are still returned, since the list is filled in place.
                DeleteItems(_currentDevice.DeviceInfoItem.Connect(), wanted, deleted, fileNames.Length, progressVm);
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return deleted;
        }

        /// <summary>
        /// Walks the folders from the last item back, so a removal leaves the indexes still to
        /// visit unchanged.
        /// </summary>
        private void DeleteItems(WIA.Items items, Dictionary<string, string> wanted, List<string> deleted, int total, MessageViewModel progressVm)
        {
            // WIA indexes from 1. Every level stops as soon as no requested names remain.
            for (int i = items.Count; i >= 1 && wanted.Count > 0; i--)
            {
                WIA.Item item = items[i];
                string fileName = GetItemFileName(item.Properties);
                string requested;
                if (wanted.TryGetValue(fileName, out requested))
                {
                    items.Remove(i);
                    wanted.Remove(fileName);
                    // The caller's spelling from the dictionary is reported, not the device's own
                    // name.
                    deleted.Add(requested);
                    if (progressVm != null)
                    {
                        // Shows the deleted count against the requested count, e.g. "(3/10)".
                        progressVm.SetMessageText(string.Format("{0} ({1}/{2})", LanguageResManager.GetResourceValue("MSG_DeletingDate"), deleted.Count, total));
                    }
                }
                else
                {
                    // Only items that did not match are searched as folders; a deleted item is not
                    // descended into.
                    DeleteItems(item.Items, wanted, deleted, total, progressVm);
                }
            }
        }

        private string GetItemFileName(WIA.Properties props)
        {
            object name = props.GetValue(WIA_IPA_ITEM_NAME);
            object extension = props.GetValue(WIA_IPA_FILENAME_EXTENSION);
            if (name == null)
            {
                return "";
            }
            // Name "IMG_0001" with extension "JPG" gives "IMG_0001.JPG", which matches a request
            // for "img_0001.jpg". With no extension the bare name is used.
            return extension != null ? name + "." + extension : name.ToString();
        }
    }
}
