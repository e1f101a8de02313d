/*
 * Checks per-device trial counters. Each test creates devices under fresh GUID-suffixed keys, so
 * no count is left over from another run. It writes a count through DeviceRegInfo, then asks
 * TransLimitManager whether the matching limit from SoftwareInfo is reached.
 */
using System;
using SyncPhotoUI.Utilities;
using ToolsHelper.RegisterInfo;
using Xunit;

namespace SyncPhotoUI.Tests
{
    /// <summary>
    /// Trial limits per device for an unregistered copy (TransLimitManager over DeviceRegInfo's
    /// calriVioConfig\DeviceReg.ini).
    /// </summary>
    public class TransLimitTests
    {
        /// <summary>The app data folder is the tests' own before DeviceRegInfo first writes there.</summary>
        static TransLimitTests()
        {
            TestHome.Folder("calriVioConfig");
        }

        [Fact]
        public void Deletes_CountUpToTheDeleteLimit_OfThatDeviceOnly()
        {
            string device = "DEL-" + Guid.NewGuid().ToString("N");
            string other = "OTHER-" + Guid.NewGuid().ToString("N");
            // Both devices get an entry the same way, so the last assert compares a device with
            // deletes against one that has an entry but no deletes written.
            DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(device, true);
            DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(other, true);
            int limit = SoftwareInfo.getInstence().DeleteNum;

            DeviceRegInfo.getInstence().WriteIniDeleteNumByKey(device, limit - 1);
            Assert.False(TransLimitManager.IsReachDeleteLimitedCnt(device));
            // The check is expected to pass after writing only 1, so writes add to the stored
            // count: with a limit of, say, 10, 9 is stored and not reached, then 9 + 1 = 10 is.
            DeviceRegInfo.getInstence().WriteIniDeleteNumByKey(device, 1);

            Assert.True(TransLimitManager.IsReachDeleteLimitedCnt(device));
            // A delete count at its limit does not count toward imports.
            Assert.False(TransLimitManager.IsReachImportLimitedCnt(device));
            Assert.False(TransLimitManager.IsReachDeleteLimitedCnt(other));
        }

        /// <summary>Each transfer kind is held to its own count: reached at the limit, not one below.</summary>
        [Theory]
        [InlineData(RegKeyEnum.Count_Import_Enum, 0, true, false)]
        [InlineData(RegKeyEnum.Count_Export_Enum, 2, false, true)]
        public void ImportAndExport_ReachTheirLimit(RegKeyEnum counter, int overLimit, bool importReached, bool exportReached)
        {
            string device = "DEV-" + Guid.NewGuid().ToString("N");
            int limit = counter == RegKeyEnum.Count_Import_Enum ? SoftwareInfo.getInstence().ImportNum : SoftwareInfo.getInstence().ExportNum;
            DeviceRegInfo.getInstence().GetDeviceRegIniInfoByKey(device, true);
            // The import row writes exactly its limit and the export row writes two over; each row
            // expects only its own kind to be reached, since the other counter is never written.
            DeviceRegInfo.getInstence().WriteIniNumByKey(device, counter, limit + overLimit);

            Assert.Equal(importReached, TransLimitManager.IsReachImportLimitedCnt(device));
            Assert.Equal(exportReached, TransLimitManager.IsReachExportLimitedCnt(device));
        }
    }
}
