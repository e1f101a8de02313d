// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: the photo
// store of one stand-in device folder. The folder layout is described at the top of IPod.cs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ImobiePodLib.Parsers.Artwork;
using ImobiePodLib.Parsers.Photo;
using ToolsHelper.Plist;
using ToolsHelper.SysLog;

namespace ImobiePodLib
{
    /// <summary>
    /// Reads and changes the pictures of one device folder. Relative paths use '/' and are
    /// relative to the device folder ("DCIM/100APPLE/IMG_0001.JPG"); album folders end in '/'
    /// in the key index. Keys never repeat: the next free key is kept with the index.
    /// </summary>
    internal class PhotoStore
    {
        internal const int LibraryKey = 1;
        internal const int CameraRollKey = 2;
        internal const int PhotoStreamKey = 3;
        private const int FirstFreeKey = 10;
        internal const int ThumbSide = 200;

        internal const string AlbumsDir = "Albums";
        private const string CameraRollDir = "DCIM";
        private const string CameraRollImportDir = "DCIM/100APPLE";
        private const string LibraryDir = "Library";
        private const string PhotoStreamDir = "PhotoStream";
        private const string IndexFile = "PhotoData/PodIndex.plist";
        private const string NullAlbumFile = "Photos/Sync/UserAlbums.plist";
        internal const string LastSyncedFile = "Photos/Sync/PhotoLibrary.plist.lastsynced";
        private const string SharedMarker = ".shared";

        private static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".tif", ".tiff", ".heic" };
        private static readonly string[] VideoExtensions = { ".mov", ".mp4", ".m4v" };

        private readonly object _lock = new object();
        private readonly string _root;
        private Dictionary<string, int> _keys;
        private int _nextKey;
        private int _batchDepth;

        internal PhotoStore(string root)
        {
            _root = root;
        }

        internal string Root
        {
            get { return _root; }
        }

        #region Paths

        /// <summary>
        /// Maps a device path ("/PhotoData/Photos.sqlite", "\DCIM\100APPLE/IMG.JPG") into the folder.
        /// </summary>
        internal string ToLocal(string devicePath)
        {
            string rel = (devicePath ?? "").Replace('\\', '/').Trim('/');
            if (rel.Length == 0)
            {
                return _root;
            }
            return Path.Combine(_root, rel.Replace('/', Path.DirectorySeparatorChar));
        }

        private string RelOf(string localPath)
        {
            return localPath.Substring(_root.Length).Replace('\\', '/').Trim('/');
        }

        private static string UniquePath(string folder, string fileName)
        {
            string path = Path.Combine(folder, fileName);
            string name = Path.GetFileNameWithoutExtension(fileName);
            string ext = Path.GetExtension(fileName);
            for (int i = 1; File.Exists(path); i++)
            {
                path = Path.Combine(folder, string.Format("{0} ({1}){2}", name, i, ext));
            }
            return path;
        }

        /// <summary>
        /// The folder (relative) that holds the album's pictures: "" (all) for the library.
        /// </summary>
        internal string ScopeOf(int albumKey)
        {
            switch (albumKey)
            {
                case LibraryKey:
                    return "";
                case CameraRollKey:
                    return CameraRollDir;
                case PhotoStreamKey:
                    return PhotoStreamDir;
            }
            lock (_lock)
            {
                EnsureIndex();
                foreach (KeyValuePair<string, int> pair in _keys)
                {
                    if (pair.Value == albumKey && pair.Key.EndsWith("/"))
                    {
                        return pair.Key.TrimEnd('/');
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The folder (relative) new pictures of the album go to.
        /// </summary>
        internal string TargetOf(int albumKey)
        {
            switch (albumKey)
            {
                case LibraryKey:
                    return LibraryDir;
                case CameraRollKey:
                    return CameraRollImportDir;
            }
            return ScopeOf(albumKey);
        }

        internal string TargetOf(PhotoAlbum album)
        {
            string target = album.Key > 0 ? TargetOf(album.Key) : null;
            if (target == null)
            {
                target = AlbumsDir + "/" + (string.IsNullOrEmpty(album.AlbumRealName) ? album.Title : album.AlbumRealName);
            }
            return target;
        }

        #endregion

        #region Key index

        private void EnsureIndex()
        {
            if (_keys != null)
            {
                return;
            }
            _keys = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _nextKey = FirstFreeKey;
            string path = ToLocal(IndexFile);
            if (File.Exists(path))
            {
                try
                {
                    Dictionary<string, object> index = (Dictionary<string, object>)PListReadWrite.readPlist(path);
                    _nextKey = Math.Max(FirstFreeKey, Convert.ToInt32(index["NextKey"]));
                    foreach (KeyValuePair<string, object> pair in (Dictionary<string, object>)index["Keys"])
                    {
                        _keys[pair.Key] = Convert.ToInt32(pair.Value);
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Write("PodIndex.plist unreadable, keys start anew: " + ex.Message, LogMessager.LogMessageType.Warn);
                }
            }
        }

        private int KeyOf(string rel)
        {
            int key;
            if (!_keys.TryGetValue(rel, out key))
            {
                key = _nextKey++;
                _keys[rel] = key;
            }
            return key;
        }

        private void SaveIndex()
        {
            if (_keys == null || _batchDepth > 0)
            {
                return;
            }
            Dictionary<string, object> index = new Dictionary<string, object>();
            index["NextKey"] = _nextKey;
            index["Keys"] = _keys.ToDictionary(p => p.Key, p => (object)p.Value);
            WritePlist(IndexFile, index);
        }

        private void WritePlist(string rel, object value)
        {
            if (!Directory.Exists(_root))
            {
                return;
            }
            string path = ToLocal(rel);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, PListReadWrite.writeXml(value), Encoding.UTF8);
        }

        /// <summary>
        /// Drops the cached index; the next read takes it from the folder again.
        /// </summary>
        internal void Reset()
        {
            lock (_lock)
            {
                SaveIndex();
                _keys = null;
            }
        }

        internal void BeginBatch()
        {
            lock (_lock)
            {
                _batchDepth++;
            }
        }

        internal void EndBatch()
        {
            lock (_lock)
            {
                _batchDepth = Math.Max(0, _batchDepth - 1);
                SaveIndex();
            }
        }

        #endregion

        #region Reading

        /// <summary>
        /// A new album list: the library (every picture but the photo stream), the camera roll,
        /// the photo stream and one user album per folder in Albums/.
        /// </summary>
        internal List<PhotoAlbum> Load()
        {
            lock (_lock)
            {
                EnsureIndex();
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                List<Photo> cameraRoll = ReadPhotos(CameraRollDir, SearchOption.AllDirectories, seen);
                List<Photo> stream = ReadPhotos(PhotoStreamDir, SearchOption.AllDirectories, seen);
                List<Photo> library = new List<Photo>(cameraRoll);
                library.AddRange(ReadPhotos(LibraryDir, SearchOption.AllDirectories, seen));
                List<PhotoAlbum> albums = new List<PhotoAlbum>();
                albums.Add(MakeAlbum(LibraryKey, "Photo Library", PhotoAlbumType.PhotoLibrary, library));
                albums.Add(MakeAlbum(CameraRollKey, "Camera Roll", PhotoAlbumType.CameraRoll, cameraRoll));
                albums.Add(MakeAlbum(PhotoStreamKey, "Photo Stream", PhotoAlbumType.PhotoStream, stream));
                string albumsRoot = ToLocal(AlbumsDir);
                if (Directory.Exists(albumsRoot))
                {
                    foreach (string dir in Directory.GetDirectories(albumsRoot).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
                    {
                        string rel = AlbumsDir + "/" + Path.GetFileName(dir);
                        seen.Add(rel + "/");
                        List<Photo> photos = ReadPhotos(rel, SearchOption.TopDirectoryOnly, seen);
                        library.AddRange(photos);
                        PhotoAlbum album = MakeAlbum(KeyOf(rel + "/"), Path.GetFileName(dir), PhotoAlbumType.UserAlbum, photos);
                        album.Kind = File.Exists(Path.Combine(dir, SharedMarker)) ? 2 : 0;
                        albums.Add(album);
                    }
                }
                albums[0].TotalCnt = library.Count;
                foreach (string gone in _keys.Keys.Where(k => !seen.Contains(k)).ToList())
                {
                    _keys.Remove(gone);
                }
                SaveIndex();
                return albums;
            }
        }

        private static PhotoAlbum MakeAlbum(int key, string title, PhotoAlbumType type, List<Photo> photos)
        {
            PhotoAlbum album = new PhotoAlbum();
            album.Key = key;
            album.Title = title;
            album.AlbumRealName = title;
            album.Type = type;
            album.PhotoZUUID = key.ToString("X8");
            album.AlbumItem = new ImageAlbum(key);
            album.AllPhotoList = photos;
            album.PhotoAlbumImage = photos.Select(p => p.ImageItem).ToList();
            album.TotalCnt = photos.Count;
            return album;
        }

        private List<Photo> ReadPhotos(string rel, SearchOption option, HashSet<string> seen)
        {
            List<Photo> result = new List<Photo>();
            string dir = ToLocal(rel);
            if (!Directory.Exists(dir))
            {
                return result;
            }
            foreach (string file in Directory.GetFiles(dir, "*", option).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                bool isImage;
                if (IsMedia(file, out isImage))
                {
                    string relFile = RelOf(file);
                    seen.Add(relFile);
                    result.Add(MakePhoto(KeyOf(relFile), relFile, file, isImage ? Photo.PhotoType.Image : Photo.PhotoType.Video));
                }
            }
            return result;
        }

        private static bool IsMedia(string file, out bool isImage)
        {
            string ext = Path.GetExtension(file).ToLowerInvariant();
            isImage = ImageExtensions.Contains(ext);
            return isImage || VideoExtensions.Contains(ext);
        }

        /// <summary>
        /// Title and picture count of each user album, in Load's order, without reading the pictures.
        /// </summary>
        internal List<KeyValuePair<string, int>> UserAlbumCounts()
        {
            string albumsRoot = ToLocal(AlbumsDir);
            if (!Directory.Exists(albumsRoot))
            {
                return new List<KeyValuePair<string, int>>();
            }
            bool isImage;
            return Directory.GetDirectories(albumsRoot).OrderBy(d => d, StringComparer.OrdinalIgnoreCase)
                .Select(d => new KeyValuePair<string, int>(Path.GetFileName(d), Directory.GetFiles(d).Count(f => IsMedia(f, out isImage)))).ToList();
        }

        /// <summary>
        /// The local file of a device picture.
        /// </summary>
        internal string PathOf(Photo photo)
        {
            return ToLocal(photo.Directory + "/" + photo.Filename);
        }

        private static Photo MakePhoto(int key, string relFile, string file, Photo.PhotoType type)
        {
            FileInfo info = new FileInfo(file);
            Photo photo = new Photo();
            photo.Z_key = key;
            photo.Title = info.Name;
            photo.Filename = info.Name;
            photo.Directory = "/" + Path.GetDirectoryName(relFile.Replace('/', Path.DirectorySeparatorChar)).Replace('\\', '/');
            photo.FileSize = info.Length;
            photo.Type = type;
            DateTime captured = info.LastWriteTime;
            if (type == Photo.PhotoType.Image)
            {
                ReadHeader(photo, file, ref captured);
            }
            photo.CaptureTime = ToStamp2001(captured);
            photo.CaptureTimeString = captured.ToString("yyyy-MM-dd HH:mm:ss");
            photo.RecordModDate = ToStamp2001(info.LastWriteTime);
            photo.RecordModDateString = info.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
            int thumbWidth = photo.Width, thumbHeight = photo.Height;
            double scale = Math.Max(thumbWidth, thumbHeight) > ThumbSide ? (double)ThumbSide / Math.Max(thumbWidth, thumbHeight) : 1.0;
            IPodImageFormat original = new IPodImageFormat(0, 0, ":" + relFile.Replace('/', ':'), file, 0, photo.ExifOrientation);
            IPodImageFormat thumb = new IPodImageFormat((int)(thumbWidth * scale), (int)(thumbHeight * scale), null, file, ThumbSide, photo.ExifOrientation);
            photo.ImageItem = new ImageAlbumItem(new IPodImage(key, info.Length, original, thumb));
            return photo;
        }

        /// <summary>
        /// Size, capture time (EXIF 0x9003) and orientation (EXIF 0x0112) from the picture's header.
        /// </summary>
        private static void ReadHeader(Photo photo, string file, ref DateTime captured)
        {
            try
            {
                using (Image image = Image.FromFile(file))
                {
                    photo.Width = image.Width;
                    photo.Height = image.Height;
                    if (image.PropertyIdList.Contains(0x9003))
                    {
                        string text = Encoding.ASCII.GetString(image.GetPropertyItem(0x9003).Value).TrimEnd('\0');
                        DateTime exifTime;
                        if (DateTime.TryParseExact(text, "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out exifTime))
                        {
                            captured = exifTime;
                        }
                    }
                    if (image.PropertyIdList.Contains(0x0112))
                    {
                        photo.ExifOrientation = BitConverter.ToUInt16(image.GetPropertyItem(0x0112).Value, 0);
                    }
                }
                if (photo.ExifOrientation >= 5)
                {
                    int width = photo.Width;
                    photo.Width = photo.Height;
                    photo.Height = width;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write("No picture header in " + file + ": " + ex.Message, LogMessager.LogMessageType.Warn);
            }
        }

        internal static double ToStamp2001(DateTime time)
        {
            return Math.Floor((time.ToUniversalTime() - ImobiePodLib.Parsers.Helpers.Epoch2001).TotalSeconds);
        }

        /// <summary>
        /// The picture scaled to fit maxSide (0 = full size), turned upright by its EXIF orientation.
        /// </summary>
        internal static Bitmap LoadBitmap(string file, int maxSide, int exifOrientation)
        {
            using (FileStream stream = File.OpenRead(file))
            using (Image image = Image.FromStream(stream))
            {
                double scale = maxSide > 0 && Math.Max(image.Width, image.Height) > maxSide ? (double)maxSide / Math.Max(image.Width, image.Height) : 1.0;
                Bitmap bitmap = new Bitmap(Math.Max(1, (int)(image.Width * scale)), Math.Max(1, (int)(image.Height * scale)));
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(image, 0, 0, bitmap.Width, bitmap.Height);
                }
                RotateFlipType[] turns = { RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipNone, RotateFlipType.RotateNoneFlipX,
                    RotateFlipType.Rotate180FlipNone, RotateFlipType.Rotate180FlipX, RotateFlipType.Rotate90FlipX,
                    RotateFlipType.Rotate90FlipNone, RotateFlipType.Rotate270FlipX, RotateFlipType.Rotate270FlipNone };
                if (exifOrientation > 1 && exifOrientation < turns.Length)
                {
                    bitmap.RotateFlip(turns[exifOrientation]);
                }
                return bitmap;
            }
        }

        internal static byte[] ThumbnailBytes(string file, int exifOrientation)
        {
            using (Bitmap bitmap = LoadBitmap(file, ThumbSide, exifOrientation))
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

        #endregion

        #region Changing

        /// <summary>
        /// Copies PC files into a folder of the device; a name already there gets " (n)" added.
        /// </summary>
        internal int CopyIn(IList<string> files, string relDir, Action<int, int, string> progress)
        {
            if (relDir == null || !Directory.Exists(_root))
            {
                throw new InvalidOperationException("The album is not on the device.");
            }
            string folder = ToLocal(relDir);
            Directory.CreateDirectory(folder);
            return CopyEach(files, folder, progress);
        }

        /// <summary>
        /// Copies pictures of the device to a PC folder.
        /// </summary>
        internal int CopyOut(IList<Photo> photos, string folder, Action<int, int, string> progress)
        {
            Directory.CreateDirectory(folder);
            return CopyEach(photos.Select(PathOf).ToList(), folder, progress);
        }

        private static int CopyEach(IList<string> files, string folder, Action<int, int, string> progress)
        {
            int done = 0;
            for (int i = 0; i < files.Count; i++)
            {
                string name = Path.GetFileName(files[i]);
                progress(i + 1, files.Count, name);
                try
                {
                    File.Copy(files[i], UniquePath(folder, name));
                    done++;
                }
                catch (Exception ex)
                {
                    LogMessager.Write("Copy failed: " + files[i] + ": " + ex.Message, LogMessager.LogMessageType.Error);
                }
            }
            return done;
        }

        /// <summary>
        /// Deletes the pictures with these keys that lie in the folder scope ("" = anywhere).
        /// </summary>
        internal int DeletePhotos(IList<int> photoKeys, string scope, Action<int, int, string> progress)
        {
            if (scope == null)
            {
                throw new InvalidOperationException("The album is not on the device.");
            }
            Dictionary<int, string> paths;
            lock (_lock)
            {
                EnsureIndex();
                paths = _keys.Where(p => !p.Key.EndsWith("/")).ToDictionary(p => p.Value, p => p.Key);
            }
            int done = 0;
            for (int i = 0; i < photoKeys.Count; i++)
            {
                string rel;
                if (paths.TryGetValue(photoKeys[i], out rel) && (scope.Length == 0 || rel.StartsWith(scope + "/", StringComparison.OrdinalIgnoreCase)))
                {
                    progress(i + 1, photoKeys.Count, Path.GetFileName(rel));
                    string path = ToLocal(rel);
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                        done++;
                    }
                }
            }
            return done;
        }

        internal void CreateAlbum(string name)
        {
            Directory.CreateDirectory(ToLocal(AlbumsDir + "/" + name));
        }

        /// <summary>
        /// Renames a user album folder; into an album of the new name if there is one. Album and
        /// photo keys move with it.
        /// </summary>
        internal bool RenameAlbum(string relDir, string newName)
        {
            string newRel = AlbumsDir + "/" + newName;
            string from = ToLocal(relDir), to = ToLocal(newRel);
            if (relDir == null || !relDir.StartsWith(AlbumsDir + "/") || !Directory.Exists(from) || string.Equals(relDir, newRel, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (Directory.Exists(to))
            {
                foreach (string file in Directory.GetFiles(from))
                {
                    File.Move(file, UniquePath(to, Path.GetFileName(file)));
                }
                Directory.Delete(from, true);
            }
            else
            {
                Directory.Move(from, to);
            }
            lock (_lock)
            {
                EnsureIndex();
                foreach (string rel in _keys.Keys.Where(k => k.StartsWith(relDir + "/", StringComparison.OrdinalIgnoreCase)).ToList())
                {
                    string moved = newRel + rel.Substring(relDir.Length);
                    if (!_keys.ContainsKey(moved))
                    {
                        _keys[moved] = _keys[rel];
                    }
                    _keys.Remove(rel);
                }
                SaveIndex();
            }
            return true;
        }

        /// <summary>
        /// Deletes a user album folder with its pictures. Built-in albums are never deleted.
        /// </summary>
        internal void DeleteAlbum(string relDir)
        {
            if (relDir != null && relDir.StartsWith(AlbumsDir + "/") && Directory.Exists(ToLocal(relDir)))
            {
                Directory.Delete(ToLocal(relDir), true);
            }
        }

        #endregion

        #region Empty albums

        /// <summary>
        /// Albums created on the PC that have no pictures yet: Title, RealName (the stamp that is
        /// also the TempKey) and Time, kept in Photos/Sync/UserAlbums.plist. An entry whose
        /// Albums/&lt;RealName&gt; folder exists is no longer empty and is not listed.
        /// </summary>
        internal List<Dictionary<string, object>> ReadNullAlbums(bool onlyEmpty)
        {
            lock (_lock)
            {
                List<Dictionary<string, object>> result = new List<Dictionary<string, object>>();
                string path = ToLocal(NullAlbumFile);
                if (File.Exists(path))
                {
                    foreach (object item in (List<object>)PListReadWrite.readPlist(path))
                    {
                        Dictionary<string, object> entry = (Dictionary<string, object>)item;
                        if (!onlyEmpty || !Directory.Exists(ToLocal(AlbumsDir + "/" + entry["RealName"])))
                        {
                            result.Add(entry);
                        }
                    }
                }
                return result;
            }
        }

        internal void ChangeNullAlbums(Action<List<Dictionary<string, object>>> change)
        {
            lock (_lock)
            {
                List<Dictionary<string, object>> entries = ReadNullAlbums(false);
                change(entries);
                WritePlist(NullAlbumFile, entries);
            }
        }

        /// <summary>
        /// Records the user albums as they are after a sync: Albums = [{Title, Count}].
        /// </summary>
        internal void WriteLastSynced()
        {
            List<object> albums = new List<object>();
            foreach (KeyValuePair<string, int> album in UserAlbumCounts())
            {
                albums.Add(new Dictionary<string, object> { { "Title", album.Key }, { "Count", album.Value } });
            }
            foreach (Dictionary<string, object> entry in ReadNullAlbums(true))
            {
                albums.Add(new Dictionary<string, object> { { "Title", entry["Title"] }, { "Count", 0 } });
            }
            lock (_lock)
            {
                WritePlist(LastSyncedFile, new Dictionary<string, object> { { "Albums", albums } });
            }
        }

        #endregion
    }
}
