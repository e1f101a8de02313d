/*
 * Finds a channel plist file in the user's app-data config folder, and copies a fresh one from the
 * install directory when the file is missing or cannot be parsed. The file's platform and product
 * tags are checked first. Its signature is then verified by joining indexed fragments taken from
 * the dictionary values, AES encrypting the result and comparing it with the stored "Data" entry.
 * On success the display texts and links are copied into a shared AffiliationItem, and IsAffiliate
 * records the outcome. GetAffiliateReplaceURL reads that shared item later, so AffiliateInit must
 * run first or it returns empty strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using ToolsHelper;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

namespace SyncPhotoUI.Utilities
{
    /// <summary>
    /// 加载链接数据，配置界面信息
    /// </summary>
    public static class AffiliateManage
    {
        #region Login
        /// <summary>
        /// Starts null, and AffiliateInit assigns it only when verification succeeds; a failed
        /// check later leaves any earlier item in place.
        /// </summary>
        private static AffiliationModel _affiliationItem = null;
        /// <summary>
        /// Written by AffiliateInit on every path except the early return for an empty app-data
        /// path, where it keeps its previous value.
        /// </summary>
        public static bool IsAffiliate = false;
        public static AffiliationModel AffiliationItem
        {
            get { return _affiliationItem; }
            set { _affiliationItem = value; }
        }
        private static string Key
        {
            get
            {
                return "AFFILIATE_AES_KEY_PLACEHOLDER";//aes秘钥
            }
        }
        private static string IV
        {
            get
            {
                return "IV_PLACEHOLDER16";//aes 初始化向量，必须为16为
            }
        }
        #endregion
        /// <summary>
        /// 加载Plist，获取联盟数据
        /// </summary>
        public static void AffiliateInit()
        {
            // Without a per-user data folder there is nowhere to keep the config file, so
            // initialization stops and IsAffiliate is left as it was.
            string curUser = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
            if (string.IsNullOrEmpty(curUser))
            {
                return;
            }
            string mobieConfigDir = Path.Combine(curUser, "calriVioConfig");
            if (!Directory.Exists(mobieConfigDir))
            {
                Directory.CreateDirectory(mobieConfigDir);
            }
            string mobiePath = Path.Combine(mobieConfigDir, "Channel.data");
            object fileData = null;
            // Whether the file is missing or unreadable, the fix is the same: copy it from the
            // install directory and read it again. If that copy fails, fileData stays null and the
            // invalid-file branch below runs.
            if (!File.Exists(mobiePath))
            {
                LogMessager.WriteInfo("Create calriVio Config File!");
                if (CreateChannelToiMobieConfig(mobiePath))
                {
                    fileData = ReadChannelFileData(mobiePath);
                }
            }
            else
            {
                fileData = ReadChannelFileData(mobiePath);
                //文件解析出错
                if (fileData == null)
                {
                    LogMessager.WriteInfo("History File Damage!");
                    if (CreateChannelToiMobieConfig(mobiePath))
                    {
                        fileData = ReadChannelFileData(mobiePath);
                    }
                }
            }
            // The file's top level must be a dictionary; any other plist root type is handled as
            // an invalid file.
            if (fileData != null && fileData is Dictionary<string, object>)
            {
                Dictionary<string, object> dictData = fileData as Dictionary<string, object>;

                #region Windows Mac标识判断

                // The tag is checked only when the key is present, so a file without GenerateStr
                // passes. A null value becomes "" and fails the check. The early return also skips
                // the verify-result log below.
                if (dictData.ContainsKey("GenerateStr"))
                {
                    string windowsTag = dictData["GenerateStr"] != null ?
                    dictData["GenerateStr"].ToString() : "";
                    // The tag is compared exactly as stored, case-sensitively, with no fragment
                    // prefix removed.
                    if (windowsTag != "Windows")
                    {
                        IsAffiliate = false;
                        fileData = null;
                        return;
                    }
                }

                #endregion

                #region PhotoTrans 标识判断

                // Same rule as the platform tag: an absent key passes, while a null or different
                // value clears IsAffiliate and stops.
                if (dictData.ContainsKey("ProductTypeStr"))
                {
                    string typeTag = dictData["ProductTypeStr"] != null ?
                    dictData["ProductTypeStr"].ToString() : "";
                    if (typeTag != "PhotoTrans")
                    {
                        IsAffiliate = false;
                        fileData = null;
                        return;
                    }
                }

                #endregion

                if (dictData.ContainsKey("Data"))
                {
                    // This value holds the expected encrypted signature that the reassembled
                    // fragments must match.
                    object data = dictData["Data"];
                    IsAffiliate = VerifyAffiliateData(data, dictData);
                }
                else
                {
                    IsAffiliate = false;
                }
                LogMessager.WriteInfo("Affiliate Verify Result:" + IsAffiliate);
                if (IsAffiliate)
                {
                    LogMessager.WriteInfo(
                        "------------------------Affiliate Log Message---------------------------");

                    // A new model is built on each successful run. Keys that are absent keep the
                    // model's "" defaults, and null values become "". Values are stored raw,
                    // including any "index,," prefix, which GetChannelRealText removes when they
                    // are read.
                    AffiliationItem = new AffiliationModel();

                    if (dictData.ContainsKey("ProductTypeStr"))
                    {
                        AffiliationItem.ProductName = dictData["ProductTypeStr"] != null ?
                            dictData["ProductTypeStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("VersionStr"))
                    {
                        AffiliationItem.ProductVersion = dictData["VersionStr"] != null ?
                            dictData["VersionStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("CreateTimeStr"))
                    {
                        AffiliationItem.CreateTimeText = dictData["CreateTimeStr"] != null ?
                            dictData["CreateTimeStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("BuyURL"))
                    {
                        AffiliationItem.BuyURL = dictData["BuyURL"] != null ?
                            dictData["BuyURL"].ToString() : "";
                    }
                    if (dictData.ContainsKey("GuideStr"))
                    {
                        AffiliationItem.GuideText = dictData["GuideStr"] != null ?
                            dictData["GuideStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("GuideURL"))
                    {
                        AffiliationItem.GuideURL = dictData["GuideURL"] != null ?
                            dictData["GuideURL"].ToString() : "";
                    }
                    if (dictData.ContainsKey("ContactStr"))
                    {
                        AffiliationItem.ContactText = dictData["ContactStr"] != null ?
                            dictData["ContactStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("ContactURL"))
                    {
                        AffiliationItem.ContactURL = dictData["ContactURL"] != null ?
                            dictData["ContactURL"].ToString() : "";
                    }
                    if (dictData.ContainsKey("ProductPageURL"))
                    {
                        AffiliationItem.ProductPageURL = dictData["ProductPageURL"] != null ?
                            dictData["ProductPageURL"].ToString() : "";
                    }
                    if (dictData.ContainsKey("HomePageStr"))
                    {
                        AffiliationItem.HomePageText = dictData["HomePageStr"] != null ?
                            dictData["HomePageStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("HomePageURL"))
                    {
                        AffiliationItem.HomePageURL = dictData["HomePageURL"] != null ?
                            dictData["HomePageURL"].ToString() : "";
                    }
                    if (dictData.ContainsKey("SupportStr"))
                    {
                        AffiliationItem.SupportText = dictData["SupportStr"] != null ?
                            dictData["SupportStr"].ToString() : "";
                    }
                    if (dictData.ContainsKey("SupportURL"))
                    {
                        AffiliationItem.SupportURL = dictData["SupportURL"] != null ?
                            dictData["SupportURL"].ToString() : "";
                    }
                }
                else
                {
                    // On failure the parsed entries are dropped and a full garbage collection is
                    // forced; AffiliationItem itself is not reset here.
                    dictData.Clear();
                    fileData = null;
                    GC.Collect();
                }
            }
            else
            {
                LogMessager.WriteInfo("Invalid Channel File!");
                IsAffiliate = false;
            }
        }

        /// <summary>
        /// Any exception from the plist reader is logged and turned into a null result, so callers
        /// only need to check for null.
        /// </summary>
        private static object ReadChannelFileData(string filePath)
        {
            object fileData = null;
            try
            {
                fileData = PListReadWrite.readPlist(filePath);
            }
            catch
            {
                LogMessager.WriteInfo("Read Channel.data File Is Error.");
                fileData = null;
            }
            return fileData;
        }

        /// <summary>
        /// Returns true only when the install directory is known, its Channel.data exists and the
        /// copy completes; IO errors are logged and give false.
        /// </summary>
        private static bool CreateChannelToiMobieConfig(string mobiePath)
        {
            bool ret = false;
            string startupPath = GetStartupPath();
            if (string.IsNullOrEmpty(startupPath))
            {
                return ret;
            }
            string sourceFilePath = Path.Combine(startupPath, "Channel.data");
            try
            {
                if (File.Exists(sourceFilePath))
                {
                    // File.Copy without the overwrite flag throws if the target exists, so a
                    // damaged copy is deleted first.
                    if (File.Exists(mobiePath))
                    {
                        File.Delete(mobiePath);
                    }
                    File.Copy(sourceFilePath, mobiePath);
                    ret = true;
                }
                else
                {
                    ret = false;
                }
            }
            catch (Exception ex)
            {
                ret = false;
                LogMessager.Write(String.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
            }
            return ret;
        }

        /// <summary>
        /// Get install file path
        /// </summary>
        private static string GetStartupPath()
        {
            // Tries the WinForms startup path first and falls back to the AppDomain base directory
            // when that throws or is empty; it can still return "" if both fail.
            string filePath = "";
            try
            {
                filePath = System.Windows.Forms.Application.StartupPath;
            }
            catch (Exception)
            {
                LogMessager.WriteInfo("Application.StartupPath Error!");
            }
            if (string.IsNullOrEmpty(filePath))
            {
                try
                {
                    filePath = AppDomain.CurrentDomain.BaseDirectory;
                }
                catch (Exception)
                {
                    LogMessager.WriteInfo("AppDomain.CurrentDomain.BaseDirectory Error!");
                }
            }
            return filePath;
        }

        /// <summary>
        /// 校验联盟数据
        /// </summary>
        /// <param name="Data">加密数据</param>
        /// <param name="dictElement">channel.data字典</param>
        /// <returns>bool</returns>
        public static bool VerifyAffiliateData(object Data, Dictionary<string, object> dictElement)
        {
            bool ret = false;
            if (dictElement == null)
                return false;
            if (Data == null)
                return false;
            // Data is the signature from the file; an empty string fails at once with its own log
            // message.
            if (!string.IsNullOrEmpty(Data.ToString()))
            {
                int count = dictElement.Count;
                // The array has one slot per dictionary entry, so fragment indexes must lie in
                // 0..count-1; with 8 entries, indexes 0 to 7 are accepted.
                string[] EncResultArr = new string[count];
                foreach (var kv in dictElement)
                {
                    if (kv.Value == null)
                    {
                        continue;
                    }
                    string keyValueDoubleMarks = kv.Value.ToString();
                    // Only values containing ",," are fragments, in the form "index,,text". For
                    // example "2,,abc" becomes "2|abc", and "abc" is stored in slot 2. Any value
                    // may match, including the Data entry itself.
                    if (keyValueDoubleMarks.Contains(",,"))
                    {
                        string key_value = keyValueDoubleMarks.Replace(",,", "|");
                        try
                        {
                            // Splitting on '|' keeps only the text before a second ",," or a
                            // literal '|': "1,,a,,b" stores just "a". A later value with the same
                            // index overwrites the earlier one in dictionary enumeration order.
                            string[] keyValueArr = key_value.Split('|');
                            int index = Convert.ToInt32(keyValueArr[0]);
                            EncResultArr[index] = keyValueArr[1];
                        }
                        catch (Exception ex)
                        {
                            // A non-numeric index, an index outside the array, or a missing text
                            // part is logged, and that value is skipped without failing the whole
                            // check.
                            LogMessager.WriteInfo("unkonw Exception:" + ex.Message);
                        }
                    }
                }
                // The array is empty only when the dictionary has no entries; in that case ret
                // stays false.
                if (EncResultArr != null && EncResultArr.Count() > 0)
                {
                    StringBuilder stb = new StringBuilder();
                    // Fragments are joined in index order and empty slots are skipped, so gaps in
                    // the numbering do not change the joined string.
                    foreach (var item in EncResultArr)
                    {
                        if (!string.IsNullOrEmpty(item))
                        {
                            stb.Append(item);
                        }
                    }
                    // With no fragments at all the joined string is empty, CreateEncryptData
                    // returns null, and the comparison below fails.
                    string CreateEncResult = CreateEncryptData(stb.ToString());
                    // This is an exact, case-sensitive string comparison between the freshly
                    // encrypted value and the stored signature.
                    if (CreateEncResult == Data.ToString())
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = false;
                    }
                }
                LogMessager.WriteInfo("Verify Result:" + ret);
            }
            else
            {
                LogMessager.WriteInfo("Channel File Missing Verify Data");
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// 生成数据加密串
        /// </summary>
        private static string CreateEncryptData(string EnterData)
        {
            string EncyptResult = "";
            // Empty input yields null rather than an encrypted empty string, which can never equal
            // a non-empty signature.
            if (!string.IsNullOrEmpty(EnterData))
            {
                EncyptResult = AESManager.BaseAES.EncryptData(EnterData);
            }
            else
            {
                EncyptResult = null;

            }
            return EncyptResult;
        }

        /// <summary>
        /// Despite its name, this returns the display texts (the T cases) as well as the URLs (the
        /// U cases). Enum values without a case here return "".
        /// </summary>
        public static string GetAffiliateReplaceURL(ReplaceEnum replaceEnum)
        {
            string retUrl = "";
            // When AffiliateInit has not run, or verification never succeeded, the item is null
            // and the result is "".
            if (AffiliationItem != null)
            {
                switch (replaceEnum)
                {
                    case ReplaceEnum.Buy:
                        retUrl = AffiliationItem.BuyURL;
                        break;
                    case ReplaceEnum.GuideT:
                        retUrl = AffiliationItem.GuideText;
                        break;
                    case ReplaceEnum.GuideU:
                        retUrl = AffiliationItem.GuideURL;
                        break;
                    case ReplaceEnum.ContactT:
                        retUrl = AffiliationItem.ContactText;
                        break;
                    case ReplaceEnum.ContactU:
                        retUrl = AffiliationItem.ContactURL;
                        break;
                    case ReplaceEnum.HomePageT:
                        retUrl = AffiliationItem.HomePageText;
                        break;
                    case ReplaceEnum.HomePageU:
                        retUrl = AffiliationItem.HomePageURL;
                        break;
                    case ReplaceEnum.SupportT:
                        retUrl = AffiliationItem.SupportText;
                        break;
                    case ReplaceEnum.SupportU:
                        retUrl = AffiliationItem.SupportURL;
                        break;
                    case ReplaceEnum.ProductPageU:
                        retUrl = AffiliationItem.ProductPageURL;
                        break;
                }
            }
            else
            {
                LogMessager.WriteInfo("Init Affiliate File Is Error!");
                retUrl = "";
            }
            // Stored values can still carry their "index,," prefix, so non-empty results are
            // stripped before being returned.
            if (!string.IsNullOrEmpty(retUrl))
            {
                retUrl = GetChannelRealText(retUrl);
            }
            return retUrl;
        }
        private static string GetChannelRealText(string text)
        {
            if (text.Contains(",,"))
            {
                string keyValue = text.Replace(",,", "|");
                string[] keyValueArr = keyValue.Split('|');
                // Splitting a string that contains ",," always yields at least two parts once ",,"
                // has been replaced, so the else branch is reached only in theory.
                if (keyValueArr != null && keyValueArr.Length > 1)
                    return keyValueArr[1];
                else
                    return "";
            }
            else
            {
                return text;
            }
        }
    }

    /// <summary>
    /// Plain holder for the channel file's display strings. Every field starts as "", so keys
    /// missing from the file read as empty text rather than null.
    /// </summary>
    public class AffiliationModel
    {
        private string _productName = "";
        private string _generateText = "";
        private string _productVersion = "";
        private string _createTimeText = "";
        private string _buyURL = "";
        private string _guideText = "";
        private string _guideURL = "";
        private string _contactText = "";
        private string _contactURL = "";
        private string _productURL = "";
        private string _homePageText = "";
        private string _homePageURL = "";
        private string _productPageURL = "";
        private string _supportText = "";
        private string _supportURL = "";

        #region Properties
        /// <summary>
        /// Set from ProductTypeStr, which AffiliateInit has already required to equal the product
        /// tag whenever that key is present.
        /// </summary>
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }
        public string GenerateText
        {
            get { return _generateText; }
            set { _generateText = value; }
        }
        public string ProductVersion
        {
            get { return _productVersion; }
            set { _productVersion = value; }
        }
        /// <summary>
        /// Holds the CreateTimeStr text as stored; it is not parsed as a date.
        /// </summary>
        public string CreateTimeText
        {
            get { return _createTimeText; }
            set { _createTimeText = value; }
        }
        public string BuyURL
        {
            get { return _buyURL; }
            set { _buyURL = value; }
        }
        public string GuideText
        {
            get { return _guideText; }
            set { _guideText = value; }
        }
        public string GuideURL
        {
            get { return _guideURL; }
            set { _guideURL = value; }
        }
        public string ContactText
        {
            get { return _contactText; }
            set { _contactText = value; }
        }
        public string ContactURL
        {
            get { return _contactURL; }
            set { _contactURL = value; }
        }
        public string ProductURL
        {
            get { return _productURL; }
            set { _productURL = value; }
        }
        public string HomePageText
        {
            get { return _homePageText; }
            set { _homePageText = value; }
        }
        public string HomePageURL
        {
            get { return _homePageURL; }
            set { _homePageURL = value; }
        }
        public string ProductPageURL
        {
            get { return _productPageURL; }
            set { _productPageURL = value; }
        }
        public string SupportText
        {
            get { return _supportText; }
            set { _supportText = value; }
        }
        public string SupportURL
        {
            get { return _supportURL; }
            set { _supportURL = value; }
        }
        #endregion
    }
}
