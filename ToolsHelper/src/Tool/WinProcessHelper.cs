/*
 * Finds and ends Windows processes by id, by name, or by parent, using System.Diagnostics and WMI
 * Win32_Process queries. GetUsedProcess() takes each running "ATH" process and asks the per-id
 * overload for its parent. Parents other than the current process are collected into a list, and
 * an ATH process whose parent cannot be opened is killed. KillAllChildProcess ends direct children
 * of a given id whose names match either of two executables. ProcessEntry carries a name and an
 * id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;


namespace ToolsHelper.Tool
{
    public static class WinProcessHelper
    {
        public static int OF_READWRITE = 2;
        public static int OF_SHARE_DENY_NONE = 0x40;
        /// <summary>
        /// _lopen returns HFILE_ERROR, which is -1, when it cannot open a file; the OF_ values are
        /// flags combined with bitwise OR for its second argument.
        /// </summary>
        public static readonly IntPtr HFILE_ERROR = new IntPtr(-1);
        [DllImport("kernel32.dll")]
        public static extern IntPtr _lopen(string lpPathName, int iReadWrite);
        [DllImport("kernel32.dll")]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// 杀死进程
        /// </summary>
        /// <param name="PID"></param>
        public static void KillProc(int PID)
        {
            // Scans every process instead of calling GetProcessById, so an id that is not running
            // is silently ignored. Kill can still throw if access is denied or the process has
            // already exited.
            foreach (Process p in Process.GetProcesses())
            {
                if (p.Id == PID)
                {
                    p.Kill();
                }
            }
        }
        /// <summary>
        /// 杀死进程根据进程名
        /// </summary>
        /// <param name="processname"></param>
        public static void KillProc(string processname)
        {
            foreach (Process p in Process.GetProcesses())
            {
                // The comparison is case-insensitive. ProcessName has no ".exe" extension, so the
                // argument must omit it, and every match is killed.
                if (p.ProcessName.ToLower() == processname.ToLower())
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// 获取具有ATH能力的进程并自动杀死其他ATH能力进程，但保留主进程。
        /// </summary>
        /// <returns></returns>
        public static List<ProcessEntry> GetUsedProcess()
        {
            List<ProcessEntry> processlist = new List<ProcessEntry>();
            Process[] athProcesses = Process.GetProcessesByName("ATH");
            if (athProcesses.Count() > 0)
            {
                foreach (Process athProcess in athProcesses)
                {
                    bool? parentFound = GetUsedProcess(athProcess.Id, ref processlist);
                    // A true result keeps the ATH process: its parent is open and is listed,
                    // unless it is the current process. A false result means the parent could not
                    // be opened, so that ATH process is killed. An exception from the inner call
                    // ends the loop and propagates.
                    if (parentFound != true && parentFound != null)
                    {
                        athProcess.Kill();
                    }
                }
            }
            return processlist;
        }

        /// <summary>
        /// 杀掉所有具有ATH能力的但非主进程ATH.exe发出的所有更新进程 
        /// </summary>
        /// <param name="processid">主进程ATH.EXE的进程id</param>
        /// <returns></returns>
        public static bool  KillAllChildProcess(int processid)
        {
            int childprocessPid = 0;
            // Concatenating the integer id needs no quoting. The query returns only direct
            // children, not grandchildren.
            using (ManagementObjectSearcher mos = new ManagementObjectSearcher("Select ProcessId, Name, ParentProcessId From Win32_Process Where ParentProcessId=" + processid))
            {
                using (ManagementObjectCollection moc = mos.Get())
                {
                    string childName;
                    foreach (ManagementObject mo in moc)
                    {
                        childprocessPid = Convert.ToInt32(mo["ProcessId"]);//子进程的ProcessId,你要杀死子进程的话用这个
                        // Win32_Process names include the extension, so the match uses ".exe".
                        // Contains also accepts longer names that embed either string.
                        childName = mo["Name"].ToString().ToLower();//获取进程名称
                        if (childName.Contains("imobieupdate.exe") || childName.Contains("ath.exe"))
                        {
                            KillProc(childprocessPid);
                        }
                    }
                }
            }
            // Always returns true; failures surface only as exceptions from WMI or Kill.
            return true;
        }

        /// <summary>
        /// 由外部GetUsedProcess()调用。
        /// </summary>
        /// <param name="processid"></param>
        /// <param name="processlist"></param>
        /// <returns></returns>
        public static bool? GetUsedProcess(int processid, ref List<ProcessEntry> processlist)
        {

            bool? returnval = false;
            string Query = string.Format("SELECT ParentProcessId " + "FROM Win32_Process " + "WHERE ProcessId = {0}", processid);
            //此处可能会抛出进程不存在的异常，请try catch
            uint ParentProcessId;
            using (ManagementObjectSearcher search = new ManagementObjectSearcher("root\\CIMV2", Query))
            using (ManagementObjectCollection results = search.Get())
            using (ManagementObjectCollection.ManagementObjectEnumerator enumerator = results.GetEnumerator())
            {
                // An empty result means the process ended between being listed and being queried;
                // the thrown exception reaches the caller.
                if (!enumerator.MoveNext())
                {
                    throw new Exception("Huh?");  //N.B, this is probably a race condition
                }
                ManagementBaseObject managementObj = enumerator.Current;
                // WMI reports ParentProcessId as an unsigned 32-bit value, so the cast to uint
                // matches the boxed type.
                ParentProcessId = (uint)managementObj["ParentProcessId"];
            }
            Process parentProc = null;
            try
            {
                // GetProcessById throws when no process has that id, for example when the parent
                // has exited; the catch turns that into false.
                parentProc = Process.GetProcessById((int)ParentProcessId);
                returnval = true;
            }
            catch
            {
                returnval = false;
            }
            // A parent that is the current process is not listed, but the method still returns
            // true.
            if (returnval == true && parentProc.Id != Process.GetCurrentProcess().Id)
            {
                var parentEntry = new ProcessEntry();
                // ".exe" is appended because ProcessName omits the extension, which makes the
                // entry match WMI-style names.
                parentEntry.Processname = parentProc.ProcessName + ".exe";
                parentEntry.Pid = parentProc.Id;
                processlist.Add(parentEntry);
            }

            return returnval;

        }





    }

    /// <summary>
    /// Holds a process name and id; the name starts as an empty string and the id starts at zero.
    /// </summary>
    public class ProcessEntry
    {
        public string Processname {
            get { return _processname; }
            set { _processname = value; } 
        }

        private int _pid;

        public int Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }

        private string _processname="";
    }
}
