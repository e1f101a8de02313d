/*
 * Validates a registration key for the running program and records the result.
 * RegisterActivateSoftware checks a caller-supplied key with ActivateKey.VerifyKey and, when it is
 * valid, writes it under the program's section of an ini file in the app-data folder.
 * VerifySoftwareRegister later reads the stored key back and checks it again with the same two
 * chars. Both methods record the outcome in SoftwareInfo's IsRegister flag and in IsActivate on
 * the single lazily created instance. Errors are logged and reported as false.
 */
using System;
using System.Text;
using ToolsHelper.WindowAPI;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using System.Diagnostics;

namespace ToolsHelper.RegisterInfo
{
    public class ActivateManager
    {
        /// <summary>
        /// Holds the last recorded activation outcome; either public method can change it.
        /// </summary>
        private bool _isActivate;
        public bool IsActivate
        {
            set { _isActivate = value; }
            get { return _isActivate; }
        }
        private static ActivateManager _instence = null;
        public static ActivateManager CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new ActivateManager();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Returns true whenever the key verifies, even when the ini file is missing and the key is
        /// not saved. In that case IsRegister becomes true while IsActivate keeps its old value. A
        /// null or empty key returns false without logging.
        /// </summary>
        public bool RegisterActivateSoftware(string RegisterKey, char key1,char key2)
        {
            bool bOK = false;
            if (!string.IsNullOrEmpty(RegisterKey))
            {
                char ver1 = key1;
                char ver2 = key2;
                try
                {
                    KeyState ks = new KeyState();
                    ActivateKey akey = new ActivateKey();
                    // This inner catch gives verifier failures their own log line and returns
                    // false before any state changes.
                    try
                    {
                        ks = akey.VerifyKey(ver1, ver2, RegisterKey);
                    }
                    catch
                    {
                        LogMessager.WriteInfo("Exception while varifykey");
                        return false;
                    }

                    if (ks.Valid)
                    {
                        SoftwareInfo sics = SoftwareInfo.getInstence();
                        string iniFileName = SoftwareInfo.ProgramAppName;
                        if (!string.IsNullOrEmpty(iniFileName))
                        {
                            string str = CommonTools.GetAPPDATAPath();
                            string filePath = System.IO.Path.Combine(str, "calriVioConfig\\ConfigReg.ini");
                            // The file is never created here, so on a machine without it a valid
                            // key is accepted but not persisted.
                            if (System.IO.File.Exists(filePath))
                            {
                                Win32API.WritePrivateProfileString(iniFileName, "SerialNumber", RegisterKey, filePath);
                                this.IsActivate = true;
                            }
                        }

                        // bOK is assigned only in the valid branch, so an invalid key leaves the
                        // result false and IsRegister untouched.
                        bOK = ks.Valid;
                        sics.IsRegister = bOK;
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the path lookup or the ini write land here and are logged; the
                    // method then returns the value bOK held at that point.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return bOK;
        }


        /// <summary>
        /// 检查本机是否已经注册过软件
        /// </summary>
        /// <param name="key1">verifyCode</param>
        /// <param name="key2">verifyCode</param>
        /// <returns>true表示已经注册，false尚未注册</returns>
        public bool VerifySoftwareRegister(char key1, char key2)
        {
            bool bOK = false;
            KeyState ks = new KeyState();
            SoftwareInfo sis = SoftwareInfo.getInstence();
            string iniFileName = SoftwareInfo.ProgramAppName;
            if (!string.IsNullOrEmpty(iniFileName))
            {
                string str = CommonTools.GetAPPDATAPath();
                // Returning here skips the final assignment, so IsActivate keeps its previous
                // value only on this path.
                if (string.IsNullOrEmpty(str))
                {
                    LogMessager.WriteInfo("App Data Directory Path Is Null.");
                    return bOK;
                }
                string filePath = System.IO.Path.Combine(str, "calriVioConfig\\ConfigReg.ini");
                if (System.IO.File.Exists(filePath))
                {
                    // Uses a 900-character buffer. The same size is passed to
                    // GetPrivateProfileString, so longer stored keys come back truncated. The null
                    // default makes a missing entry read back empty, which skips verification.
                    StringBuilder sb = new StringBuilder(900);
                    try
                    {
                        string str1 = "";
                        Win32API.GetPrivateProfileString(iniFileName, "SerialNumber",
                            null, sb, 900, filePath);

                        if (sb != null)
                        {
                            // Trimming removes surrounding whitespace written in the file before
                            // the key reaches the verifier.
                            str1 = string.IsNullOrEmpty(sb.ToString()) ? "" : sb.ToString().Trim();
                        }

                        if (!string.IsNullOrEmpty(str1))
                        {
                            ActivateKey akey = new ActivateKey();
                            try
                            {
                                ks = akey.VerifyKey(key1, key2, str1);
                                bOK = ks.Valid;
                                sis.IsRegister = bOK;
                            }
                            catch
                            {
                                // A verifier exception leaves bOK false and does not touch
                                // IsRegister.
                                LogMessager.WriteInfo("valid register key cuse soft ware crash");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }

                }

            }
            // Reached on every path except a missing app-data path, including an empty program
            // name, which records false.
            this.IsActivate = bOK;
            return bOK;
        }



    }
}
