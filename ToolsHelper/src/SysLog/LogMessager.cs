/*
 * Appends timestamped entries to one log file in the app data folder and finds the path lazily.
 * Write calls Init whenever the path is still null, so logging works without an explicit Init and
 * tries again after a failed one. Every failure is swallowed and its entry dropped, so logging
 * never reaches the caller as an exception.
 */
using System;
using System.IO;
using System.Threading;

namespace ToolsHelper.SysLog
{
    /// <summary>
    /// The program's log: one file, ErrorLog\log_system.log under the app data folder,
    /// a line an entry with its time, level and thread. Safe from any thread; it never throws.
    /// </summary>
    public static class LogMessager
    {
        public enum LogMessageType
        {
            Debug,
            Info,
            Warn,
            Error,
            /// <summary>
            /// Error and ERROR both print as [ERROR], because Write upper-cases the member name.
            /// </summary>
            ERROR,
            FATAL,
            Exception
        }

        private static readonly object _lock = new object();
        private static string _logFilePath;

        public static string LogFilePath
        {
            get { return _logFilePath; }
        }

        public static void Init()
        {
            try
            {
                string logFolder = Path.Combine(Tool.CommonTools.GetAPPDATAPath(), "ErrorLog");
                Directory.CreateDirectory(logFolder);
                _logFilePath = Path.Combine(logFolder, "log_system.log");
            }
            catch
            {
                // A null path makes the next Write call Init again; if that also fails,
                // AppendAllText gets a null path and throws, and the catch there drops the entry.
                _logFilePath = null;
            }
        }

        public static void Write(string message, LogMessageType type)
        {
            try
            {
                if (_logFilePath == null)
                {
                    Init();
                }
                // Each line holds the local time to the millisecond, the level in capitals, the
                // managed thread id, the message and a newline; for example, WriteInfo("started")
                // on thread 1 gives "... [INFO] [1] started".
                string line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}",
                    DateTime.Now, type.ToString().ToUpperInvariant(), Thread.CurrentThread.ManagedThreadId, message, Environment.NewLine);
                // One lock per process keeps appends from different threads from interleaving in
                // the file.
                lock (_lock)
                {
                    File.AppendAllText(_logFilePath, line);
                }
            }
            catch
            {
            }
        }

        public static void WriteInfo(string message)
        {
            Write(message, LogMessageType.Info);
        }

        public static void WriteDebug(string message)
        {
            Write(message, LogMessageType.Debug);
        }
    }
}
