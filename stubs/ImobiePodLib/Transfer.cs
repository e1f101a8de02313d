// Stand-in for the maker's device library (ImobiePodLib), which is not to be had: transfers
// between the PC and a device folder, run on a worker thread.
//
// Progress messages are resource keys of the UI; the values in parms fill their placeholders.
// Where a message counts, its last two values are the number reached and the total:
//   PodLib_Copying    {0} = file name, {1} = file number, {2} = file count   (into the device)
//   PodLib_Exporting  {0} = file name, {1} = file number, {2} = file count   (out of the device)
//   PodLib_Deleting   {0} = file name, {1} = file number, {2} = file count
//   PodLib_Album      {0} = album, {1} = album number, {2} = album count     (rename, delete)
//   PodLib_Total      {0} = items gone through, {1} = item count             (AbstractProgress only)
//   PodLib_Complete   {0} = items done, {1} = item count
//   PodLib_Failed     {0} = the error's message
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ImobiePodLib.CommonEnum;
using ImobiePodLib.Parsers.Photo;
using ToolsHelper.SysLog;

namespace ImobiePodLib.Transfer
{
    public enum TransTypeEnum
    {
        Import,
        Export,
        Delete
    }

    /// <summary>
    /// Runs a job on a worker thread and raises its events through the synchronization context
    /// of the thread that started it (the UI's dispatcher), or on the worker when there is none.
    /// </summary>
    internal sealed class ProgressRunner
    {
        private SynchronizationContext _context;

        internal void Start(Action work, Action<Exception> failed, Action completed)
        {
            _context = SynchronizationContext.Current;
            Thread thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    failed(ex);
                }
                finally
                {
                    completed();
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        internal void Raise(Action raise)
        {
            if (_context != null)
            {
                _context.Post(state => Call(raise), null);
            }
            else
            {
                Call(raise);
            }
        }

        private static void Call(Action raise)
        {
            try
            {
                raise();
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
    }

    /// <summary>
    /// A sync job (PhotoSync). startProgress returns at once; FileProgressCompleteEvent always
    /// comes last, with closeflag true.
    /// </summary>
    public abstract class AbstractProgress
    {
        public delegate void ProgressTextBoxHandler(string messID, params object[] parms);
        public delegate void ProgressPopupHandler(string messID, ErrorLevelEnum errLevel, params object[] parms);
        public delegate void FileTotalProgressMessageHandler(string messID, params object[] parms);
        public delegate void FileProgressCompleteHandle(string messID, bool closeflag, params object[] parms);

        public event ProgressTextBoxHandler ProgressTextBoxEvent;
        public event ProgressPopupHandler ProgressPopupEvent;
        public event FileTotalProgressMessageHandler FileTotalProgressMessageEvent;
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        private readonly ProgressRunner _runner = new ProgressRunner();
        private int _steps;
        private int _done;

        internal AbstractProgress(IPod ipod, int count)
        {
            Pod = ipod;
            Count = count;
        }

        internal IPod Pod { get; private set; }

        /// <summary>
        /// The number of items (files or albums) the job goes through.
        /// </summary>
        internal int Count { get; private set; }

        /// <summary>
        /// Does the job and returns the number of items done.
        /// </summary>
        internal abstract int Run();

        public void startProgress()
        {
            _runner.Start(() => _done = Run(), ex =>
            {
                ProgressPopupHandler popup = ProgressPopupEvent;
                if (popup != null)
                {
                    _runner.Raise(() => popup("PodLib_Failed", ErrorLevelEnum.ERR_LEVEL_ERROR, ex.Message));
                }
            }, () =>
            {
                FileProgressCompleteHandle complete = FileProgressCompleteEvent;
                int done = _done;
                if (complete != null)
                {
                    _runner.Raise(() => complete("PodLib_Complete", true, done, Count));
                }
            });
        }

        /// <summary>
        /// The callback the store calls per item: one text message and the running total.
        /// </summary>
        internal Action<int, int, string> Step(string messID)
        {
            return (index, total, name) =>
            {
                int steps = ++_steps;
                ProgressTextBoxHandler text = ProgressTextBoxEvent;
                FileTotalProgressMessageHandler totalHandler = FileTotalProgressMessageEvent;
                if (text != null)
                {
                    _runner.Raise(() => text(messID, name, index, total));
                }
                if (totalHandler != null)
                {
                    _runner.Raise(() => totalHandler("PodLib_Total", steps, Count));
                }
            };
        }
    }
}

namespace ImobiePodLib.Transfer.MediaTrans
{
    public enum ProgressType
    {
        SpecificInterval,
        IsOpenFor
    }

    /// <summary>
    /// A transfer job (import, export, share). startProgress returns at once;
    /// FileProgressCompleteEvent always comes last.
    /// </summary>
    public abstract class PhotoProgress
    {
        public delegate void FileProgressMessageHandler(string messID, params object[] parms);
        public delegate void FileProgressCompleteHandle(string messID, params object[] parms);

        public event FileProgressMessageHandler FileProgressMessageEvent;
        public event FileProgressCompleteHandle FileProgressCompleteEvent;

        private readonly ProgressRunner _runner = new ProgressRunner();
        private int _steps;
        private int _done;

        internal PhotoProgress(IPod ipod)
        {
            Pod = ipod;
        }

        internal IPod Pod { get; private set; }

        /// <summary>
        /// Does the job and returns the number of files done.
        /// </summary>
        internal abstract int Run();

        public void startProgress()
        {
            _runner.Start(() => _done = Run(), ex =>
            {
                FileProgressMessageHandler message = FileProgressMessageEvent;
                if (message != null)
                {
                    _runner.Raise(() => message("PodLib_Failed", ex.Message));
                }
            }, () =>
            {
                FileProgressCompleteHandle complete = FileProgressCompleteEvent;
                int done = _done, steps = _steps;
                if (complete != null)
                {
                    _runner.Raise(() => complete("PodLib_Complete", done, steps));
                }
            });
        }

        internal Action<int, int, string> Step(string messID)
        {
            return (index, total, name) =>
            {
                _steps++;
                FileProgressMessageHandler message = FileProgressMessageEvent;
                if (message != null)
                {
                    _runner.Raise(() => message(messID, name, index, total));
                }
            };
        }
    }
}

namespace ImobiePodLib.Transfer.MediaTrans.PhotoTrans
{
    public enum SyncCtrType
    {
        OrdinaryAlbum,
        OrdinaryAlbumAdd,
        OrdinaryAlbumDelete,
        SetPhotoName,
        SYNC_CTR_FAST_PHOTO_IMPORT,
        SYNC_CTR_FAST_PHOTO_ALBUM_EDIT,
        SYNC_CTR_FAST_PHOTO_ALBUM_DELETE,
        SYNC_CTR_FAST_PHOTO_QUICK_IMPORT
    }

    /// <summary>
    /// A change to the device's albums; the constructor picks the job. After each job the user
    /// albums are written to the last-synced plist.
    /// </summary>
    public class PhotoSync : AbstractProgress
    {
        private readonly Func<int> _job;

        /// <summary>
        /// Copies PC pictures into the album with this key (OrdinaryAlbum).
        /// </summary>
        public PhotoSync(IPod ipod, string[] paths, int albumKey, SyncCtrType type) : base(ipod, paths.Length)
        {
            _job = () => Pod.Store.CopyIn(paths, Pod.Store.TargetOf(albumKey), Step("PodLib_Copying"));
        }

        /// <summary>
        /// Copies PC pictures into the user album of this name, made if needed (OrdinaryAlbumAdd,
        /// SYNC_CTR_FAST_PHOTO_IMPORT).
        /// </summary>
        public PhotoSync(IPod ipod, string[] paths, string albumName, SyncCtrType type) : base(ipod, paths.Length)
        {
            _job = () => Pod.Store.CopyIn(paths, PhotoStore.AlbumsDir + "/" + albumName, Step("PodLib_Copying"));
        }

        /// <summary>
        /// Deletes the photos with these keys from the album with this key (OrdinaryAlbumDelete).
        /// </summary>
        public PhotoSync(IPod ipod, List<int> photoKeys, SyncCtrType type, int albumKey) : base(ipod, photoKeys.Count)
        {
            _job = () => Pod.Store.DeletePhotos(photoKeys, Pod.Store.ScopeOf(albumKey), Step("PodLib_Deleting"));
        }

        /// <summary>
        /// Gives each album named by its real name (the stamp) its display name (SetPhotoName);
        /// such an album is then no longer listed as empty.
        /// </summary>
        public PhotoSync(IPod ipod, Dictionary<string, string> displayToRealName, SyncCtrType type) : base(ipod, displayToRealName.Count)
        {
            _job = () =>
            {
                List<string> renamed = new List<string>();
                Action<int, int, string> step = Step("PodLib_Album");
                foreach (KeyValuePair<string, string> pair in displayToRealName)
                {
                    step(renamed.Count + 1, displayToRealName.Count, pair.Key);
                    if (Pod.Store.RenameAlbum(PhotoStore.AlbumsDir + "/" + pair.Value, pair.Key))
                    {
                        renamed.Add(pair.Value);
                    }
                }
                Pod.Store.ChangeNullAlbums(entries => entries.RemoveAll(e => renamed.Contains(e["RealName"].ToString())));
                return renamed.Count;
            };
        }

        /// <summary>
        /// Renames the album with this key to the new title (SYNC_CTR_FAST_PHOTO_ALBUM_EDIT).
        /// </summary>
        public PhotoSync(IPod ipod, Dictionary<string, string> newToOldTitle, int albumKey, SyncCtrType type) : base(ipod, newToOldTitle.Count)
        {
            _job = () =>
            {
                KeyValuePair<string, string> pair = newToOldTitle.First();
                Step("PodLib_Album")(1, 1, pair.Key);
                string dir = Pod.Store.ScopeOf(albumKey) ?? PhotoStore.AlbumsDir + "/" + pair.Value;
                return Pod.Store.RenameAlbum(dir, pair.Key) ? 1 : 0;
            };
        }

        /// <summary>
        /// Deletes the albums with these keys, with their photos (SYNC_CTR_FAST_PHOTO_ALBUM_DELETE).
        /// </summary>
        public PhotoSync(IPod ipod, Dictionary<int, List<int>> albumToPhotoKeys, SyncCtrType type) : base(ipod, albumToPhotoKeys.Count)
        {
            _job = () =>
            {
                List<int> keys = albumToPhotoKeys.Keys.ToList();
                Action<int, int, string> step = Step("PodLib_Album");
                for (int i = 0; i < keys.Count; i++)
                {
                    string dir = Pod.Store.ScopeOf(keys[i]);
                    step(i + 1, keys.Count, System.IO.Path.GetFileName(dir));
                    Pod.Store.DeleteAlbum(dir);
                }
                return keys.Count;
            };
        }

        /// <summary>
        /// One new user album per key (its name), holding those PC pictures
        /// (SYNC_CTR_FAST_PHOTO_QUICK_IMPORT).
        /// </summary>
        public PhotoSync(IPod ipod, Dictionary<string, List<string>> albumToPaths, SyncCtrType type) : base(ipod, albumToPaths.Values.Sum(p => p.Count))
        {
            _job = () => albumToPaths.Sum(pair => Pod.Store.CopyIn(pair.Value, PhotoStore.AlbumsDir + "/" + pair.Key, Step("PodLib_Copying")));
        }

        /// <summary>
        /// Copies photos of the device into another of its albums.
        /// </summary>
        public PhotoSync(IPod ipod, List<Photo> photos, PhotoAlbum target) : base(ipod, photos.Count)
        {
            _job = () => Pod.Store.CopyIn(photos.Select(Pod.Store.PathOf).ToList(), Pod.Store.TargetOf(target), Step("PodLib_Copying"));
        }

        internal override int Run()
        {
            int done = _job();
            Pod.Store.WriteLastSynced();
            return done;
        }
    }

    /// <summary>
    /// Copies PC pictures into the device (devices that do not sync over the air).
    /// </summary>
    public class PhotoImport : PhotoProgress
    {
        private readonly Func<int> _job;

        public PhotoImport(IPod ipod, string[] paths, ImobiePodLib.Parsers.Artwork.ImageAlbum album) : base(ipod)
        {
            _job = () => Pod.Store.CopyIn(paths, Pod.Store.TargetOf(album.Key), Step("PodLib_Copying"));
        }

        public PhotoImport(IPod ipod, string[] paths, string albumName) : base(ipod)
        {
            _job = () => Pod.Store.CopyIn(paths, PhotoStore.AlbumsDir + "/" + albumName, Step("PodLib_Copying"));
        }

        public PhotoImport(IPod ipod, Dictionary<string, List<string>> albumToPaths) : base(ipod)
        {
            _job = () => albumToPaths.Sum(pair => Pod.Store.CopyIn(pair.Value, PhotoStore.AlbumsDir + "/" + pair.Key, Step("PodLib_Copying")));
        }

        internal override int Run()
        {
            return _job();
        }
    }

    /// <summary>
    /// Copies photos of the device to a PC folder; whole albums go to one subfolder each.
    /// </summary>
    public class PhotoExport : PhotoProgress
    {
        private readonly Func<int> _job;

        public PhotoExport(IPod ipod, List<Photo> photos, ProgressType type, string folder) : base(ipod)
        {
            _job = () => Pod.Store.CopyOut(photos, folder, Step("PodLib_Exporting"));
        }

        public PhotoExport(IPod ipod, List<PhotoAlbum> albums, ProgressType type, string folder) : base(ipod)
        {
            _job = () => albums.Sum(album => Pod.Store.CopyOut(album.AllPhotoList, System.IO.Path.Combine(folder, string.IsNullOrEmpty(album.Title) ? album.Type.ToString() : album.Title), Step("PodLib_Exporting")));
        }

        internal override int Run()
        {
            return _job();
        }
    }

    /// <summary>
    /// Copies photos of the device into a shared album (Kind 2).
    /// </summary>
    public class PhotoShare : PhotoProgress
    {
        private readonly List<Photo> _photos;
        private readonly PhotoAlbum _album;

        public PhotoShare(IPod ipod, List<Photo> photos, PhotoAlbum album) : base(ipod)
        {
            _photos = photos;
            _album = album;
        }

        internal override int Run()
        {
            return Pod.Store.CopyIn(_photos.Select(Pod.Store.PathOf).ToList(), Pod.Store.TargetOf(_album), Step("PodLib_Copying"));
        }
    }
}
