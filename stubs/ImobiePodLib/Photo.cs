// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: photos and
// albums of a device folder, and the albums created on the PC that are still empty.
using System;
using System.Collections.Generic;
using System.Linq;
using ImobiePodLib.Parsers.Artwork;
using ToolsHelper.SysLog;

namespace ImobiePodLib.Parsers.Photo
{
    /// <summary>
    /// Names that mean the same album share one value, so that every view agrees.
    /// </summary>
    public enum PhotoAlbumType
    {
        None = 0,
        Albums = None,
        PhotoLibrary = 1,
        AllPhotosType = PhotoLibrary,
        PhotosApp = PhotoLibrary,
        A2PhotoLibrary = PhotoLibrary,
        CameraRoll = 2,
        CameraRollType = CameraRoll,
        A1CameroRoll = CameraRoll,
        PhotoStream = 3,
        PhotoStreamType = PhotoStream,
        A3PhotoShare = PhotoStream,
        MyAlbum = 4,
        UserAlbum = MyAlbum,
        OrdinaryAlbumType = MyAlbum,
        RegularAlbum = MyAlbum,
        LibraryAlbum = 5,
        UserAdSiroAlbum = 6,
        MemoryFoldType = 7,
        MemoryFoldChildType = 8
    }

    public class Photo
    {
        public enum PhotoType
        {
            Image,
            Video
        }

        public int Z_key { get; internal set; }

        public string Title { get; internal set; }

        public long FileSize { get; internal set; }

        /// <summary>
        /// Seconds since 2001-01-01 UTC: EXIF capture time, else the file's time.
        /// </summary>
        public double CaptureTime { get; internal set; }

        public string CaptureTimeString { get; internal set; }

        /// <summary>
        /// Seconds since 2001-01-01 UTC of the file's last change.
        /// </summary>
        public double RecordModDate { get; internal set; }

        public string RecordModDateString { get; internal set; }

        /// <summary>
        /// The device folder of the picture, e.g. "/DCIM/100APPLE".
        /// </summary>
        public string Directory { get; internal set; }

        public string Filename { get; internal set; }

        public PhotoType Type { get; internal set; }

        /// <summary>
        /// JPEG thumbnail bytes, filled by ReadPhotoImage.
        /// </summary>
        public byte[] PhotoImageByte { get; internal set; }

        public ImageAlbumItem ImageItem { get; internal set; }

        public string AlbumTitle { get; set; }

        /// <summary>
        /// Upright size of the picture.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// A turn made on top of the stored orientation; always 0 here.
        /// </summary>
        public int RotationOrientation { get; set; }

        internal int ExifOrientation { get; set; } = 1;

        /// <summary>
        /// Makes the thumbnail from the picture; a failure is logged and leaves it empty.
        /// </summary>
        public void ReadPhotoImage(IPod ipod)
        {
            if (Type != PhotoType.Image)
            {
                return;
            }
            try
            {
                PhotoImageByte = PhotoStore.ThumbnailBytes(ipod.Store.PathOf(this), ExifOrientation);
            }
            catch (Exception ex)
            {
                LogMessager.Write("No thumbnail for " + Filename + ": " + ex.Message, LogMessager.LogMessageType.Warn);
            }
        }

        /// <summary>
        /// Clockwise degrees (0, 90, 180, 270) that turn the stored picture upright.
        /// </summary>
        public int getOrientationValue()
        {
            switch (ExifOrientation)
            {
                case 3:
                case 4:
                    return 180;
                case 5:
                case 6:
                    return 90;
                case 7:
                case 8:
                    return 270;
            }
            return 0;
        }
    }

    public class PhotoAlbum
    {
        public PhotoAlbum()
        {
            AllPhotoList = new List<Photo>();
            PhotoAlbumImage = new List<ImageAlbumItem>();
        }

        public PhotoAlbumType Type { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// 1 to 3 for the built-in albums, 10 and up for user albums, 0 for an empty album.
        /// </summary>
        public int Key { get; set; }

        public string TempKey { get; set; }

        public string AlbumRealName { get; set; }

        public bool SyncIsNullAblum { get; set; }

        public ImageAlbum AlbumItem { get; internal set; }

        public List<Photo> AllPhotoList { get; internal set; }

        public List<ImageAlbumItem> PhotoAlbumImage { get; internal set; }

        public string PhotoZUUID { get; internal set; }

        /// <summary>
        /// 2 for a shared album.
        /// </summary>
        public int Kind { get; internal set; }

        /// <summary>
        /// Always false: photos load from AllPhotoList.
        /// </summary>
        public bool IsFlatFile { get; internal set; }

        public int TotalCnt { get; internal set; }
    }

    /// <summary>
    /// The albums created on the PC that have no pictures yet.
    /// </summary>
    public class BuildAlbum
    {
        private readonly PhotoStore _store;

        public BuildAlbum(IPod ipod)
        {
            _store = ipod.Store;
        }

        public List<PhotoAlbum> GetUserCreateAlbum()
        {
            List<PhotoAlbum> result = new List<PhotoAlbum>();
            foreach (Dictionary<string, object> entry in _store.ReadNullAlbums(true))
            {
                PhotoAlbum album = new PhotoAlbum();
                album.Title = entry["Title"].ToString();
                album.AlbumRealName = entry["RealName"].ToString();
                album.TempKey = album.AlbumRealName;
                album.Type = PhotoAlbumType.UserAlbum;
                album.SyncIsNullAblum = true;
                result.Add(album);
            }
            return result;
        }

        /// <summary>
        /// Adds an empty album; time is "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public void WriteAlbumPlist(string name, string realName, string time)
        {
            _store.ChangeNullAlbums(entries => entries.Add(new Dictionary<string, object> { { "Title", name }, { "RealName", realName }, { "Time", time } }));
        }

        public void UpdateAlbumName(string tempKey, string newName)
        {
            _store.ChangeNullAlbums(entries =>
            {
                foreach (Dictionary<string, object> entry in entries.Where(e => tempKey == e["RealName"].ToString()))
                {
                    entry["Title"] = newName;
                }
            });
            // The last sync's record follows, so ReadPlistNullAlbum does not bring the old title back.
            _store.WriteLastSynced();
        }

        public void DeleteNullAlbum(List<string> tempKeys)
        {
            _store.ChangeNullAlbums(entries => entries.RemoveAll(e => tempKeys.Contains(e["RealName"].ToString())));
            _store.WriteLastSynced();
        }
    }

    /// <summary>
    /// Finds the empty albums of the last sync (Photos/Sync/PhotoLibrary.plist.lastsynced) that the
    /// device no longer has.
    /// </summary>
    public class ReadPlistNullAlbum
    {
        private readonly IPod _ipod;

        public ReadPlistNullAlbum(IPod ipod)
        {
            _ipod = ipod;
        }

        public void CheckLastsyncedPlist(List<PhotoAlbum> nullAlbumList)
        {
            string path = _ipod.Store.ToLocal(PhotoStore.LastSyncedFile);
            if (!System.IO.File.Exists(path))
            {
                return;
            }
            HashSet<string> known = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, int> album in _ipod.Store.UserAlbumCounts())
            {
                known.Add(album.Key);
            }
            foreach (Dictionary<string, object> entry in _ipod.Store.ReadNullAlbums(false))
            {
                known.Add(entry["Title"].ToString());
            }
            Dictionary<string, object> plist = (Dictionary<string, object>)ToolsHelper.Plist.PListReadWrite.readPlist(path);
            foreach (Dictionary<string, object> entry in ((List<object>)plist["Albums"]).Cast<Dictionary<string, object>>())
            {
                string title = entry["Title"].ToString();
                if (Convert.ToInt32(entry["Count"]) == 0 && known.Add(title))
                {
                    PhotoAlbum album = new PhotoAlbum();
                    album.Title = title;
                    album.Type = PhotoAlbumType.UserAlbum;
                    album.SyncIsNullAblum = true;
                    nullAlbumList.Add(album);
                }
            }
        }
    }
}
