using System;
using System.Runtime.InteropServices;
using ToolsHelper.Entity;
using ToolsHelper.Enum;
using ToolsHelper.RegisterInfo;

namespace ToolsHelper.KeygenKey
{
    /// <summary>
    /// Reads a licence's terms. Only the licence module iActivate.dll decodes a key; its KeyState
    /// is mapped into a LicenseInfoEntity. One shared instance.
    /// </summary>
    public class AnalyzeLincense
    {
        private static AnalyzeLincense _instence;
        private LicenseInfoEntity _licenseInfo;

        private AnalyzeLincense()
        {
        }

        public static AnalyzeLincense getInstence()
        {
            if (null == _instence)
            {
                _instence = new AnalyzeLincense();
            }
            return _instence;
        }

        /// <summary>
        /// True when the licence module accepts the licence for this program (ids 'T','B');
        /// false when it refuses it or cannot be used.
        /// </summary>
        public bool AnalyzeLicenseInfo(string license)
        {
            _licenseInfo = null;
            KeyState state;
            try
            {
                IntPtr ptr = ActivateKey.Activate(license, 'T', 'B');
                state = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));
            }
            catch
            {
                return false;
            }
            if (!state.valid)
            {
                return false;
            }
            LicenseInfoEntity info = new LicenseInfoEntity();
            info.ProductName = (ProductNameEnum)System.Enum.Parse(typeof(ProductNameEnum), SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString());
            info.VerifyMode = state.activiate == 0 ? VerifyEnum.OnLineVerify : VerifyEnum.LocalVerify;
            info.ProductType = (ProductTypeEnum)state.license;
            info.ProductUsedTimeLimit = (ProductUsedTimeLimitEnum)state.duration;
            info.AllowActivateDeviceNum = QuotaToDeviceNum(state.quota);
            info.CheckiTunesIOSTimeLimit = state.timelimitation != 0;
            if (info.CheckiTunesIOSTimeLimit)
            {
                info.FinallyActivationTimeLimit = string.Format("{0:D4}-{1:D2}-{2:D2}", state.year, state.month, state.day);
            }
            _licenseInfo = info;
            return true;
        }

        public LicenseInfoEntity GetLicenseInfo()
        {
            return _licenseInfo;
        }

        /// <summary>The number of devices a quota code allows; 0 for an unknown code.</summary>
        public static int QuotaToDeviceNum(int quota)
        {
            int[] deviceNum = { 1, 2, 3, 4, 5, 10, 20, 50, 100, int.MaxValue };
            return quota >= 0 && quota < deviceNum.Length ? deviceNum[quota] : 0;
        }
    }
}
