/*
 * Holds the app name and version that SoftwareInfo passes in; everything else is fixed: the
 * edition is always Charge and each trial limit is 10.
 */
namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// The program's identity and its trial limits (how many items an unregistered copy may
    /// import, export or delete).
    /// </summary>
    public class ProgramBaseInfo
    {
        /// <summary>
        /// The constructor overwrites this default, and the internal setter is how
        /// SoftwareInfo.ProgramAppName renames an instance that was built before the name was set.
        /// </summary>
        private AppNameEnum _appName = AppNameEnum.PhotoTrans;
        public AppNameEnum AppName
        {
            get { return _appName; }
            internal set { _appName = value; }
        }

        private string _appVersion;
        public string AppVersion
        {
            get { return _appVersion; }
        }

        /// <summary>
        /// Always Charge, so SoftwareInfo.IsNeedRegister, which excludes only Free and OEM, is
        /// always true.
        /// </summary>
        public ProgramType AppType
        {
            get { return ProgramType.Charge; }
        }

        public int ImportNum
        {
            get { return 10; }
        }

        public int ExportNum
        {
            get { return 10; }
        }

        public int DeleteNum
        {
            get { return 10; }
        }

        public int ImportAppNum
        {
            get { return 10; }
        }

        public int ExportAppNum
        {
            get { return 10; }
        }

        public ProgramBaseInfo(AppNameEnum appName, string appVersion)
        {
            _appName = appName;
            _appVersion = appVersion;
        }
    }
}
