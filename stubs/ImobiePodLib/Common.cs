// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: error levels,
// the device database files a support mail takes along, and reading a PC picture.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using ToolsHelper.SysLog;

namespace ImobiePodLib.CommonEnum
{
    public enum ErrorLevelEnum
    {
        ERR_LEVEL_CONFIRM,
        ERR_LEVEL_WARNING,
        ERR_LEVEL_ERROR
    }
}

namespace ImobiePodLib.iFunBox.Connections.FileConnection
{
    /// <summary>
    /// Names the database files of the device's iTunes folder, by kind.
    /// </summary>
    public class DBFileBackUp
    {
        public enum BackUpFileEnum
        {
            iTunes_Control_File,
            ITunesLibrary,
            ArtworkDB,
            iTunesDB,
            Ringtone,
            iTunesSD,
            Sqlite_Music_DB
        }

        private static readonly object _instanceLock = new object();
        private static DBFileBackUp _instance;

        public static DBFileBackUp getInstence()
        {
            lock (_instanceLock)
            {
                if (_instance == null)
                {
                    _instance = new DBFileBackUp();
                }
                return _instance;
            }
        }

        /// <summary>
        /// File names under the iTunes folder (Sqlite_Music_DB: under its "iTunes Library.itlp"),
        /// keyed by every BackUpFileEnum name.
        /// </summary>
        public Dictionary<string, List<string>> CreateFileNameDirectory()
        {
            Dictionary<string, List<string>> names = new Dictionary<string, List<string>>();
            names[BackUpFileEnum.iTunes_Control_File.ToString()] = new List<string> { "iTunesControl", "iTunesPrefs", "iTunesPrefs.plist" };
            names[BackUpFileEnum.ITunesLibrary.ToString()] = new List<string> { "iTunesCDB", "iTunesCDB.ext" };
            names[BackUpFileEnum.ArtworkDB.ToString()] = new List<string> { "ArtworkDB" };
            names[BackUpFileEnum.iTunesDB.ToString()] = new List<string> { "iTunesDB" };
            names[BackUpFileEnum.Ringtone.ToString()] = new List<string> { "Ringtones.plist" };
            names[BackUpFileEnum.iTunesSD.ToString()] = new List<string> { "iTunesSD" };
            names[BackUpFileEnum.Sqlite_Music_DB.ToString()] = new List<string> { "Library.itdb", "Locations.itdb", "Dynamic.itdb", "Extras.itdb", "Genius.itdb" };
            return names;
        }
    }
}

namespace ImobiePodLib.Transfer.Util.Photo
{
    public static class ImageReadHelper
    {
        /// <summary>
        /// The picture at a PC path, read whole into memory so that the file stays free; null on failure.
        /// </summary>
        public static Image GetOriginalImageObject(string path)
        {
            try
            {
                return Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));
            }
            catch (Exception ex)
            {
                LogMessager.Write("Cannot read picture " + path + ": " + ex.Message, LogMessager.LogMessageType.Warn);
                return null;
            }
        }
    }
}
