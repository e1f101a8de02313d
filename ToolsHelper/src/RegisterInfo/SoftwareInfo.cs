using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using ToolsHelper.KeygenKey;
using ToolsHelper.Tool;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The running program: its identity (ProgramAppName picks the AppNameEnum member), trial
    /// limits, registration state, registration file paths and the installed iTunes version.
    /// One shared instance.
    /// </summary>
    public class SoftwareInfo
    {
        private static SoftwareInfo _instence;
        private static string _programAppName;
        private static string _imobieDevicePath;
        private ProgramBaseInfo _programBaseInfo;
        private string _releaseTime;
        private bool _isRegister;

        /// <summary>
        /// The program's name; set first thing at start. Names an AppNameEnum member.
        /// </summary>
        public static string ProgramAppName
        {
            get { return _programAppName; }
            set
            {
                _programAppName = value;
                if (_instence != null)
                {
                    _instence._programBaseInfo.AppName = ToAppName(value);
                }
            }
        }

        /// <summary>The log file of the device library.</summary>
        public static string ImobieDevicePath
        {
            get { return _imobieDevicePath; }
            set { _imobieDevicePath = value; }
        }

        private SoftwareInfo()
        {
            Assembly app = Assembly.GetEntryAssembly() ?? typeof(SoftwareInfo).Assembly;
            _programBaseInfo = new ProgramBaseInfo(ToAppName(_programAppName), app.GetName().Version.ToString());
            if (!string.IsNullOrEmpty(app.Location))
            {
                _releaseTime = File.GetLastWriteTime(app.Location).ToString("yyyy-MM-dd");
            }
        }

        public static SoftwareInfo getInstence()
        {
            if (null == _instence)
            {
                _instence = new SoftwareInfo();
            }
            return _instence;
        }

        private static AppNameEnum ToAppName(string name)
        {
            AppNameEnum appName;
            if (!string.IsNullOrEmpty(name) && System.Enum.TryParse(name, out appName))
            {
                return appName;
            }
            return AppNameEnum.PhotoTrans;
        }

        public ProgramBaseInfo ProgramBaseInfo
        {
            get { return _programBaseInfo; }
        }

        public bool IsRegister
        {
            get { return _isRegister; }
            set { _isRegister = value; }
        }

        /// <summary>True when an unregistered copy is held to the trial limits.</summary>
        public bool IsNeedRegister
        {
            get { return _programBaseInfo.AppType != ProgramType.Free && _programBaseInfo.AppType != ProgramType.OEM; }
        }

        public string ProductName
        {
            get { return _programBaseInfo.AppName.ToString(); }
        }

        /// <summary>The build date of the program file; null when it is unknown.</summary>
        public string ReleaseTime
        {
            get { return _releaseTime; }
        }

        public string AppName
        {
            get { return _programBaseInfo.AppName.ToString(); }
        }

        public string VersionNumber
        {
            get { return _programBaseInfo.AppVersion; }
        }

        public int ImportNum
        {
            get { return _programBaseInfo.ImportNum; }
        }

        public int ExportNum
        {
            get { return _programBaseInfo.ExportNum; }
        }

        public int DeleteNum
        {
            get { return _programBaseInfo.DeleteNum; }
        }

        /// <summary>The installed iTunes version, "" when none is found.</summary>
        public string SystemiTunesVersion
        {
            get { return CommonTools.ReadLocalMachine("SOFTWARE\\Apple Computer, Inc.\\iTunes", "Version"); }
        }

        /// <summary>
        /// The licence that replaces an old one of this app; none are listed, so the licence
        /// itself comes back.
        /// </summary>
        public static string SearchAndReplaceLicense(AppNameEnum app, string license)
        {
            return license;
        }

        /// <summary>The registration plist, in the config folder under app data.</summary>
        public string GetRegPlistFilePath()
        {
            return Path.Combine(GetConfigFolder(), "RegInfo.plist");
        }

        /// <summary>The registration ini (not ConfigReg.ini, which holds the activation keys).</summary>
        public string GetRegIniFilePath()
        {
            return Path.Combine(GetConfigFolder(), "RegInfo.ini");
        }

        internal static string GetConfigFolder()
        {
            string folder = Path.Combine(CommonTools.GetAPPDATAPath(), "calriVioConfig");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// False when the installed iTunes is older than the oldest version this program knows.
        /// </summary>
        public bool CheckiTunesIsSupportedBySoftware()
        {
            Version installed = GetSystemiTunesVersion();
            return installed == null || installed >= GetKnowniTunesVersion(false);
        }

        /// <summary>
        /// True when the installed iTunes is newer than the newest version this program knows.
        /// </summary>
        public bool CheckSoftwareIsNotSupportiTunes()
        {
            Version installed = GetSystemiTunesVersion();
            return installed != null && installed > GetKnowniTunesVersion(true);
        }

        private Version GetSystemiTunesVersion()
        {
            Version version;
            return Version.TryParse(SystemiTunesVersion, out version) ? version : null;
        }

        private static Version GetKnowniTunesVersion(bool newest)
        {
            Version found = null;
            foreach (string ver in iTunesVersionDictionary.getInstence().GetAlliTunesVer().Keys)
            {
                Version v = new Version(ver);
                if (found == null || (newest ? v > found : v < found))
                {
                    found = v;
                }
            }
            return found;
        }
    }
}
