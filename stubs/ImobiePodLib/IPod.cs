// Stand-in for the maker's device library (ImobiePodLib), which is not to be had. It works on the
// stand-in device folders of IPhoneConnector's stub: the environment variable IPHONE_STUB_DEVICES
// names a root folder, and each subfolder, named by its serial number, is one plugged-in device.
//
// Photo layout of a device folder (device paths such as "/PhotoData/Photos.sqlite" map into it):
//   device.plist                  optional dict: DeviceName, DeviceClass (Family), ProductVersion,
//                                 AirSync (bool, default true), Jailbroken (bool), SerialNumberForHashing
//   PhotoData/Photos.sqlite       marks a photo database (may be empty); without it the app refuses the device
//   DCIM/**                       camera roll pictures (imports into the camera roll go to DCIM/100APPLE)
//   Library/**                    library pictures outside any album (imports into the library go here)
//   PhotoStream/**                photo stream pictures
//   Albums/<title>/*              one user album per subfolder; a ".shared" file in it makes it shared (Kind 2)
//   Photos/Sync/UserAlbums.plist  albums created on the PC that are still empty (BuildAlbum)
//   Photos/Sync/PhotoLibrary.plist.lastsynced   user albums and their counts as of the last sync
//   PhotoData/PodIndex.plist      keys of albums and photos, so that they stay the same between reads
//   iTunes_Control/iTunes/        the iTunes folder (FileSystem.ITunesFolderPath)
// Pictures are .jpg .jpeg .png .gif .bmp .tif .tiff .heic; .mov .mp4 .m4v are videos.
// The photo library holds the camera roll, Library/ and every album's pictures.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ImobiePodLib.Parsers.Artwork;
using ImobiePodLib.Parsers.Photo;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace ImobiePodLib
{
    public enum IPodLoadAction
    {
        eAll
    }

    /// <summary>
    /// Devices the library has connected; the UI takes one off on each removal.
    /// </summary>
    public static class Device
    {
        public static int DeviceCount { get; set; }
    }

    /// <summary>
    /// One connected device over its device folder.
    /// </summary>
    public class IPod
    {
        private readonly PhotoStore _store;

        internal IPod(string serialNumber, string folder)
        {
            _store = new PhotoStore(folder);
            DeviceInfo = new IPodDeviceInfo(serialNumber, folder);
            FileSystem = new IPodFileSystem(_store);
            Session = new IPodSession(serialNumber);
            PrDB = new PhotoDB(_store);
        }

        internal PhotoStore Store
        {
            get { return _store; }
        }

        public IPodDeviceInfo DeviceInfo { get; private set; }

        public IPodFileSystem FileSystem { get; private set; }

        public IPodSession Session { get; private set; }

        public PhotoDB PrDB { get; private set; }

        public bool IsJailbreaked
        {
            get { return DeviceInfo.IsJailbroken; }
        }

        /// <summary>
        /// Writes what is pending; the folder itself stays where it is.
        /// </summary>
        public void Eject()
        {
            _store.Reset();
            LogMessager.WriteInfo("Ejected " + DeviceInfo.SerialNumber);
        }

        public List<PhotoAlbum> GetPhotoAlbumList()
        {
            return _store.Load();
        }

        /// <summary>
        /// Reads the device again into the list passed in.
        /// </summary>
        public void RefreshPhotoContent(List<PhotoAlbum> photoAlbumList, string photoZUUID, bool isReadNewDB, string title)
        {
            if (photoAlbumList != null)
            {
                List<PhotoAlbum> albums = _store.Load();
                photoAlbumList.Clear();
                photoAlbumList.AddRange(albums);
            }
        }

        /// <summary>
        /// Fills an album created on the PC from its folder, found by real name, else by title.
        /// </summary>
        public void ReadSingleCreateAlbum(PhotoAlbum photoAlbum)
        {
            List<PhotoAlbum> userAlbums = _store.Load().FindAll(a => a.Type == PhotoAlbumType.UserAlbum);
            PhotoAlbum found = userAlbums.Find(a => string.Equals(a.Title, photoAlbum.AlbumRealName, StringComparison.OrdinalIgnoreCase))
                ?? userAlbums.Find(a => string.Equals(a.Title, photoAlbum.Title, StringComparison.OrdinalIgnoreCase));
            if (found != null)
            {
                photoAlbum.Key = found.Key;
                photoAlbum.PhotoZUUID = found.PhotoZUUID;
                photoAlbum.AlbumItem = found.AlbumItem;
                photoAlbum.AllPhotoList = found.AllPhotoList;
                photoAlbum.PhotoAlbumImage = found.PhotoAlbumImage;
                photoAlbum.TotalCnt = found.TotalCnt;
                photoAlbum.Kind = found.Kind;
            }
        }

        public void ResetPhotoMaxKeyAndUUID()
        {
            _store.Reset();
        }

        public void StartSync()
        {
            _store.BeginBatch();
        }

        public void EndSync()
        {
            _store.EndBatch();
        }
    }

    public class IPodDeviceInfo
    {
        private readonly string _folder;

        internal IPodDeviceInfo(string serialNumber, string folder)
        {
            _folder = folder;
            SerialNumber = serialNumber;
            Dictionary<string, object> plist = null;
            try
            {
                string path = Path.Combine(folder, "device.plist");
                plist = File.Exists(path) ? PListReadWrite.readPlist(path) as Dictionary<string, object> : null;
            }
            catch (Exception ex)
            {
                LogMessager.Write("device.plist unreadable: " + ex.Message, LogMessager.LogMessageType.Warn);
            }
            plist = plist ?? new Dictionary<string, object>();
            DeviceName = Read(plist, "DeviceName", serialNumber).ToString();
            Family = Read(plist, "DeviceClass", "iPhone").ToString();
            Version = Read(plist, "ProductVersion", "").ToString();
            SerialNumberForHashing = Read(plist, "SerialNumberForHashing", serialNumber).ToString();
            IsAirSync = (bool)Read(plist, "AirSync", true);
            IsJailbroken = (bool)Read(plist, "Jailbroken", false);
            IsIosDevice = true;
        }

        private static object Read(Dictionary<string, object> plist, string key, object fallback)
        {
            object value;
            return plist.TryGetValue(key, out value) && value != null && value.GetType() == fallback.GetType() ? value : fallback;
        }

        public string SerialNumber { get; private set; }

        public string DeviceName { get; private set; }

        public string SerialNumberForHashing { get; private set; }

        public string Family { get; private set; }

        public string Version { get; private set; }

        public bool IsAirSync { get; private set; }

        public bool IsIosDevice { get; private set; }

        internal bool IsJailbroken { get; private set; }

        /// <summary>
        /// Free bytes of the disk that holds the device folder.
        /// </summary>
        public long TotalDataAvailable
        {
            get
            {
                try
                {
                    return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(_folder))).AvailableFreeSpace;
                }
                catch (Exception)
                {
                    return 0;
                }
            }
        }
    }

    /// <summary>
    /// The device's files: device paths ("/", "/PhotoData/Photos.sqlite", "\DCIM\...") map into
    /// the device folder.
    /// </summary>
    public class IPodFileSystem
    {
        private readonly PhotoStore _store;

        internal IPodFileSystem(PhotoStore store)
        {
            _store = store;
        }

        public string DriveLetter
        {
            get { return ""; }
        }

        public string ITunesFolderPath
        {
            get { return "/iTunes_Control/iTunes"; }
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(_store.ToLocal(path));
        }

        public bool FileExists(string path)
        {
            return File.Exists(_store.ToLocal(path));
        }

        public long GetFileLength(string path)
        {
            return new FileInfo(_store.ToLocal(path)).Length;
        }

        public void CopyFileFromDevice(string devicePath, string localPath)
        {
            File.Copy(_store.ToLocal(devicePath), localPath, true);
        }

        public Stream OpenFile(string path, FileAccess access)
        {
            return new FileStream(_store.ToLocal(path), FileMode.Open, access, FileShare.ReadWrite);
        }
    }

    public class IPodSession
    {
        internal IPodSession(string serialNumber)
        {
            TempFilesPath = Path.Combine(Path.GetTempPath(), "ImobiePodLib", serialNumber);
            Directory.CreateDirectory(TempFilesPath);
        }

        /// <summary>
        /// A local folder for copies taken off the device (drag and drop).
        /// </summary>
        public string TempFilesPath { get; private set; }
    }

    /// <summary>
    /// The photo database calls of devices that do not sync over the air; they change the device
    /// folder at once.
    /// </summary>
    public class PhotoDB
    {
        private readonly PhotoStore _store;

        internal PhotoDB(PhotoStore store)
        {
            _store = store;
        }

        public void DeletePhotos(List<ImageAlbumItem> items, ImageAlbum album)
        {
            _store.DeletePhotos(items.Select(i => i.Artwork.Id).ToList(), _store.ScopeOf(album.Key), (index, total, name) => { });
        }

        public void CreateAlbum(string name)
        {
            _store.CreateAlbum(name);
        }

        public void RenameAlbum(ImageAlbum album, string newName)
        {
            _store.RenameAlbum(_store.ScopeOf(album.Key), newName);
        }

        public void DeleteAlbum(ImageAlbum album)
        {
            _store.DeleteAlbum(_store.ScopeOf(album.Key));
        }
    }
}
