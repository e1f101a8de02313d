using System;
using System.IO;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.Utilities.AESManager;
using Xunit;

namespace SyncPhotoUI.Tests
{
    /// <summary>
    /// The licence rules of RegisterManage / CommonTools and the stored-key encryption. The licence
    /// module refuses every key, so these tests check that a refused key is neither stored nor
    /// accepted later.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        private const string Key = "ABCD-EFGH-IJKL-MNOP";
        private readonly string _defaultKey = BaseAES.DefaultKey;
        private readonly string _regIni = Path.Combine(TestHome.Folder("calriVioConfig"), "ConfigReg.ini");
        private readonly string _oldRegIni = Path.Combine(TestHome.Folder("iMobieConfig"), "ConfigReg.ini");

        public void Dispose()
        {
            BaseAES.DefaultKey = _defaultKey;
            BaseAES.AesKey = null;
            File.Delete(_regIni);
            File.Delete(_oldRegIni);
        }

        [Fact]
        public void EnteredKey_RefusedByTheLicenceModule_IsNotStored()
        {
            const string ini = "[PhotoTrans]\r\nActivate=0\r\n";
            File.WriteAllText(_regIni, ini);
            File.WriteAllText(_oldRegIni, ini);

            var state = RegisterManage.CheckRegKey(Key);
            Assert.False(state.valid);
            Assert.False(RegisterManage.LocalRegisterProduct(state, Key));
            Assert.False(CommonTools.LocalRegisterProduct(CommonTools.CheckRegKey(Key), Key));
            Assert.False(CommonTools.RegisterActivateSoftware(Key));
            Assert.Equal(ini, File.ReadAllText(_regIni));
            Assert.Equal(ini, File.ReadAllText(_oldRegIni));
        }

        [Fact]
        public void StoredKey_IsCheckedAgainAtStart_AndRefused()
        {
            string ini = "[PhotoTrans]\r\nS_N_1=ABCD-EFGH-IJ\r\nS_N_2=KL-MNOP\r\nRegisterKey=" + BaseAES.EncryptData(Key)
                + "\r\nTemporaryRegister=1\r\n";
            File.WriteAllText(_regIni, ini);
            File.WriteAllText(_oldRegIni, ini);

            Assert.False(CommonTools.VerifySoftwareRegister());
            Assert.False(RegisterManage.VerifyLocalSoftwareRegister());
            Assert.False(RegisterManage.WebTempSoftwareRegister());
            // The offline activation code must decrypt to the stored key.
            Assert.False(RegisterManage.VerifyAESLocalSoftwareRegister(BaseAES.EncryptData("WXYZ-EFGH-IJKL-MNOP")));
        }

        /// <summary>A reply of the replacement-key service is taken as the new key only on a machine
        /// holding ConfigReg.ini; 014 (no match) is not a key.</summary>
        [Theory]
        [InlineData("QWER-TYUI-OPAS-DFGH", true, true)]
        [InlineData("QWER-TYUI-OPAS-DFGH", false, false)]
        [InlineData("014", true, false)]
        public void ReplacementKeyAnswer(string reply, bool hasRegFile, bool isKey)
        {
            const string ini = "[PhotoTrans]\r\nisOldRegisterCode=true\r\n";
            if (hasRegFile)
            {
                File.WriteAllText(_regIni, ini);
            }

            Assert.Equal(isKey, RegisterManage.MatchReplaceResult(reply, "consumer"));
            Assert.Equal(hasRegFile ? ini : null, File.Exists(_regIni) ? File.ReadAllText(_regIni) : null);
        }

        /// <summary>The key's quota code gives the number of activations sent to the service.</summary>
        [Theory]
        [InlineData(0, 1)]
        [InlineData(9, int.MaxValue)]
        [InlineData(10, 0)]
        [InlineData(-1, 0)]
        public void QuotaConvert_MapsQuotaCodeToActivationCount(int code, int count)
        {
            Assert.Equal(count, RegisterManage.QuotaConvert(code));
        }

        /// <summary>Stored keys are AES-256 (ECB, PKCS7) of the pass key cut or zero-padded to 32 bytes.</summary>
        [Theory]
        [InlineData("cpu-0123")]
        [InlineData("0123456789abcdef0123456789abcdefTAIL-IGNORED")]
        public void StoredKeyEncryption_RoundTripsWithThePassKey(string passKey)
        {
            BaseAES.DefaultKey = passKey;
            BaseAES.AesKey = null;

            string stored = BaseAES.EncryptData(Key);

            Assert.Equal(TestHome.Aes256(passKey, Key), stored);
            Assert.Equal(Key, BaseAES.DecryptData(stored));
            Assert.Equal("", BaseAES.DecryptData("not a stored key"));
        }
    }
}
