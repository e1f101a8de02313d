/*
 * Validates a license and records the registration for the running product in one of three stores:
 * registry values, a binary plist file, or an INI file. The registry and plist schemes look the
 * license up in AppLicenseKey's fixed table and accept it only for the product SoftwareInfo
 * reports. The INI scheme parses it through AnalyzeLincense and also checks product, device count,
 * activation deadline and verify mode. Each store gets name, version, serial and time in plain
 * text, plus usage counters and time DES-encrypted under a disk-derived key. Rejected licenses
 * raise an exception with code ITIP022.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Permissions;
using ToolsHelper.Tool;
using ToolsHelper.SysLog;
using ToolsHelper.Plist;
using ToolsHelper.Entity;
using ToolsHelper.KeygenKey;
using ToolsHelper.Enum;
using ToolsHelper.WindowAPI;
namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// 写注册表
    /// </summary>
    public class RegisterClass
    {
        private static RegisterClass _instence;
        /// <summary>
        /// Captured once when the instance is built; the plist and INI schemes read product data
        /// through this reference.
        /// </summary>
        SoftwareInfo software = SoftwareInfo.getInstence();

        /// <summary>
        /// 私有空构造方法
        /// </summary>
        private RegisterClass()
        {

        }

        /// <summary>
        /// 获取实例化对象
        /// </summary>
        /// <returns></returns>
        public static RegisterClass getInstence()
        {
            // Returns the same instance after the first call; the private constructor leaves no
            // other way to create one.
            if (null == _instence)
            {
                _instence = new RegisterClass();
                return _instence;
            }
            return _instence;
        }

        //License方式注册
        #region 老版本的注册方式，将数据保存在注册表中
        /// <summary>
        /// 序列号注册方式
        /// 将注册数据存入注册表
        /// </summary>
        /// <param name="License">序列号</param>
        /// <returns>true成功，false失败</returns>
        public bool WriteRegisterByLicence(string license)
        {
            SoftwareInfo software = SoftwareInfo.getInstence();
            string AppName = software.AppName;
            string VersionNumber = software.VersionNumber;
            string ProductName = "";
            string ProductType = "";
            // An unknown or empty license leaves ProductName empty, which fails the comparison
            // below and ends in the ITIP022 exception.
            this.CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), ref ProductName, ref ProductType);
            if (ProductName == software.ProgramBaseInfo.AppName.ToString())
            {
                // Captured once so that the plain RegDateTime value and the encrypted SoftData
                // value below hold the same timestamp.
                string RegDateTime = DateTime.Now.ToString();
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString()))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.SerialNumber.ToString(), license))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.RegDateTime.ToString(), RegDateTime))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                // The key must be set before any DesEncrypt call. The counters that follow are
                // encrypted with a key derived from this machine's disk, while the name, version,
                // serial and date above are stored in plain text.
                CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString())))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString())))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString())))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString())))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString())))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
                if (false == OperatingRegister.WriteReg("", RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(RegDateTime)))
                {
                    //因为是一次注册，要么一起成功，要么失败，所以失败则删除以前注册表中保存的东西。
                    OperatingRegister.DeleteRegSubkey("");
                    return false;
                }
            }
            else
            {
                // Reached when the license is missing from the table or belongs to another
                // product; nothing is written in that case.
                throw new Exception("ITIP022");
            }
            return true;
        }
        #endregion

        #region 新版本的注册方式，将数据保存在plist的注册信息文件中
        /// <summary>
        /// 序列号注册方式
        /// 将注册数据存入plist文件
        /// </summary>
        /// <param name="License">序列号</param>
        /// <returns>true成功，false失败</returns>
        public bool WriteRegisterDBLicence(string license)
        {
            string AppName = software.AppName;
            string VersionNumber = software.VersionNumber;
            bool IsNewWrite = true;
            string ProductName = "";
            string ProductType = "";
            // Same lookup as the registry scheme; only a license for the running product goes on
            // to touch the plist file.
            this.CheckLicence(license, AppLicenseKey.GetAppLicenseKey(), ref ProductName, ref ProductType);
            if (ProductName == software.ProgramBaseInfo.AppName.ToString())
            {
                Dictionary<string, object> plistDic = null;
                string plistpath = software.GetRegPlistFilePath();
                // When the file exists, its whole content is loaded so that entries for other
                // products survive the rewrite. The cast requires the plist root to be a
                // dictionary.
                if (File.Exists(plistpath))
                {
                    //读取原有plist文件数据到字典
                    plistDic = (Dictionary<string, object>)PListReadWrite.readPlist(plistpath);
                }
                else
                {
                    //创建字典
                    plistDic = new Dictionary<string, object>();
                }
                if (ProductName == software.ProgramBaseInfo.AppName.ToString())
                {
                    //取出iMobie对应的字典
                    Dictionary<string, object> calriVioDic = null;
                    // An empty or missing root gets a fresh calriVio dictionary, as does a root
                    // without that key.
                    if (null != plistDic && plistDic.Count > 0)
                    {
                        if (plistDic.ContainsKey(RegKeyEnum.calriVio.ToString()))
                        {
                            // The existing nested dictionary is edited in place by reference, so
                            // it must not be added to the root again; adding it would throw on the
                            // duplicate key.
                            IsNewWrite = false;
                            calriVioDic = (Dictionary<string, object>)plistDic[RegKeyEnum.calriVio.ToString()];
                        }
                        else
                        {
                            calriVioDic = new Dictionary<string, object>();
                        }
                    }
                    else
                    {
                        calriVioDic = new Dictionary<string, object>();
                    }
                    //往此字段中写入注册数据
                    RegSoftwarBaseInfo(software, license, ref calriVioDic);
                    // A fresh calriVio dictionary is attached to the root only here, after it has
                    // been filled. The whole root is then written back as a binary plist,
                    // replacing the file.
                    if (IsNewWrite)
                    {
                        plistDic.Add(RegKeyEnum.calriVio.ToString(), calriVioDic);
                    }
                    //最后再将字典序列化成plist文件
                    PListReadWrite.writeBinary(plistDic, plistpath);

                }
            }
            else
            {
                // Same rejection as the registry scheme; nothing is read or written before it.
                throw new Exception("ITIP022");
            }
            return true;
        }

        /// <summary>
        /// 接受注册信息
        /// </summary>
        /// <param name="software"></param>
        /// <param name="License"></param>
        /// <param name="calriVioDic"></param>
        private void RegSoftwarBaseInfo(SoftwareInfo software, string License, ref Dictionary<string, object> calriVioDic)
        {
            // Builds one per-product record and stores it under the product name inside calriVio.
            // Dictionary.Add throws ArgumentException if calriVio already holds an entry for this
            // product.
            Dictionary<string, object> AppDic = new Dictionary<string, object>();
            string RegDateTime = DateTime.Now.ToString();
            AppDic.Add(RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString());
            AppDic.Add(RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion);
            AppDic.Add(RegKeyEnum.SerialNumber.ToString(), License);
            AppDic.Add(RegKeyEnum.RegDateTime.ToString(), RegDateTime);
            // Same key rule as the registry scheme: the disk-derived key must be set before the
            // encrypted counters and SoftData are produced.
            CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
            AppDic.Add(RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString()));
            AppDic.Add(RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString()));
            AppDic.Add(RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString()));
            AppDic.Add(RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString()));
            AppDic.Add(RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString()));
            AppDic.Add(RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(RegDateTime));
            calriVioDic.Add(software.ProgramBaseInfo.AppName.ToString(), AppDic);
        }
        #endregion

        #region 新版本的注册方式，将注册信息保存到注册信息ini文件
        /// <summary>
        /// 序列号注册方式
        /// 将注册数据存入注册信息文件
        /// </summary>
        /// <param name="License">序列号</param>
        /// <returns>true成功，false失败</returns>
        public bool WriteRegIniLicence(string license)
        {
            bool LicenseIsRight = false;
            // Normalised to upper case; this is also the form written to the INI file as
            // SerialNumber.
            license = license.ToUpper();
            LicenseInfoEntity licenseInfo = null;
            DateTime currentTime = DateTime.Now;
            // Round-tripping through the short date string drops the time of day, giving today at
            // midnight for the deadline comparison below.
            DateTime ZeroTime = Convert.ToDateTime(currentTime.ToShortDateString());

            string searchLicense = "";
            searchLicense = SoftwareInfo.SearchAndReplaceLicense(software.ProgramBaseInfo.AppName, license);
            // A non-empty result that differs from the input replaces the license; an empty result
            // keeps the original.
            if (!string.IsNullOrEmpty(searchLicense) && !searchLicense.Equals(license))
            {
                license = searchLicense;
            }
            if (string.IsNullOrEmpty(license))
            {
                LicenseIsRight = false;
            }
            else
            {
                // Empty input skips parsing and is rejected directly; otherwise the license must
                // parse, and parsing yields its decoded fields.
                LicenseIsRight = CheckLicence(license, out licenseInfo);
            }
            //判断license是否属于当前app
            if (LicenseIsRight)
            {
                // Accepted only if the parsed product matches the running app and at least one
                // device activation is allowed.
                if (null != licenseInfo &&
                    licenseInfo.ProductName.ToString().Equals(software.ProgramBaseInfo.AppName.ToString())
                    && licenseInfo.AllowActivateDeviceNum > 0
                   )
                {
                    //超过最终激活时间则无效
                    if (licenseInfo.CheckiTunesIOSTimeLimit
                       && ((ZeroTime.CompareTo(Convert.ToDateTime(licenseInfo.FinallyActivationTimeLimit)) > 0)))
                    {
                        // The deadline applies only when CheckiTunesIOSTimeLimit is set. A
                        // deadline one day before today gives CompareTo > 0 and rejects the
                        // license, while a deadline equal to today's midnight gives 0 and still
                        // passes.
                        LicenseIsRight = false;
                    }
                }
                else
                {
                    LicenseIsRight = false;
                }
            }
            if (LicenseIsRight)
            {
                // Only locally verified licenses are written; online-verified ones are logged and
                // rejected, like any other mode.
                if (licenseInfo.VerifyMode == VerifyEnum.LocalVerify)
                {
                    string registPath = software.GetRegIniFilePath();
                    if (File.Exists(registPath))
                    {
                        // Deleting the old file first means no keys from an earlier registration
                        // remain beside the new ones.
                        File.Delete(registPath);
                    }

                    // One timestamp feeds both RegDateTime and the encrypted SoftData entry.
                    string RegDateTime = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss");
                    string AppName = software.ProgramBaseInfo.AppName.ToString();
                    // All values go into a section named after the product;
                    // WritePrivateProfileString creates the file on the first write if it does not
                    // exist.
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.AppName.ToString(), software.ProgramBaseInfo.AppName.ToString(), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.VersionNumber.ToString(), software.ProgramBaseInfo.AppVersion, registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.SerialNumber.ToString(), license, registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.RegDateTime.ToString(), RegDateTime, registPath);
                    try
                    {
                        // A failure reading the disk ID is swallowed, leaving CustomDESEncode.Key
                        // with whatever value it held before, so the encrypted entries below are
                        // still written.
                        CustomDESEncode.Key = OperatingRegister.GetHardDiskID();
                    
                    }
                    catch 
                    {

                    }
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.ImportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportNum.ToString()), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.ExportNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportNum.ToString()), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.DeleteNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.DeleteNum.ToString()), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.ImportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ImportAppNum.ToString()), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.ExportAppNum.ToString(), CustomDESEncode.DesEncrypt(software.ProgramBaseInfo.ExportAppNum.ToString()), registPath);
                    Win32API.WritePrivateProfileString(AppName, RegKeyEnum.SoftData.ToString(), CustomDESEncode.DesEncrypt(RegDateTime), registPath);
                    if (File.Exists(registPath) == false)
                    {
                        // The individual write results are not checked; the file's existence after
                        // the writes is the only success test here.
                        return false;
                    }
                }
                else if (licenseInfo.VerifyMode == VerifyEnum.OnLineVerify)
                {
                    // Logged at Info level, then rejected with the same code as any other failure.
                    LogMessager.Write("The license is online's license!", LogMessager.LogMessageType.Info);
                    throw new Exception("ITIP022");
                }
                else
                {
                    throw new Exception("ITIP022");
                }
            }
            else
            {
                // Every rejection path here surfaces as the same ITIP022 exception rather than a
                // false return.
                throw new Exception("ITIP022");
            }
            return true;
        }
        #endregion

        /// <summary>
        /// 验证注册license并获取产品类型
        /// </summary>
        /// <param name="license">注册license</param>
        /// <param name="serialNumberDic">所有License</param>
        /// <param name="ProductName">输出产品名称</param>
        /// <param name="ProductType">输出产品类型</param>
        private void CheckLicence(string license, Dictionary<string, Dictionary<string, List<string>>> serialNumberDic, ref string ProductName, ref string ProductType)
        {
            // Searches every product, then every program type, then every key, comparing
            // case-insensitively via ToLower; the first match sets both outputs and returns. A
            // null or empty license, or no match, leaves ProductName and ProductType unchanged.
            // Example: "anytrans-gifts-key-1" sets AnyTrans and Gifts.
            if (!string.IsNullOrEmpty(license))
            {
                foreach (KeyValuePair<string, Dictionary<string, List<string>>> proNameLicenseInfo in serialNumberDic)
                {
                    foreach (KeyValuePair<string, List<string>> proTypeLicenseInfo in proNameLicenseInfo.Value)
                    {
                        foreach (string proLicense in proTypeLicenseInfo.Value)
                        {
                            if (license.ToLower() == proLicense.ToLower())
                            {
                                ProductName = proNameLicenseInfo.Key;
                                ProductType = proTypeLicenseInfo.Key;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 验证License
        /// </summary>
        /// <param name="License">License</param>
        /// <param name="licenseInfo">输出License包含的信息</param>
        /// <returns>true成功，false失败</returns>
        private bool CheckLicence(string License, out LicenseInfoEntity licenseInfo)
        {
            bool flag = false;
            // AnalyzeLicenseInfo must run before GetLicenseInfo, because the parsed fields are
            // read back from the same shared analyzer instance. On failure, licenseInfo is null.
            AnalyzeLincense anLicense = AnalyzeLincense.getInstence();
            flag = anLicense.AnalyzeLicenseInfo(License);
            if (flag)
            {
                licenseInfo = anLicense.GetLicenseInfo();
            }
            else
            {
                licenseInfo = null;
            }
            return flag;
        }
    }
}
