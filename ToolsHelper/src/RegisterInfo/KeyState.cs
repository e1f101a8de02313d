using System.Runtime.InteropServices;

namespace ToolsHelper.RegisterInfo
{
    /// <summary>
    /// What the licence module iActivate.dll reports for a key (Activate / Verify return a pointer
    /// to it). activiate is 0 when the key must be activated online.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyState
    {
        public bool valid;
        public int activiate;
        public int license;
        public int quota;
        public int duration;
        public int timelimitation;
        public int versiolimitation;
        public int version1;
        public int version2;
        public int version3;
        public int year;
        public int month;
        public int day;

        public bool Valid
        {
            get { return valid; }
        }
    }
}
