using System;

namespace ToolsHelper.Helper
{
    /// <summary>
    /// Operating-system facts for the WIA (camera) code.
    /// </summary>
    public static class VerifyWiaAUTRegSvr
    {
        /// <summary>True on Windows XP / Server 2003 (NT 5.x).</summary>
        public static bool IsSystemXP
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;
                return os.Platform == PlatformID.Win32NT && os.Version.Major == 5;
            }
        }
    }
}
