/*
 * Checks that RegisterClass stores a licence key with its DES-encrypted counters. The key goes
 * either into a plist shared by all apps or into the current user's registry, each app under its
 * own entry. Both routes must throw before writing when the key does not suit the current app. The
 * ini route throws for every key and leaves the existing file as it was. The constructor sets the
 * app name first, since the plist and ini paths are taken from it, and Dispose puts the static app
 * name back for later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;
using ToolsHelper.Plist;
using ToolsHelper.RegisterInfo;
using Xunit;

namespace ToolsHelper.Tests
{
    public class RegisterClassTests : IDisposable
    {
        private readonly string _plistPath;
        private readonly string _iniPath;

        public RegisterClassTests()
        {
            TestHome.Use();
            SoftwareInfo.ProgramAppName = "PodTrans";
            _plistPath = SoftwareInfo.getInstence().GetRegPlistFilePath();
            _iniPath = SoftwareInfo.getInstence().GetRegIniFilePath();
            File.Delete(_plistPath);
            File.Delete(_iniPath);
        }

        public void Dispose()
        {
            OperatingRegister.DeleteRegSubkey("");
            SoftwareInfo.ProgramAppName = "PhotoTrans";
        }

        /// <summary>The counters are DES-encrypted with the disk id as key (cut/padded to 8).</summary>
        private static string Decrypt(string base64)
        {
            byte[] key = new byte[8];
            // The disk id is padded with '0' to at least 8 characters and its first 8 bytes are
            // copied, so an id "AB12" gives "AB120000" and a longer id is cut.
            Array.Copy(Encoding.UTF8.GetBytes(OperatingRegister.GetHardDiskID().PadRight(8, '0')), key, 8);
            using (DES des = DES.Create())
            {
                byte[] data = Convert.FromBase64String(base64);
                // The same 8 bytes serve as key and IV, with the default CBC mode and PKCS7
                // padding of DES.Create.
                return Encoding.UTF8.GetString(des.CreateDecryptor(key, key).TransformFinalBlock(data, 0, data.Length));
            }
        }

        [Fact]
        public void WriteRegisterDBLicence_AddsEachAppToThePlist()
        {
            Assert.True(RegisterClass.getInstence().WriteRegisterDBLicence("podtrans-charge-key-1"));
            // Switching the app before the second write shows that both apps end up in the one
            // plist file.
            SoftwareInfo.ProgramAppName = "PhoneTrans";
            Assert.True(RegisterClass.getInstence().WriteRegisterDBLicence("PHONETRANS-GIFTS-KEY-1"));

            var root = (Dictionary<string, object>)PListReadWrite.readPlist(_plistPath);
            var apps = (Dictionary<string, object>)root["calriVio"];
            var pod = (Dictionary<string, object>)apps["PodTrans"];
            Assert.Equal("PodTrans", pod["AppName"]);
            // The key is stored in the case it was given.
            Assert.Equal("podtrans-charge-key-1", pod["SerialNumber"]);
            Assert.Equal("10", Decrypt((string)pod["DeleteNum"]));
            Assert.Equal("PHONETRANS-GIFTS-KEY-1", ((Dictionary<string, object>)apps["PhoneTrans"])["SerialNumber"]);
        }

        [Fact]
        public void WriteRegisterByLicence_WritesTheAppKey()
        {
            Assert.True(RegisterClass.getInstence().WriteRegisterByLicence("PODTRANS-GIVEAWAY-KEY-1"));

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\calriVio\\PodTrans"))
            {
                Assert.Equal("PodTrans", key.GetValue("AppName"));
                Assert.Equal("PODTRANS-GIVEAWAY-KEY-1", key.GetValue("SerialNumber"));
                Assert.Equal("10", Decrypt((string)key.GetValue("ImportNum")));
                // Only the date part is compared, so whatever time of day is stored with it does
                // not matter.
                Assert.Equal(DateTime.Now.Date, DateTime.Parse(Decrypt((string)key.GetValue("SoftData"))).Date);
            }
        }

        [Theory]
        [InlineData("PhotoTrans", "PODTRANS-CHARGE-KEY-1")]
        [InlineData("PodTrans", "PODTRANS-UNKNOWN-KEY")]
        public void KeyOfAnotherAppOrUnknown_IsRefusedAndNothingWritten(string app, string license)
        {
            SoftwareInfo.ProgramAppName = app;

            // Both routes refuse the same way, throwing an Exception with this message rather than
            // returning false.
            Assert.Equal("ITIP022", Assert.Throws<Exception>(() => RegisterClass.getInstence().WriteRegisterDBLicence(license)).Message);
            Assert.Equal("ITIP022", Assert.Throws<Exception>(() => RegisterClass.getInstence().WriteRegisterByLicence(license)).Message);
            // Neither the plist nor this app's registry key may exist after a refused key.
            Assert.False(File.Exists(_plistPath));
            Assert.Null(Registry.CurrentUser.OpenSubKey("Software\\calriVio\\" + app));
        }

        [Theory]
        [InlineData("PodTrans", "PODTRANS-CHARGE-KEY-1")]
        [InlineData("PhotoTrans", "")]
        public void WriteRegIniLicence_LicenceModuleRefusesEveryKey_IniKept(string app, string license)
        {
            SoftwareInfo.ProgramAppName = app;
            // The existing file holds a different section, which must come through the refusal
            // unchanged.
            File.WriteAllText(_iniPath, "[Earlier]\r\nSerialNumber=KEPT\r\n");

            Assert.Equal("ITIP022", Assert.Throws<Exception>(() => RegisterClass.getInstence().WriteRegIniLicence(license)).Message);
            Assert.Equal("[Earlier]\r\nSerialNumber=KEPT\r\n", File.ReadAllText(_iniPath));
        }
    }
}
