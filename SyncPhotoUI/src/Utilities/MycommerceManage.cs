using System;
using Microsoft.Win32;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// The MyCommerce sales channel: its buy URL is kept in the registry under the program's key
    /// (HKCU\Software\calriVio\&lt;AppName&gt;\MyCommerce, value BuyURL).
    /// </summary>
    public static class MycommerceManage
    {
        /// <summary>
        /// True once a buy URL was read from the registry.
        /// </summary>
        public static bool IsMycommerce = false;

        private static string _buyUrl = null;

        public static void ReadMyCommerceRegistry()
        {
            try
            {
                string keyPath = "Software\\calriVio\\" + SoftwareInfo.getInstence().ProgramBaseInfo.AppName.ToString() + "\\MyCommerce";
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath))
                {
                    object value = key != null ? key.GetValue("BuyURL") : null;
                    _buyUrl = value != null ? value.ToString().Trim() : null;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                _buyUrl = null;
            }
            IsMycommerce = !string.IsNullOrEmpty(_buyUrl);
        }

        public static string GetProductBuyUrl()
        {
            return _buyUrl;
        }
    }
}
