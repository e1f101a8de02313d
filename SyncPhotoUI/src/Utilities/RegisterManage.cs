/*
 * Drives product activation using a native activation library, an INI file under the roaming
 * application-data folder and an online validation service. A key is first decoded by the native
 * Activate export into a KeyState. A valid key is then either recorded locally (split into two
 * plain halves, or AES-encrypted through BaseAES) or sent as JSON to the service, whose status
 * code is mapped to localized text in the static ResultMessage. Later checks read the INI file
 * back, decrypt the stored key and re-verify it natively, online against the CPU ID, or against a
 * supplied code. Every method that reads or writes the INI file first requires that it already
 * exists, using the product's AppName as the section.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.Runtime.InteropServices;
using SyncPhotoUI.View.Dialog;

using ToolsHelper.RegisterInfo;
using ToolsHelper.WindowAPI;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;

using SyncPhotoUI.verifyonline;
using SyncPhotoUI.Utilities.AESManager;
using System.Management;

namespace SyncPhotoUI.Utilities
{
    public static class RegisterManage
    {
        /// <summary>
        /// Fills dwFlag with connection-type flags. Only the boolean return value is used in this
        /// class.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);

        /// <summary>
        /// Returns a pointer to native memory laid out as KeyState. Every caller in this class
        /// passes 'T' and 'B' as the two chars. Nothing here frees that memory.
        /// </summary>
        [DllImport("iActivate.dll", CallingConvention=CallingConvention.Cdecl)]
        public static extern IntPtr Activate(string registerKey, char id1, char id2);

        [DllImport("iActivate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Verify(string registerKey, char id1, char id2);

        /// <summary>
        /// Process-wide text of the last outcome, set by MatchVerifyResult, MatchOnlineVerifyResult
        /// and MatchReplaceResult. It reflects whichever call ran last and is not reset on paths
        /// that return early.
        /// </summary>
        public static string ResultMessage = "";

        /// <summary>
        /// 检查非网站注册信息是什么状态
        /// </summary>
        /// <param name="regKey"></param>
        /// <returns></returns>
        public static KeyState CheckRegKey(string regKey)
        {
            // On any exception, including a missing or failing native library, the freshly
            // constructed KeyState is returned unchanged. Callers must therefore test valid
            // instead of expecting an exception.
            KeyState keyState = new KeyState();

            try
            {
                char id1 = 'T';
                char id2 = 'B';
                IntPtr ptr = Activate(regKey, id1, id2);
                // PtrToStructure copies the native data into a managed KeyState, so later reads do
                // not touch the native memory.
                keyState = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));
            }
            catch (Exception)
            {
            }

            return keyState;
        }

        /// <summary>
        /// 网站静默试用注册注册
        /// </summary>
        /// <returns></returns>
        public static bool LocalRegisterProduct(KeyState keyState, string RegisterKey)
        {
            // Records a key in plain form, split across two INI entries that
            // VerifyLocalSoftwareRegister joins back together. The return value depends only on
            // keyState.valid. It does not depend on whether the product name was found, the file
            // existed or anything was written.
            bool result = false;

            if (keyState.valid)
            {
                int activate = keyState.activiate;
                //产品内部名称，用于读取配置文件。
                SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
                string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();
                // An empty AppName skips every write, yet a valid key still returns true.
                if (!string.IsNullOrEmpty(ProductName))
                {
                    //注册配置文件路径(采用文件夹类似Visual Studio Installer)
                    string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
                    if (File.Exists(configFile))
                    {
                        // RegisterKey must have at least 12 characters, or Substring throws and
                        // nothing here catches it. A 25-character key is stored as 12 characters
                        // under S_N_1 and 13 under S_N_2.
                        string headerKey = RegisterKey.Substring(0, 12);
                        string footerKey = RegisterKey.Substring(12, (RegisterKey.Length - 12));

                        Win32API.WritePrivateProfileString(ProductName, "S_N_1", headerKey, configFile);
                        Win32API.WritePrivateProfileString(ProductName, "S_N_2", footerKey, configFile);
                        Win32API.WritePrivateProfileString(ProductName, "Activate", activate.ToString(), configFile);
                    }
                }

                result = keyState.valid;
            }

            return result;
        }

        /// <summary>
        /// 网站在线注册
        /// </summary>
        /// <param name="keyState"></param>
        /// <param name="RegisterKey"></param>
        /// <returns></returns>
        public static bool WebRegisterProduct(KeyState keyState, string RegisterKey)
        {
            // Turns the decoded key into a JSON activation request and sends it. Only when the
            // service answers with its success code does it store the encrypted key and the
            // activation data in the INI file. The outcome text is left in ResultMessage.
            int activate = keyState.activiate;
            int license = keyState.license;
            // The raw quota field is converted to a device count by an external helper before it
            // is sent as allowactivecount.
            int quota = QuotaConvert(keyState.quota);
            int duration = keyState.duration;
            int timelimitation = keyState.timelimitation;
            int versiolimitation = keyState.versiolimitation;
            int version1 = keyState.version1;
            int version2 = keyState.version2;
            int version3 = keyState.version3;
            int year = keyState.year;
            int month = keyState.month;
            int day = keyState.day;

            string cpuid = GetComputerCpuID();
            Boolean nullTimelimitation = false;
            // The flag inverts the raw value. A timelimitation of 0 is sent as the string True,
            // and any non-zero value as False, since string.Format writes a Boolean as True or
            // False. The version flag below follows the same rule.
            if (timelimitation == 0)
            {
                nullTimelimitation = true;
            }
            else
            {
                nullTimelimitation = false;
            }
            Boolean nullVersioimitation = false;
            if (versiolimitation == 0)
            {
                nullVersioimitation = true;
            }
            else
            {
                nullVersioimitation = false;
            }

            StringBuilder productVersion = new StringBuilder();
            productVersion.Append(version1 + "." + version2 + "." + version3);
            StringBuilder expireDate = new StringBuilder();
            // Written without zero padding; for example, fields 1, 2 and 3 give 1-2-3 00:00:00.
            expireDate.Append(year + "-" + month + "-" + day + " 00:00:00");

            // Fields are appended in a fixed order with no trailing comma after the last one.
            // allowactivecount is written as an unquoted number, and every other value, including
            // the two Boolean flags, as a quoted string.
            StringBuilder json = new StringBuilder();
            //参数1:
            json.Append("{");
            //参数2:
            json.Append(string.Format("\"licence\":\"{0}\",", RegisterKey));
            //参数3:最大激活数
            json.Append(string.Format("\"allowactivecount\":{0},", Convert.ToInt32(quota)));
            //参数4:激活时间，根据最后激活时间按天算(expireDate)
            json.Append(string.Format("\"allowlastactivedate\":\"{0}\",", expireDate));
            //参数5:获取iTunes版本限制
            json.Append(string.Format("\"limititunesversion\":\"{0}\",", ""));
            //参数6:获取iOS版本限制
            json.Append(string.Format("\"limitiosversion\":\"{0}\",", ""));
            //参数7:
            json.Append(string.Format("\"duedate\":\"{0}\",", duration));
            //参数8:
            json.Append(string.Format("\"machinecode\":\"{0}\",", cpuid));
            //参数9:
            json.Append(string.Format("\"licensetype\":\"{0}\",", license));
            //参数10:
            json.Append(string.Format("\"productversion\":\"{0}\",", productVersion.ToString()));
            //参数11:
            json.Append(string.Format("\"activatetype\":\"{0}\",", activate));
            //参数12:
            json.Append(string.Format("\"timelimitation\":\"{0}\",", nullTimelimitation));
            //参数13:
            json.Append(string.Format("\"versionlimitation\":\"{0}\",", nullVersioimitation));
            //参数14:工具名
            json.Append(string.Format("\"productname\":\"{0}\",", "PhotoTrans"));
            //参数15:产品型号
            json.Append(string.Format("\"producttype\":\"{0}\",", "Family"));
            //参数16:
            json.Append(string.Format("\"runtime\":\"{0}\",", "Windows"));
            //参数17:
            json.Append(string.Format("\"localtime\":\"{0}\"", DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss")));
            json.Append("}");

            //2>注册
            imobie_validationPortClient activate_lience_Client = new imobie_validationPortClient();
            string result = "";
            try
            {
                // Any service or transport exception is logged and then treated like an empty
                // reply, which MatchVerifyResult maps to false.
                result = activate_lience_Client.Activate_lience(json.ToString());
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("online Activate failed!Exception:" + ex.Message);
                result = "";
            }

            string key = "";
            string activationCode = "";
            if (!string.IsNullOrEmpty(result))
            {
                // A success reply has the form 000&code. The part before the first & becomes the
                // status, the next part becomes the activation code, and any further parts are
                // ignored. Any other reply is used whole as the status: for example, 002 gives
                // status 002 and an empty activation code.
                if (result.StartsWith("000&"))
                {
                    string[] results = result.Split('&');
                    if (results != null && results.Count() > 0)
                    {
                        key = results[0];
                        activationCode = results[1];
                    }
                }
                else
                {
                    key = result;
                }
            }

            string tempString = "0";
            // The encrypted counter is written to StartCount below. It is computed even when
            // activation fails, and it is then not used.
            tempString = BaseAES.EncryptData(tempString);

            // MatchVerifyResult also sets ResultMessage, so callers read the outcome text after
            // this returns.
            bool result_in = MatchVerifyResult(key);
            if (result_in)
            {
                //本地注册文件
                string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
                if (File.Exists(configFile))
                {
                    SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
                    string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();

                    // Stored encrypted under RegisterKey. WebTempSoftwareRegister,
                    // VerifyWebSoftwareRegister and VerifyAESLocalSoftwareRegister read and
                    // decrypt this entry.
                    string regKey = BaseAES.EncryptData(RegisterKey);
                    Win32API.WritePrivateProfileString(ProductName, "RegisterKey", regKey, configFile);
                    Win32API.WritePrivateProfileString(ProductName, "Activate", activate.ToString(), configFile);
                    Win32API.WritePrivateProfileString(ProductName, "ActivationCode", activationCode, configFile);
                    // A value of 0 marks a full registration. TemporaryRegisterProduct writes 1
                    // and refuses to run when it reads 2.
                    Win32API.WritePrivateProfileString(ProductName, "TemporaryRegister", "0", configFile);
                    Win32API.WritePrivateProfileString(ProductName, "StartCount", tempString, configFile);
                }
            }

            return result_in;
        }

        /// <summary>
        /// 在线注册
        /// </summary>
        /// <param name="RegisterKey"></param>
        /// <returns></returns>
        public static bool WebRegister(String RegisterKey)
        {
            // Runs online activation only when all of these hold: the key is non-empty, the native
            // library sits next to the executable and has the expected signer, the key decodes as
            // valid, its activiate value is 0, and the system reports a connection. An invalid key
            // shows an error dialog. Every other failed condition returns false silently.
            bool result = false;
            string regkey = RegisterKey;

            if (!string.IsNullOrEmpty(regkey))
            {
                string appPath = System.AppDomain.CurrentDomain.BaseDirectory;
                if (!string.IsNullOrEmpty(appPath))
                {
                    string dllPath = Path.Combine(appPath, "iActivate.dll");
                    if (File.Exists(dllPath))
                    {
                        // In this method the signer check comes before CheckRegKey loads and calls
                        // the native library, so an unsigned file is never called from here.
                        bool signedDll = ToolsHelper.Tool.CommonTools.GetNameOfSigner(dllPath, "calriVio Co., Ltd");
                        if (signedDll)
                        {
                            KeyState keyState = CheckRegKey(regkey);
                            if (!keyState.valid)
                            {
                                string RegisterErrorMsg = LanguageResManager.GetResourceValue("activate_error_code_1");
                                ActivateResultView resultView = new ActivateResultView(false, RegisterErrorMsg);
                                // Shows a modal error dialog and then returns false, so the caller
                                // does not need to show one.
                                resultView.ShowDialog();
                                return result;
                            }
                            if (keyState.activiate == 0)
                            {
                                if (VerifyInternetConnected())
                                {
                                    result = WebRegisterProduct(keyState, regkey);
                                }
                            }
                        }
                    }
                }
            }
            
            return result;
        }

        /// <summary>
        /// 转换激活数
        /// </summary>
        /// <param name="quotaValue"></param>
        /// <returns></returns>
        public static int QuotaConvert(int quotaValue)
        {
            // Delegates entirely to the external keygen helper; the mapping from quota to device
            // count is not defined in this class.
            return ToolsHelper.KeygenKey.AnalyzeLincense.QuotaToDeviceNum(quotaValue);
        }

        /// <summary>
        /// 在线临时注册
        /// </summary>
        /// <returns></returns>
        public static bool WebTempSoftwareRegister()
        {
            // Re-runs online activation for the key stored encrypted under RegisterKey. The steps
            // are: read it, decrypt it with BaseAES, decode it natively, then send it through
            // WebRegisterProduct. A missing entry, a decryption that returns empty text or an
            // invalid key all return false without contacting the service.
            bool result = false;
            //读取本地配置注册文件
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            //获取产品名称，用于读取配置文件
            string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();

            if (!string.IsNullOrEmpty(ProductName))
            {
                //注册文件读取
                string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");

                if (File.Exists(configFile))
                {
                    StringBuilder regKeyTemp = new StringBuilder(500);
                    try
                    {
                        string regKey = "";
                        // The 500-character buffer bounds the value read, and
                        // GetPrivateProfileString truncates longer entries to fit. A null default
                        // makes an absent entry read as empty.
                        Win32API.GetPrivateProfileString(ProductName, "RegisterKey", null, regKeyTemp, 500, configFile);
                        if (regKeyTemp != null && !string.IsNullOrEmpty(regKeyTemp.ToString()))
                        {
                            regKey = regKeyTemp.ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            regKey = BaseAES.DecryptData(regKey);
                        }
                        else
                        {
                            regKey = "";
                        }
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            KeyState keyState = CheckRegKey(regKey);
                            if (keyState.valid)
                            {
                                result = WebRegisterProduct(keyState, regKey);
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are only logged. result keeps its earlier value, which is
                        // false unless WebRegisterProduct had already returned.
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 在线临时注册&激活
        /// </summary>
        /// <returns></returns>
        public static bool TemporaryRegisterProduct(KeyState keyState, string RegisterKey)
        {
            // Stores a trial registration: the encrypted key, the activiate value, the encrypted
            // current time as regTimes, and TemporaryRegister set to 1. A stored TemporaryRegister
            // of 2 blocks this with a dialog and returns false. Otherwise the return value mirrors
            // keyState.valid, even when the INI file is missing and nothing is written.
            bool result = false;

            if (keyState.valid)
            {
                int activate = keyState.activiate;
                //读取本地配置注册文件
                SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
                //获取产品名称，用于写入配置文件
                string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();
                // DateTime.ToString without a format uses the current culture, so the text
                // encrypted into regTimes depends on regional settings.
                string regDate = DateTime.Now.ToString();
                if (!string.IsNullOrEmpty(regDate))
                {
                    regDate = BaseAES.EncryptData(regDate);
                }
                else
                {
                    regDate = "";
                }
                if (!string.IsNullOrEmpty(ProductName))
                {
                    string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
                    
                    if (File.Exists(configFile))
                    {
                        StringBuilder temporaryRegister = new StringBuilder(500);
                        string tempRegister = "";
                        try
                        {
                            Win32API.GetPrivateProfileString(ProductName, "TemporaryRegister", null, temporaryRegister, 500, configFile);
                            if (temporaryRegister != null && !string.IsNullOrEmpty(temporaryRegister.ToString()))
                            {
                                tempRegister = temporaryRegister.ToString().Trim();
                            }
                        }
                        catch
                        {
                            // A failed read counts as no earlier trial, so the check below lets
                            // registration proceed.
                            tempRegister = "";
                        }

                        if (tempRegister.Equals("2"))
                        {
                            string RegisterErrorMsg = LanguageResManager.GetResourceValue("activate_temporary_failure");
                            ActivateResultView resultView = new ActivateResultView(false, RegisterErrorMsg);
                            resultView.ShowDialog();
                            return false;
                        }

                        // EncryptData can return empty or null, and that value is passed to the
                        // write as is.
                        string regKey = BaseAES.EncryptData(RegisterKey);
                        Win32API.WritePrivateProfileString(ProductName, "RegisterKey", regKey, configFile);
                        Win32API.WritePrivateProfileString(ProductName, "Activate", activate.ToString(), configFile);
                        Win32API.WritePrivateProfileString(ProductName, "regTimes", regDate, configFile);
                        Win32API.WritePrivateProfileString(ProductName, "TemporaryRegister", "1", configFile);
                    }
                }

                result = keyState.valid;
            }

            return result;
        }

        /// <summary>
        /// 获取注册文件路径
        /// </summary>
        /// <returns></returns>
        public static string GetRoamingCatalogue()
        {
            // Every INI path in this class is this folder combined with the same relative
            // ConfigReg.ini path.
            string configFilePath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();

            return configFilePath;
        }

        /// <summary>
        /// 获取CPU序列号
        /// </summary>
        /// <returns></returns>
        public static string GetComputerCpuID()
        {
            // Queries WMI Win32_Processor and keeps the ProcessorId of the first instance only. It
            // returns an empty string when there are no instances. It returns null on any error,
            // including a missing ProcessorId, because ToString on a null value throws and the
            // catch sets null.
            string cpuid = "";
            try
            {
                ManagementClass cimobject = new ManagementClass("win32_processor");
                ManagementObjectCollection moc = cimobject.GetInstances();
                foreach (ManagementObject mo in moc)
                {
                    cpuid = mo["processorid"].ToString();
                    break;
                }
            }
            catch (Exception ex)
            {
                cpuid = null;
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }

            return cpuid;
        }

        /// <summary>
        /// 在线注册输出查询结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private static bool MatchVerifyResult(string result)
        {
            // Maps the status from an activation reply to a localized ResultMessage, and only 000
            // returns true. Codes 006 to 011 share one message. Any unlisted code, such as 004,
            // gets the fixed unknown-error text. An empty status returns false before the log and
            // leaves ResultMessage untouched.
            LogMessager.WriteInfo(string.Format("-------online Activate Result:{0}-------", result));

            bool bl = false;
            if (string.IsNullOrEmpty(result))
            {
                return bl;
            }
            switch (result)
            {
                case "000":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_5");
                    bl = true;//成功
                    break;
                case "001":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_1");
                    break;
                case "002":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_2");
                    break;
                case "003":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_3");
                    break;
                case "006":
                case "007":
                case "008":
                case "009":
                case "010":
                case "011":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_9");
                    break;
                case "012":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_12"); //激活失败
                    break;
                default:
                    ResultMessage = "Unknown error!";
                    break;
            }
            return bl;
        }

        /// <summary>
        /// 在线替代验证激活码输出查询结果
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        public static bool MatchReplaceResult(string result, string userInfo)
        {
            // Handles the reply to a replacement-code check. An empty reply sets a server-error
            // message. When the INI file exists: 013 flags the stored code as old and saves
            // userInfo, 014 changes nothing, 015 deletes the file, and any other code returns
            // true. When the file is missing, every non-empty reply returns false.
            bool bl = false;
            if (string.IsNullOrEmpty(result))
            {
                ResultMessage = LanguageResManager.GetResourceValue("enter_webserver_error");
                return bl;
            }

            //本地注册文件
            string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");
            if (File.Exists(configFile))
            {
                //读取本地配置注册文件
                SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
                //获取产品名称，用于读取配置文件
                string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();

                switch (result)
                {
                    case "013":
                        ResultMessage = LanguageResManager.GetResourceValue("server_013"); //"输出文本说明：数据库查询返回匹配结果（该注册码非最新替代激活码）：请您复制相关个人注册信息和当前输入的注册码到文本处理工具（记事本即可），并联系我们的CS，告知激活码问题，获取匹配的替代激活码。"
                        Win32API.WritePrivateProfileString(ProductName, "isOldRegisterCode", "true", configFile);
                        Win32API.WritePrivateProfileString(ProductName, "consumerInfo", userInfo, configFile);
                        break;
                    case "014":  //错误的激活数数据库中没匹配到相应的记录
                        break;
                    case "015":  //用于匹配的注册码未能识别，请确认注册码输入的准确性。（该错误输出原因老版本注册软件中激活码错误入库）可直接重新获取验证匹配的替代激活码（当替代验证码无法识别，可根据验证匹配入库的新替代激活码进行验证激活操作）
                        ResultMessage = LanguageResManager.GetResourceValue("server_015");
                        //删除本地注册文件
                        try
                        {
                            // Deleting removes the whole file, including any other products'
                            // sections, and a failed delete is silently ignored.
                            File.Delete(configFile);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    default:
                        bl = true;
                        break;
                }
            }

            return bl;
        }

        /// <summary>
        /// 判断是否链接的网络
        /// </summary>
        /// <returns></returns>
        public static bool VerifyInternetConnected()
        {
            // A true result only means the system reports some connection. It does not mean that
            // the validation service is reachable.
            int desc = 0;
            if (InternetGetConnectedState(ref desc, 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 非网站静默注册注册码识别
        /// </summary>
        /// <returns></returns>
        public static bool VerifyLocalSoftwareRegister()
        {
            // Counterpart to LocalRegisterProduct. It joins S_N_1 and S_N_2 back into the plain
            // key and checks it with the native Verify export rather than Activate. The result is
            // false when the file or both entries are missing.
            char chr1 = 'T';
            char chr2 = 'B';
            bool result = false;
            KeyState keyState = new KeyState();
            //读取本地配置注册文件
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            //获取产品名称，用于读取配置文件
            string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();
            if (!string.IsNullOrEmpty(ProductName))
            {
                //注册文件读取
                string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");

                if (File.Exists(configFile))
                {
                    StringBuilder regKeyTemp = new StringBuilder(500);
                    try
                    {
                        string regKey = "";
                        Win32API.GetPrivateProfileString(ProductName, "S_N_1", null, regKeyTemp, 500, configFile);
                        if (regKeyTemp != null && !string.IsNullOrEmpty(regKeyTemp.ToString()))
                        {
                            regKey = regKeyTemp.ToString().Trim();
                        }
                        // The same buffer is reused, so it is emptied before the second read.
                        regKeyTemp.Clear();
                        Win32API.GetPrivateProfileString(ProductName, "S_N_2", null, regKeyTemp, 500, configFile);
                        if (regKeyTemp != null && !string.IsNullOrEmpty(regKeyTemp.ToString()))
                        {
                            regKey += regKeyTemp.ToString().Trim();
                        }

                        if (!string.IsNullOrEmpty(regKey))
                        {
                            IntPtr ptr = Verify(regKey, chr1, chr2);
                            keyState = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));
                            result = keyState.valid;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 网站注册匹配
        /// </summary>
        /// <returns></returns>
        public static bool VerifyWebSoftwareRegister()
        {
            // Decrypts the stored RegisterKey and asks the service to validate it together with
            // this machine's CPU ID. No call is made when decryption yields empty text or the CPU
            // ID is null or empty, and then the result is false.
            bool result = false;
            //读取本地配置注册文件
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            //获取产品名称，用于读取配置文件
            string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();

            if (!string.IsNullOrEmpty(ProductName))
            {
                //注册文件读取
                string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");

                if (File.Exists(configFile))
                {
                    StringBuilder regKeyTemp = new StringBuilder(500);
                    try
                    {
                        string regKey = "";
                        string encryRegKey = "";
                        Win32API.GetPrivateProfileString(ProductName, "RegisterKey", null, regKeyTemp, 500, configFile);
                        if (regKeyTemp != null && !string.IsNullOrEmpty(regKeyTemp.ToString()))
                        {
                            regKey = regKeyTemp.ToString().Trim();
                        }
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            encryRegKey = BaseAES.DecryptData(regKey);
                        }
                        else
                        {
                            encryRegKey = "";
                        }
                        if (!string.IsNullOrEmpty(encryRegKey))
                        {
                            string cpuid = GetComputerCpuID();
                            if (!string.IsNullOrEmpty(cpuid))
                            {
                                imobie_validationPortClient client = new imobie_validationPortClient();
                                // This synchronous call blocks until the service replies. Any
                                // exception it throws lands in the catch below and leaves result
                                // false.
                                string verifyResult = client.validation_licence(encryRegKey, cpuid);
                                result = MatchOnlineVerifyResult(verifyResult);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same pattern as MatchVerifyResult but for validation replies, and only 000
        /// returns true. Here 007 to 010 share one message. Codes such as 003, 006, 011 and 012,
        /// which the activation mapping knows, fall to the unknown-error text in this mapping.
        /// </summary>
        private static bool MatchOnlineVerifyResult(string result)
        {
            #region 在线注册识别验证输出查询结果信息
            /*返回字符串
               000_Success!;
               001_the licence is wrong;
               002_Abnormal request;
               007_Licence is out of date,you account has used;
               008_No TimeLimit;
               009_No VersionLimint
             */
            #endregion

            LogMessager.WriteInfo(string.Format("-------online Activate Verify Result:{0}-------", result));

            bool bl = false;
            if (string.IsNullOrEmpty(result))
            {
                return bl;
            }
            switch (result)
            {
                case "000":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_5");//"Success";
                    bl = true;//成功
                    break;
                case "001":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_1");//"激活码失效";
                    break;
                case "002":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_2");//"超过激活数";
                    break;
                case "007":
                case "008":
                case "009":
                case "010":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_8");//"激活码无效";
                    break;
                case "016":
                    ResultMessage = LanguageResManager.GetResourceValue("activate_error_code_10");//"激活码与机器码不匹配";
                    break;
                default:
                    ResultMessage = "Unknown error!";
                    break;
            }

            return bl;
        }

        /// <summary>
        /// AES方式非网站静默注册注册码识别
        /// </summary>
        /// <returns></returns>
        public static bool VerifyAESLocalSoftwareRegister(string regCode)
        {
            // Returns true only when the stored RegisterKey and regCode both decrypt to the same
            // non-empty text. An empty or undecryptable regCode decrypts to empty text and so
            // gives false.
            bool result = false;
            //读取本地配置注册文件
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            //获取产品名称，用于读取配置文件
            string ProductName = softwareInfo.ProgramBaseInfo.AppName.ToString();
            if (!string.IsNullOrEmpty(ProductName))
            {
                //注册文件读取
                string configFile = System.IO.Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\ConfigReg.ini");

                if (File.Exists(configFile))
                {
                    StringBuilder regKeyTemp = new StringBuilder(500);
                    try
                    {
                        string regKey = "";
                        Win32API.GetPrivateProfileString(ProductName, "RegisterKey", null, regKeyTemp, 500, configFile);
                        if (regKeyTemp != null && !string.IsNullOrEmpty(regKeyTemp.ToString()))
                        {
                            regKey = regKeyTemp.ToString().Trim();
                        }             
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            regKey = BaseAES.DecryptData(regKey);
                        }
                        else
                        {
                            regKey = "";
                        }
                        if (!string.IsNullOrEmpty(regKey))
                        {
                            string cpuid = GetComputerCpuID();
                            // The stored key is decrypted before this instance is created, and
                            // regCode after it. Each decryption uses the static BaseAES key as it
                            // stands at that moment.
                            BaseAES aes = new OnlineActivateAES(cpuid);
                            string toDecrypt = BaseAES.DecryptData(regCode);
                            if (regKey.Equals(toDecrypt))
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            }

            return result;
        }
    }
}
