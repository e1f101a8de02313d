/*
 * Checks that ActivateManager fails both activation and verification without writing to the config
 * ini. Registering any key, even an empty one, must leave the file exactly as written. Verifying a
 * stored serial must clear IsActivate and SoftwareInfo's IsRegister, while a missing serial leaves
 * IsRegister alone. The constructor gives each test the config folder, the app name and no
 * ConfigReg.ini.
 */
using System.IO;
using ToolsHelper.RegisterInfo;
using Xunit;

namespace ToolsHelper.Tests
{
    /// <summary>
    /// The licence module (here its stand-in) refuses every key, so activation never succeeds.
    /// </summary>
    public class ActivateManagerTests
    {
        private readonly string _configIni = Path.Combine(TestHome.ConfigFolder, "ConfigReg.ini");

        public ActivateManagerTests()
        {
            TestHome.Use();
            SoftwareInfo.ProgramAppName = "PhotoTrans";
            File.Delete(_configIni);
        }

        [Theory]
        [InlineData("PODTRANS-CHARGE-KEY-1")]
        [InlineData("")]
        public void RegisterActivateSoftware_RefusedKey_WritesNothing(string key)
        {
            // A section for the current app already exists, so the comparison shows that a refused
            // key adds nothing, even where it would belong.
            File.WriteAllText(_configIni, "[PhotoTrans]\r\nOther=1\r\n");
            ActivateManager manager = ActivateManager.CreateInstence();

            Assert.False(manager.RegisterActivateSoftware(key, 'T', 'B'));
            Assert.False(manager.IsActivate);
            Assert.Equal("[PhotoTrans]\r\nOther=1\r\n", File.ReadAllText(_configIni));
        }

        [Fact]
        public void VerifySoftwareRegister_StoredKeyIsCheckedAndRefused()
        {
            // The spaces around '=' must still be read; otherwise no key would be found and
            // IsRegister would not be cleared below.
            File.WriteAllText(_configIni, "[PhotoTrans]\r\nSerialNumber = SOME-STORED-KEY\r\n");
            SoftwareInfo.getInstence().IsRegister = true;
            ActivateManager manager = ActivateManager.CreateInstence();
            // Set beforehand so the assert below shows that the refusal clears it.
            manager.IsActivate = true;

            Assert.False(manager.VerifySoftwareRegister('T', 'B'));
            Assert.False(manager.IsActivate);
            Assert.False(SoftwareInfo.getInstence().IsRegister);
        }

        [Fact]
        public void VerifySoftwareRegister_NoStoredKey_KeepsIsRegister()
        {
            // The serial sits only under another app's section, so no key is found for this one.
            File.WriteAllText(_configIni, "[PodTrans]\r\nSerialNumber=OTHER-APP-KEY\r\n");
            SoftwareInfo.getInstence().IsRegister = true;
            ActivateManager manager = ActivateManager.CreateInstence();

            Assert.False(manager.VerifySoftwareRegister('T', 'B'));
            Assert.True(SoftwareInfo.getInstence().IsRegister);
            // SoftwareInfo is a shared instance, so the flag is reset for later tests.
            SoftwareInfo.getInstence().IsRegister = false;
        }
    }
}
