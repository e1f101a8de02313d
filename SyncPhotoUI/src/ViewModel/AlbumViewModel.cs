/*
 * Drives the album grid for a connected device. It turns the PhotoAlbum list it shares with
 * PhotoFrameViewModel into AlbumInfoViewModel tiles, and runs the new, import, export, rename,
 * delete, refresh and open-album actions on them. Tiles are built on a background thread under
 * _albumLoadLock and added to AlbumCollection through the WPF dispatcher, so covers are read from
 * the device without blocking the UI. New, import, rename and delete branch on
 * DeviceInfo.IsAirSync: that path uses BuildAlbum, plist helpers and PhotoSync jobs, and the other
 * uses PrDB with PhotoImport. After a change, a modal loading dialog reloads the lists through
 * UpdateMenuCount and is closed by CloseMessage.
 */
using ImobiePodLib;
using ImobiePodLib.Transfer;
using ImobiePodLib.Transfer.MediaTrans;
using ImobiePodLib.Transfer.MediaTrans.PhotoTrans;
using System;
using System.Collections.Generic;
using System.Linq;
using ImobiePodLib.Parsers.Photo;
using System.Collections.ObjectModel;
using System.Windows.Input;
using SyncPhotoUI.Command;
using System.Windows.Media.Imaging;
using SyncPhotoUI.Utilities;
using System.Threading;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.View;
using SyncPhotoUI.Animation;
using System.Drawing;
using SyncPhotoUI.View.Window;
using SyncPhotoUI.ViewModel.Window;
using System.IO;
using System.Windows;
using ImobiePodLib.Parsers.Artwork;
using System.Windows.Threading;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel
{
    public class AlbumViewModel : ViewModelBase
    {
        /// <summary>
        /// The frame view model that owns the side menu. UpdateMenuCount shares its _photoAlbumList
        /// and reloads its menu, and DetailsMethod hosts album views in it. When it is null, menu
        /// updates and album opening do nothing.
        /// </summary>
        private PhotoFrameViewModel _photoFrameVm;
        /// <summary>
        /// The device that every read and write goes through. Its DeviceInfo.IsAirSync picks
        /// between the sync-job path and the PrDB path in each action.
        /// </summary>
        private IPod _ipod = null;
        /// <summary>
        /// The source list that tiles are built from. ReLoadAlbumList, UpdateMenuCount and
        /// NewAlbumCommandMethod replace the reference rather than copy it, so it can be the same
        /// list object the frame holds.
        /// </summary>
        private List<PhotoAlbum> _photoAlbumList = null;
        /// <summary>
        /// The default cover put on every tile until a device image replaces it, or instead of one.
        /// The constructor sets it before the first load reads it.
        /// </summary>
        private BitmapImage _coverImage = null;
        /// <summary>
        /// Synced albums that the user picks for deletion on the sync path are appended here, one
        /// entry per deleted tile.
        /// </summary>
        List<AlbumInfoViewModel> RemoveAlbumKeyList = new List<AlbumInfoViewModel>();
        /// <summary>
        /// Set after a new album, an import or a delete. BackCommandMethod reads it to schedule a
        /// device refresh, and UpdateDeviceContentTick clears it once that refresh has run.
        /// </summary>
        bool IsRefreshDevice = false;
        /// <summary>
        /// Carries names into the next sync job: on import it maps the album name to its numeric
        /// stamp, and on rename it maps the new title to the old one. It is cleared before each use
        /// and again after the name-setting sync completes.
        /// </summary>
        private Dictionary<string, string> AlbumDiction = new Dictionary<string, string>();
        /// <summary>
        /// Lets only one tile load run at a time.
        /// </summary>
        private readonly object _albumLoadLock = new object();

        #region Member
        /// <summary>
        /// The tile count shown by the view. CreateAlbumContent sets it from the worker thread
        /// after a load, and NewAlbumCommandMethod sets it from the side menu's count.
        /// </summary>
        int _albumCount = 0;
        public int AlbumCount
        {
            get
            {
                return _albumCount;
            }
            set
            {
                _albumCount = value;
                OnPropertyChanged("AlbumCount");
            }
        }
        /// <summary>
        /// The tiles bound to the grid. Loads send their clears and adds to the UI thread, while
        /// NewAlbumCommandMethod and the delete path change the collection directly from the UI
        /// thread.
        /// </summary>
        ObservableCollection<AlbumInfoViewModel> _albumCollection = new ObservableCollection<AlbumInfoViewModel>();
        public ObservableCollection<AlbumInfoViewModel> AlbumCollection
        {
            get
            {
                return _albumCollection;
            }
            set
            {
                _albumCollection = value;
                OnPropertyChanged("AlbumCollection");
            }
        }
        #endregion

        #region Command
        ICommand _backCommand;
        /// <summary>
        /// Every read of a command getter builds a new RelayCommand around its handler method.
        /// </summary>
        public ICommand BackCommand
        {
            get
            {
                return new RelayCommand(param => BackCommandMethod());
            }
            set
            {
                _backCommand = value;
            }
        }

        ICommand _newAlbumCommand;
        public ICommand NewAlbumCommand
        {
            get
            {
                return new RelayCommand(param => NewAlbumCommandMethod());
            }
            set
            {
                _newAlbumCommand = value;
            }
        }

        ICommand _importAlbumCommand;
        public ICommand ImportAlbumCommand
        {
            get
            {
                return new RelayCommand(param => ImportAlbumCommandMethod());
            }
            set
            {
                _importAlbumCommand = value;
            }
        }

        ICommand _refreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                return new RelayCommand(param => RefreshCommandMethod());
            }
            set
            {
                _refreshCommand = value;
            }
        }

        ICommand _exportCommand;
        public ICommand ExportCommand
        {
            get
            {
                return new RelayCommand(param => ExportCommandMethod());
            }
            set
            {
                _exportCommand = value;
            }
        }

        ICommand _deleteCommand;
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(param => DeleteCommandMethod());
            }
            set
            {
                _deleteCommand = value;
            }
        }

        ICommand _renameCommand;
        public ICommand RenameCommand
        {
            get
            {
                return new RelayCommand(param => RenameCommandMethod());
            }
            set
            {
                _renameCommand = value;
            }
        }

        #endregion

        #region Constructor
        /// <summary>
        /// load AblumView
        /// </summary>
        public AlbumViewModel(IPod iPod,List<PhotoAlbum> AlbumList,PhotoFrameViewModel photoFrameVm)
        {
            _ipod = iPod;
            _photoAlbumList = AlbumList;
            _photoFrameVm = photoFrameVm;
            // The default cover is taken before GetAlbumList because the background load assigns
            // it to each new tile.
            _coverImage = PhotoViewManager.CreateInstence().CoverBitmapImg;

            // The first load starts at once. The constructor returns before any tiles exist, so
            // AlbumCollection fills in asynchronously.
            GetAlbumList();
        }
        #endregion

        /// <summary>
        /// update album object from db
        /// </summary>
        /// <param name="AlbumList"></param>
        public void UpdatePhotoAlbumList(List<PhotoAlbum> AlbumList)
        {
            // Only the source list is swapped. The tiles stay as they are until ReLoadAlbumList or
            // another load rebuilds them.
            _photoAlbumList = AlbumList;
        }

        /// <summary>
        /// reload all the album object
        /// </summary>
        /// <param name="PhotoAlbumList"></param>
        public void ReLoadAlbumList(List<PhotoAlbum> PhotoAlbumList)
        {
            _photoAlbumList = PhotoAlbumList;
            GetAlbumList();
        }
        public void ReLoadAlbumList()
        {
            GetAlbumList();
        }

        /// <summary>
        /// view all albums
        /// </summary>
        private void GetAlbumList()
        {
            // Clearing on the calling thread empties the grid at once, even while an earlier load
            // still holds the lock.
            AlbumCollection.Clear();
            // Each call starts a new thread. Loads queue on _albumLoadLock and run one after
            // another, and each builds from whatever _photoAlbumList holds when it starts running.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    lock (_albumLoadLock)
                    {
                        // An earlier load may have added tiles after the Clear above, so this one
                        // starts from an empty collection again.
                        Application.Current.Dispatcher.Invoke(new Action(() => AlbumCollection.Clear()));
                        // All device reads here run on the worker thread. Only collection adds and
                        // most image decoding are sent to the dispatcher, and each Invoke waits
                        // for the UI thread.
                        CreateAlbumContent();
                    }
                }));
            thread.Start();            
        }

        private void CreateAlbumContent()
        {
            List<PhotoAlbum> TempPhotoAlbumList;
            List<PhotoAlbum> PhotoAlbumList;
            // Only library, user and UserAdSiro albums become tiles, ordered by photo count
            // descending. For example, albums of 10, 3 and 25 photos show as 25, 10, 3; albums of
            // other types are left out.
            if (_photoAlbumList != null && _photoAlbumList.Count > 0)
            {
                TempPhotoAlbumList = _photoAlbumList.FindAll(p => p.Type ==PhotoAlbumType.LibraryAlbum || p.Type == PhotoAlbumType.UserAlbum || p.Type == PhotoAlbumType.UserAdSiroAlbum);
                if (TempPhotoAlbumList!=null && TempPhotoAlbumList.Count>0)
                {
                    PhotoAlbumList = TempPhotoAlbumList.OrderByDescending(a => a.AllPhotoList.Count).ToList();
                    foreach (PhotoAlbum item in PhotoAlbumList)
                    {
                        if (item != null)
                        {
                            CreateAlbumInfo(item);
                        }
                    }
                }
            }

            // On the sync path, the albums returned by BuildAlbum.GetUserCreateAlbum are appended
            // after the sorted albums as placeholder tiles marked IsNullAlbum.
            if (_ipod.DeviceInfo.IsAirSync)
            {
                BuildAlbum buildAlbum = new BuildAlbum(_ipod);
                List<PhotoAlbum> NullAlbumList = buildAlbum.GetUserCreateAlbum();
                if (NullAlbumList != null && NullAlbumList.Count > 0)
                {
                    foreach (PhotoAlbum item in NullAlbumList)
                    {
                        CreateNullAlbumInfo(item);
                    }
                }
            }
            // Set after every Invoke above has finished on the UI thread, so the count covers both
            // device tiles and placeholder tiles from this load.
            AlbumCount = AlbumCollection != null ? AlbumCollection.Count() : 0;
        }

        /// <summary>
        /// create accordling to the album of Info
        /// </summary>
        /// <param name="item"></param>
        private void CreateAlbumInfo(PhotoAlbum item)
        {
            // The tile starts with the default cover and is added before any image is read. It
            // appears at once, and its cover is swapped in later.
            AlbumInfoViewModel AlbumInfoVM = new AlbumInfoViewModel();
            AlbumInfoVM.AlbumTitle = item.Title;
            AlbumInfoVM.PhotoCount = item.AllPhotoList != null ? item.AllPhotoList.Count() : 0;
            AlbumInfoVM.AlbumKey = item.Key;
            AlbumInfoVM.PhotAlbumType = item.Type;
            AlbumInfoVM.AlbumCoverImg = _coverImage;
            AlbumInfoVM.PhotoAlbumItem = item;
            AlbumInfoVM.AlbumKind = item.Kind;
            AlbumInfoVM.PhotoZUUID = item.PhotoZUUID;
            // Albums flagged SyncIsNullAblum become placeholder tiles and keep their TempKey,
            // which rename and delete use to address them on the sync path.
            if (item.SyncIsNullAblum)
            {
                AlbumInfoVM.IsNullAlbum = true;
                AlbumInfoVM.TempKey = item.TempKey;
            }        
            Application.Current.Dispatcher.Invoke(new Action(() => AlbumCollection.Add(AlbumInfoVM)));
            // Non-flat albums read a cover photo from the device, except placeholders, which keep
            // the default cover. Flat-file albums use the artwork of their first PhotoAlbumImage
            // entry instead.
            if (!item.IsFlatFile)
            {
                if (!item.SyncIsNullAblum)
                {
                    CreateAlbumImage(item, AlbumInfoVM);
                }
            }
            else
            {
                if (item.PhotoAlbumImage != null && item.PhotoAlbumImage.Count > 0)
                {
                    ImageAlbumItem imageitem = item.PhotoAlbumImage.First();
                    if (imageitem != null && imageitem.Artwork != null)
                    {
                        // LargestFormat is loaded from file on the worker thread. The width,
                        // height and converted image are then applied in one UI-thread call, so
                        // the tile's size and picture change together.
                        IPodImageFormat imgFormat = imageitem.Artwork.LargestFormat;
                        if (imgFormat != null)
                        {
                            Bitmap PodBitmap = imgFormat.LoadFromFile();
                            if (PodBitmap != null)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    AlbumInfoVM.AlbumCoverImgWidth = imgFormat.Width;
                                    AlbumInfoVM.AlbumConverImgHeight = imgFormat.Height;
                                    AlbumInfoVM.AlbumCoverImg = ImageHelper.TransFormBitmapSource(PodBitmap);
                                }));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// create null album of info
        /// </summary>
        /// <param name="item"></param>
        private void CreateNullAlbumInfo(PhotoAlbum item)
        {
            // Builds a placeholder tile for an album known only through BuildAlbum. The photo
            // count comes from TotalCnt rather than a photo list, AlbumRealName and TempKey both
            // take the album's TempKey, DeviceImage is collapsed, and no cover is read.
            AlbumInfoViewModel AlbumInfoVM = new AlbumInfoViewModel();
            AlbumInfoVM.AlbumTitle = item.Title;
            AlbumInfoVM.AlbumRealName = item.TempKey;
            AlbumInfoVM.PhotoCount = item.TotalCnt;
            AlbumInfoVM.AlbumKey = item.Key;
            AlbumInfoVM.PhotAlbumType = item.Type;
            AlbumInfoVM.AlbumCoverImg = _coverImage;
            AlbumInfoVM.PhotoAlbumItem = item;
            AlbumInfoVM.IsNullAlbum = true;
            AlbumInfoVM.TempKey = item.TempKey;
            AlbumInfoVM.DeviceImage = Visibility.Collapsed;
            Application.Current.Dispatcher.Invoke(new Action(() => AlbumCollection.Add(AlbumInfoVM)));
        }

        /// <summary>
        /// create cover image
        /// </summary>
        /// <param name="item"></param>
        /// <param name="AlbumInfoVM"></param>
        private void CreateAlbumImage(PhotoAlbum item, AlbumInfoViewModel AlbumInfoVM)
        {
            // Only photos with a positive FileSize can supply a cover. If none qualifies, the
            // method returns and the tile keeps the default cover set in CreateAlbumInfo.
            if (item.AllPhotoList != null && item.AllPhotoList.Count > 0)
            {
                List<Photo> TempPhotoList = item.AllPhotoList.FindAll(p => p.FileSize > 0);
                if (TempPhotoList == null || TempPhotoList.Count == 0)
                {
                    return;
                }
                CreateImageMethod(AlbumInfoVM, TempPhotoList);
            }
            else
            {
                // An album whose photo list is null or empty gets the default cover at a fixed
                // size of 138 by 138.
                AlbumInfoVM.AlbumCoverImgWidth = 138;
                AlbumInfoVM.AlbumConverImgHeight = 138;
                AlbumInfoVM.AlbumCoverImg = _coverImage;
            }
        }

        private void CreateImageMethod(AlbumInfoViewModel AlbumInfoVM, List<Photo> PhotoList)
        {
            if (PhotoList != null && PhotoList.Count > 0)
            {
                // The cover is the photo with the latest RecordModDate. On equal dates, First
                // takes the one that came earlier in the list, because OrderByDescending keeps
                // input order for ties.
                AlbumInfoVM.CoverPhoto = PhotoList.OrderByDescending(p => p.RecordModDate).First();
            }
            if (AlbumInfoVM.CoverPhoto != null)
            {
                // ReadPhotoImage fills PhotoImageByte from the device on the worker thread. If it
                // stays null or empty, the tile keeps its current cover.
                AlbumInfoVM.CoverPhoto.ReadPhotoImage(_ipod);
                if (AlbumInfoVM.CoverPhoto.PhotoImageByte != null && AlbumInfoVM.CoverPhoto.PhotoImageByte.Length > 0)
                {
                    try
                    {
                        // Dispatcher.Invoke waits for the decode and assignment on the UI thread.
                        // An exception thrown there is raised again on this thread and logged by
                        // the catch below, and the tile keeps its earlier cover.
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            byte[] bytes = AlbumInfoVM.CoverPhoto.PhotoImageByte;
                            System.Drawing.Image img = null;
                            using (MemoryStream stream = new MemoryStream(bytes))
                            {
                                stream.Write(bytes, 0, bytes.Length);
                                // Write leaves the stream at its end; decoding starts from the beginning.
                                stream.Position = 0;
                                img = System.Drawing.Image.FromStream(stream, true);
                                // The image reads from the stream, so it is copied before the stream closes.
                                // TransFormBitmapSource disposes the copy; the image is disposed here.
                                if (img != null)
                                {
                                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(img);
                                    img.Dispose();
                                    AlbumInfoVM.AlbumCoverImg = ImageHelper.TransFormBitmapSource(bitmap);
                                }
                            }
                        })); 
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Update cover image
        /// </summary>
        /// <param name="AlbumInfoVM"></param>
        /// <param name="PhotoList"></param>
        /// <returns></returns>
        private bool UpdateAlbumCoverImage(AlbumInfoViewModel AlbumInfoVM, List<Photo> PhotoList)
        {
            bool status = false;
            if (AlbumInfoVM.CoverPhoto != null)
            {
                Photo photo = PhotoList.Last();
                if (photo != null)
                {
                    if (AlbumInfoVM.CoverPhoto.Z_key == photo.Z_key)
                    {
                        status = false;
                    }
                    else
                    {
                        status = true;
                    }
                }
            }
            return status;
        }


        void BackCommandMethod()
        {
            // Starts the fade animation between the device and photos views. If this view made a
            // change, it then schedules one device refresh two seconds later.
            ViewProcessAnimation view = new ViewProcessAnimation();
            view.StartAnimation(AnimationType.fade, SliderToView.DeviceView, SliderToView.PhotosView);
            if (IsRefreshDevice)
            {
                // The timer ticks on the UI dispatcher, and its tick handler stops it, so it fires
                // only once.
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(UpdateDeviceContentTick);
                dispatcherTimer.Interval = TimeSpan.FromSeconds(2);
                dispatcherTimer.Start();
            }
        }

        private void UpdateDeviceContentTick(object sender, EventArgs e)
        {
            // The sender is the timer created in BackCommandMethod. Stopping it before any other
            // work limits it to this one tick.
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            PhotoFrameViewModel pfVM = PhotoViewManager.CreateInstence().PhotoFrameVM;
            // IsRefreshDevice is cleared only when the device view model exists and was refreshed.
            // Otherwise the flag stays set, and the next Back schedules another attempt.
            if (pfVM != null && pfVM.DeviceVm != null)
            {
                pfVM.DeviceVm.RefreshAllPhoto();
                IsRefreshDevice = false;
            }            
        }

        /// <summary>
        /// new album 
        /// </summary>
        void NewAlbumCommandMethod()
        {
            AlbumNameView AlbumNameView = new AlbumNameView();
            AlbumNameViewModel AlbumNameViewModel = new AlbumNameViewModel(AlbumNameView);
            AlbumNameView.DataContext = AlbumNameViewModel;
            AlbumNameView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            AlbumNameView.ShowDialog();
            // Nothing happens unless the dialog's view model reports IsNewAlbum after the dialog
            // closes.
            if (AlbumNameViewModel.IsNewAlbum)
            {
                // One timestamp yields both strings: AlbumTime in readable form for the plist, and
                // AlbumRealName as a 14-digit year-to-second number that also serves as TempKey.
                DateTime dtNow = DateTime.Now;
                string AlbumName = AlbumNameViewModel.AlbumName;
                string AlbumTime = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                string AlbumRealName = dtNow.ToString("yyyyMMddHHmmss");
                // The new album starts as a placeholder (SyncIsNullAblum). It is added to both the
                // source list and the grid on the UI thread, so it shows before the device is
                // written.
                PhotoAlbum PhotoAlbum = new PhotoAlbum();
                PhotoAlbum.Title = AlbumName;
                PhotoAlbum.AlbumRealName = AlbumRealName;
                PhotoAlbum.Type = PhotoAlbumType.UserAlbum;
                PhotoAlbum.SyncIsNullAblum = true;
                PhotoAlbum.TempKey = AlbumRealName;
                _photoAlbumList.Add(PhotoAlbum);

                AlbumInfoViewModel AlbumInfoVM = new AlbumInfoViewModel();
                AlbumInfoVM.AlbumTitle = PhotoAlbum.Title;
                AlbumInfoVM.AlbumRealName = PhotoAlbum.AlbumRealName;
                AlbumInfoVM.PhotoCount = 0;
                AlbumInfoVM.PhotAlbumType = PhotoAlbum.Type;
                AlbumInfoVM.AlbumCoverImg = _coverImage;
                AlbumInfoVM.PhotoAlbumItem = PhotoAlbum;
                AlbumInfoVM.IsNullAlbum = true;
                AlbumInfoVM.DeviceImage = Visibility.Collapsed;
                AlbumInfoVM.TempKey = AlbumRealName;              
                AlbumCollection.Add(AlbumInfoVM);

                // On the sync path, the album is written to the plist through BuildAlbum and the
                // placeholder tile stays. On the other path, PrDB creates the album, and if the
                // device returns any albums, the whole source list is replaced and the tiles are
                // rebuilt from it.
                if (_ipod.DeviceInfo.IsAirSync)
                {
                    BuildAlbum buildAlbum = new BuildAlbum(_ipod);
                    buildAlbum.WriteAlbumPlist(AlbumName, AlbumRealName, AlbumTime);
                }
                else
                {
                    if (_ipod.PrDB != null)
                    {
                        _ipod.PrDB.CreateAlbum(AlbumName);
                    }
                    List<PhotoAlbum> PhotoAlbumList = _ipod.GetPhotoAlbumList();
                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                    {
                        _photoAlbumList = PhotoAlbumList;
                        GetAlbumList();
                    }
                }
                // The Albums menu entry stores its count as a string. It is parsed, raised by one
                // and written back, and AlbumCount takes the same value; for example, "5" gives
                // AlbumCount 6 and the menu shows "6". IsRefreshDevice then makes Back refresh the
                // device view.
                if (_photoFrameVm != null && _photoFrameVm.AlbumMenuCollection != null)
                {
                    IEnumerable<AlbumMenuViewModel> AlbumSearchList = _photoFrameVm.AlbumMenuCollection.Where(a => a.AlbumType == PhotoAlbumType.Albums);
                    if (AlbumSearchList != null && AlbumSearchList.Count() > 0)
                    {
                        int UserAlbumCount = Convert.ToInt32(AlbumSearchList.First().AlbumPhotoCount);
                        AlbumCount = UserAlbumCount + 1;
                        AlbumSearchList.First().AlbumPhotoCount = AlbumCount.ToString();
                        IsRefreshDevice = true;
                    }
                }
            }
        }

        /// <summary>
        /// Import Album
        /// </summary>
        void ImportAlbumCommandMethod()
        {
            string SerialNumber = _ipod.DeviceInfo.SerialNumber;
            // The folder chooser opens only when CommonTools.CheckOpenInformationWindow returns
            // false for this device's serial number and the import type.
            if (!CommonTools.CheckOpenInformationWindow(SerialNumber, ViewModel.Window.TransferType.Import))
            {
                System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                FolderBrowserDialog.ShowNewFolderButton = false;
                System.Windows.Forms.DialogResult result = FolderBrowserDialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    string folderPath = FolderBrowserDialog.SelectedPath;
                    // The chosen path goes to CommonImportAlbumMethod. Cancelling the chooser ends
                    // the import with no further dialog.
                    CommonImportAlbumMethod(folderPath);
                }
            }
        }

        private void CommonImportAlbumMethod(string FolderPath)
        {
            string folder = "";
            // The folder's pictures are listed and shown in a preview dialog. Only the paths left
            // in ImportPath when the dialog closes are imported.
            List<string> PhotoList = CommonTools.GetPictureFile(FolderPath);

            ImagePreView ImagePreView = new ImagePreView();
            ImagePreViewViewModel ImagePreViewViewModel = new ImagePreViewViewModel(PhotoList.ToArray(), ImagePreView);
            ImagePreView.DataContext = ImagePreViewViewModel;
            ImagePreView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            ImagePreView.ShowDialog();
            List<string> ImportPath = ImagePreViewViewModel.ImportPath;


            if (ImportPath != null && ImportPath.Count > 0)
            {
                // The album takes the folder's last path segment and is made unique against the
                // existing tiles by CheckAlbumExist. For example, a folder ending in "Holiday"
                // becomes "Holiday_1" when a "Holiday" tile exists.
                folder = System.IO.Path.GetFileName(FolderPath);

                folder = CheckAlbumExist(folder);
                // On the sync path this stamp becomes the folder's value in AlbumDiction. The
                // other path does not use it.
                string folderTime = DateTime.Now.ToString("yyyyMMddHHssmm");
                string[] picpath = ImportPath.ToArray();
                if (_ipod.DeviceInfo.IsAirSync)
                {
                    // On the sync path, ReadSyncPlistGetNullAlbum first writes the albums reported
                    // by CheckLastsyncedPlist. The import then runs as a PhotoSync job inside a
                    // modal progress dialog.
                    ReadSyncPlistGetNullAlbum();
                    AlbumDiction.Clear();
                    AlbumDiction.Add(folder, folderTime);
                    AbstractProgress progressImport = new PhotoSync(_ipod,picpath,folder, SyncCtrType.SYNC_CTR_FAST_PHOTO_IMPORT);
                    SyncProgressView SyncProgressView = new SyncProgressView();
                    SyncProgressViewModel SyncProgressViewModel = new SyncProgressViewModel(progressImport, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, SyncProgressView);
                    SyncProgressView.DataContext = SyncProgressViewModel;
                    SyncProgressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                    SyncProgressView.ShowDialog();
                }
                else
                {
                    // Without PrDB nothing is imported on this path, but the refresh below still
                    // runs.
                    if (_ipod.PrDB != null)
                    {
                        ProgressView ProgressView = new ProgressView();
                        PhotoProgress progress = new PhotoImport(_ipod, picpath, folder);
                        ProgressViewModel ProgressViewModel = new ProgressViewModel(progress, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, ProgressView);
                        ProgressView.DataContext = ProgressViewModel;
                        ProgressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                        ProgressView.ShowDialog();
                    }  
                }

                // After either path, the device view is marked for refresh on Back, and the
                // loading dialog reloads the lists with the default handler.
                IsRefreshDevice = true;
                RefreshCommandMethod();
            }
            else
            {
                 // When nothing is left to import, a message with OK and Cancel is shown.
                 // Confirming it reopens the folder chooser through ImportAlbumCommandMethod so
                 // the user can pick again.
                 string message = LanguageResManager.GetResourceValue("AlbumNameView_Importalbum_notFound");
                 MessageViewModel MessageVM = new MessageViewModel(message, ButtonType.OkCancel);
                 MessageView MessageView = new MessageView();                
                MessageView.DataContext = MessageVM;
                MainWindow MainWindow = MainWindowManager.CreateInstence().MainWindowObject;
                if (MainWindow != null)
                {
                    MessageView.Owner = MainWindow;
                }

                MessageView.ShowDialog();
                if (MessageVM.DiaResult.Value)
                {
                    ImportAlbumCommandMethod();
                }
            }
        }

        /// <summary>
        /// Reload album content
        /// </summary>
        void RefreshCommandMethod(MessageViewModel.RefreshEventHandler refreshHandler = null)
        {
            // Without a device, no dialog is shown and nothing reloads.
            if (_ipod != null)
            {                
                MessageView messageview = new MessageView();
                messageview.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                string LoadingData = LanguageResManager.GetResourceValue("MSG_Loading");
                MessageViewModel messagevm = new MessageViewModel(LoadingData);
                messagevm.IsRefreshDate = true;
                // A handler passed by the caller replaces the default reload.
                // GetDeviceSupportAlbum passes messageviewmodel_SetPhotoNameEvent this way on the
                // sync path.
                messagevm.RefreshEvent += refreshHandler ?? new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
                messageview.DataContext = messagevm;
                // ShowDialog blocks until the attached handler closes the dialog through
                // CloseMessage, so the caller resumes only after that handler's work is done.
                messageview.ShowDialog();
            }
        }

        private void messageviewmodel_RefreshEvent(object sender)
        {
            // The work runs on a new thread so the dialog stays responsive. UpdateMenuCount gets
            // IsReadNewDB as true only on the sync path, and the dialog closes after a 200 ms
            // pause.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    bool status = true;
                    if (_ipod.DeviceInfo.IsAirSync)
                    {
                        status = true;
                        UpdateMenuCount(true);
                    }
                    else
                    {
                        UpdateMenuCount(false);
                    }
                    if (status)
                    {
                        Thread.Sleep(200);
                        CloseMessage(sender);
                    }
                }));
            thread.Start();
        }

        /// <summary>
        /// Gives the albums of a folder drop their folder names (AlbumDiction); the reload then
        /// runs in messageviewmodel_SyncUpdateCompleteEvent.
        /// </summary>
        private void messageviewmodel_SetPhotoNameEvent(object sender)
        {
            // The completion handler is attached before RefreshSyncContent is called, so a
            // completion raised during that call still reaches it.
            MessageViewModel progressViewModel = sender as MessageViewModel;
            progressViewModel.SyncUpdateCompleteEvent += new MessageViewModel.SyncUpdateCompleteEventHandler(messageviewmodel_SyncUpdateCompleteEvent);
            // The PhotoSync job receives AlbumDiction exactly as the import built it. The map is
            // only cleared afterwards, in the completion handler.
            progressViewModel.RefreshSyncContent(new PhotoSync(_ipod, AlbumDiction, SyncCtrType.SetPhotoName));
        }

        private void messageviewmodel_SyncUpdateCompleteEvent(object sender)
        {
            // Reloads with IsReadNewDB true, pauses 200 ms and closes the loading dialog.
            // AlbumDiction is then cleared so the next import or rename starts from an empty map.
            UpdateMenuCount(true);
            Thread.Sleep(200); 
            CloseMessage(sender);
            AlbumDiction.Clear();
        }

        /// <summary>
        /// Export Album
        /// </summary>
        void ExportCommandMethod()
        {
            // Nothing happens when the grid is empty or there is no device. When there are tiles
            // but none is selected, a tip is shown instead.
            if (AlbumCollection != null && AlbumCollection.Count > 0 && _ipod != null)
            {
                IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(p => p.IsSelected);
                if (AlbumList != null && AlbumList.Count() > 0)
                {
                    string serialNumber = _ipod.DeviceInfo.SerialNumber;
                    // As with import, export proceeds only when CheckOpenInformationWindow returns
                    // false for this device and the export type.
                    if (!CommonTools.CheckOpenInformationWindow(serialNumber, ViewModel.Window.TransferType.Export))
                    {
                        // Each selected tile contributes its PhotoAlbum, and tiles without one are
                        // skipped. An empty folder choice cancels before any progress dialog
                        // opens.
                        List<PhotoAlbum> ExportAlbumList = new List<PhotoAlbum>();
                        foreach (AlbumInfoViewModel item in AlbumList)
                        {
                            if (item != null && item.PhotoAlbumItem != null)
                            {
                                ExportAlbumList.Add(item.PhotoAlbumItem);
                            }
                        }
                        string FolderPath = CommonTools.folderDialog();
                        if (!string.IsNullOrEmpty(FolderPath))
                        {                   
                            // PhotoExport receives the albums, ProgressType.IsOpenFor and the
                            // target folder, and runs inside a modal progress dialog.
                            PhotoProgress progress = new PhotoExport(_ipod, ExportAlbumList, ProgressType.IsOpenFor, FolderPath);
                            ProgressView ProgressView = new ProgressView();
                            ProgressViewModel ProgressViewModel = new ProgressViewModel(progress, OperatingType.Export, _ipod.DeviceInfo.SerialNumber, ProgressView);
                            ProgressView.DataContext = ProgressViewModel;                            
                            ProgressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            ProgressView.ShowDialog();
                        }
                    } 
                }
                else
                {
                    string MessageStr = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    CommonTools.MessageTips(MessageStr);
                }
            }
        }

        /// <summary>
        /// rename album
        /// </summary>
        void RenameCommandMethod()
        {
            // Exactly one selected tile can be renamed. No selection gives a "no item selected"
            // tip, and more than one gives a "select only one" tip.
            if (AlbumCollection != null && AlbumCollection.Count > 0)
            {
                IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(p => p.IsSelected);
                if (AlbumList != null && AlbumList.Count() > 0)
                {
                    if (AlbumList.Count() > 1)
                    {
                        string messgage = LanguageResManager.GetResourceValue("MSG_COM_Select_OnlyOne_Album");
                        CommonTools.MessageTips(messgage);
                        return;
                    }

                    AlbumInfoViewModel AlbumInfoVM = AlbumList.First();
                    if (AlbumInfoVM != null)
                    {
                        // Tiles whose AlbumKind is 2 cannot be renamed; the album_delete_tips
                        // message is shown for them instead.
                        if (AlbumInfoVM.AlbumKind != 2)
                        {
                            AlbumNameView AlbumNameView = new AlbumNameView();
                            // The dialog is prefilled with the current title. The rename goes
                            // ahead only if the dialog reports IsNewAlbum with a non-empty name
                            // that differs from that title.
                            AlbumNameViewModel AlbumNameViewModel = new AlbumNameViewModel(AlbumNameView, AlbumInfoVM.AlbumTitle);
                            AlbumNameView.DataContext = AlbumNameViewModel;
                            AlbumNameView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            AlbumNameView.ShowDialog();
                            if (AlbumNameViewModel.IsNewAlbum && !string.IsNullOrEmpty(AlbumNameViewModel.AlbumName))
                            {
                                if (AlbumNameViewModel.AlbumName != AlbumInfoVM.AlbumTitle)
                                {
                                    if (_ipod.DeviceInfo.IsAirSync)
                                    {
                                        // On the sync path, a placeholder is renamed in the plist
                                        // by its TempKey. A synced album goes through a PhotoSync
                                        // edit job keyed by AlbumKey, with AlbumDiction mapping
                                        // new to old; renaming "Holiday" to "Trip" gives {"Trip":
                                        // "Holiday"}.
                                        if (AlbumInfoVM.IsNullAlbum)
                                        {
                                            BuildAlbum buildAlbum = new BuildAlbum(_ipod);
                                            buildAlbum.UpdateAlbumName(AlbumInfoVM.TempKey, AlbumNameViewModel.AlbumName);
                                        }
                                        else
                                        {
                                            AlbumDiction.Clear();
                                            AlbumDiction.Add(AlbumNameViewModel.AlbumName, AlbumInfoVM.AlbumTitle);
                                            AbstractProgress progressImport = new PhotoSync(_ipod, AlbumDiction, AlbumInfoVM.AlbumKey, SyncCtrType.SYNC_CTR_FAST_PHOTO_ALBUM_EDIT);
                                            SyncWaitView SyncWaitView = new SyncWaitView();
                                            SyncWaitViewModel SyncWaitViewModel = new SyncWaitViewModel(progressImport, OperatingType.NewAlbum, _ipod.DeviceInfo.SerialNumber, SyncWaitView);
                                            SyncWaitView.DataContext = SyncWaitViewModel;
                                            SyncWaitView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                            SyncWaitView.ShowDialog();
                                        }                                       
                                    }
                                    else
                                    {
                                        // On the other path, PrDB renames the album's ImageAlbum
                                        // record, but only when both PrDB and that record exist.
                                        if (_ipod.PrDB != null)
                                        {
                                            if (AlbumInfoVM.PhotoAlbumItem != null && AlbumInfoVM.PhotoAlbumItem.AlbumItem != null)
                                            {
                                                ImageAlbum item = AlbumInfoVM.PhotoAlbumItem.AlbumItem;
                                                _ipod.PrDB.RenameAlbum(item, AlbumNameViewModel.AlbumName);
                                            }
                                        }
                                    }
                                    // The tile and its PhotoAlbum take the new title after
                                    // whichever branch ran, without reloading from the device.
                                    AlbumInfoVM.AlbumTitle = AlbumNameViewModel.AlbumName;
                                    if(AlbumInfoVM.PhotoAlbumItem!=null)
                                    { 
                                        AlbumInfoVM.PhotoAlbumItem.Title = AlbumNameViewModel.AlbumName;
                                    }
                                }
                            }
                        }
                        else
                        {
                            string messgage = LanguageResManager.GetResourceValue("album_delete_tips");
                            CommonTools.MessageTips(messgage);
                        }
                    }
                }
                else
                {
                    string MessageStr = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    CommonTools.MessageTips(MessageStr);
                }
            }
        }

        /// <summary>
        /// delete album
        /// </summary>
        void DeleteCommandMethod()
        {
            if (_ipod != null)
            {
                bool IsDeleting = false;
                // Sync path. AlbumList is a lazy query over AlbumCollection, so each Count, First
                // or Where below scans the current tiles again.
                if (_ipod.DeviceInfo.IsAirSync)
                {
                    if (AlbumCollection != null && AlbumCollection.Count > 0)
                    {
                        IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(p => p.IsSelected);
                        if (AlbumList != null && AlbumList.Count() > 0)
                        {
                            string message = "";
                            bool IsDelete = true;
                            // With one selected tile of AlbumKind 2, a tip is shown and the delete
                            // is refused. With several, a tip appears if any has AlbumKind 2, and
                            // the delete is refused only when all do; otherwise synced tiles of
                            // that kind are left out of the delete job below.
                            if (AlbumList.Count() == 1)
                            {
                                if (AlbumList.First().AlbumKind == 2)
                                {
                                    string messgage = LanguageResManager.GetResourceValue("album_delete_tips");
                                    CommonTools.MessageTips(messgage);
                                    IsDelete = false;
                                }
                                message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Album");
                            }
                            else
                            {
                                IEnumerable<AlbumInfoViewModel> TempList = AlbumList.Where(s => s.AlbumKind == 2);
                                if (TempList != null && TempList.Count() > 0)
                                {
                                    string messgage = LanguageResManager.GetResourceValue("album_delete_tips1");
                                    CommonTools.MessageTips(messgage);
                                    if (TempList.Count() == AlbumList.Count())
                                    {
                                        IsDelete = false;
                                    }
                                }
                                message = string.Format(LanguageResManager.GetResourceValue("MSG_COM_Delete_Albums"), AlbumList.Count());
                            }                                                       
                                                       
                            if (IsDelete)
                            {
                                // With several tiles, MSG_COM_Delete_Albums is formatted with the
                                // selection count, for example 3 for three tiles, before the
                                // confirmation is asked.
                                bool iswarn = CommonTools.MessageWarn(message);
                                if (iswarn)
                                {
                                    // Placeholders are removed from the plist by TempKey in one
                                    // BuildAlbum call, and then their tiles leave the grid. For
                                    // each key, only the first tile carrying it is removed.
                                    IEnumerable<AlbumInfoViewModel> NullAlbumList = AlbumList.Where(a => a.IsNullAlbum);
                                    if (NullAlbumList != null && NullAlbumList.Count() > 0)
                                    {
                                        List<string> TempPhotoKey = new List<string>();
                                        foreach (AlbumInfoViewModel itemVm in NullAlbumList)
                                        {
                                            TempPhotoKey.Add(itemVm.TempKey);
                                        }

                                        BuildAlbum buildAlbum = new BuildAlbum(_ipod);
                                        buildAlbum.DeleteNullAlbum(TempPhotoKey);

                                        foreach (string item in TempPhotoKey)
                                        {
                                            IEnumerable<AlbumInfoViewModel> SearchList = AlbumCollection.Where(a => a.TempKey == item);
                                            if (SearchList != null && SearchList.Count() > 0)
                                            {
                                                AlbumCollection.Remove(SearchList.First());
                                            }
                                        }
                                    }

                                    // The remaining synced albums become a map from AlbumKey to
                                    // the Z_key of every photo in each album; for example, album
                                    // 12 with photos 40 and 41 gives {12: [40, 41]}. Add needs
                                    // distinct AlbumKey values among the selected tiles. The map
                                    // then runs as one PhotoSync delete job in a modal wait
                                    // dialog.
                                    IEnumerable<AlbumInfoViewModel> SyncAlbumList = AlbumList.Where(a => !a.IsNullAlbum);
                                    if (SyncAlbumList != null && SyncAlbumList.Count() > 0)
                                    {
                                        Dictionary<int, List<int>> DeleteAlbumPhotoList = new Dictionary<int, List<int>>();

                                        foreach (AlbumInfoViewModel itemVm in SyncAlbumList)
                                        {
                                            if (itemVm.AlbumKind != 2)
                                            {
                                                RemoveAlbumKeyList.Add(itemVm);
                                                List<int> photoList = new List<int>();
                                                if (itemVm.PhotoAlbumItem != null && itemVm.PhotoAlbumItem.AllPhotoList != null)
                                                {
                                                    foreach (var imgItem in itemVm.PhotoAlbumItem.AllPhotoList)
                                                    {
                                                        photoList.Add(imgItem.Z_key);
                                                    }
                                                }
                                                DeleteAlbumPhotoList.Add(itemVm.AlbumKey, photoList);
                                            }
                                        }
                                        if (DeleteAlbumPhotoList != null && DeleteAlbumPhotoList.Count > 0)
                                        {
                                            AbstractProgress progressImport = new PhotoSync(_ipod, DeleteAlbumPhotoList, SyncCtrType.SYNC_CTR_FAST_PHOTO_ALBUM_DELETE);
                                            SyncWaitView SyncWaitView = new SyncWaitView();
                                            SyncWaitViewModel SyncWaitViewModel = new SyncWaitViewModel(progressImport, OperatingType.Delete, _ipod.DeviceInfo.SerialNumber, SyncWaitView);
                                            SyncWaitView.DataContext = SyncWaitViewModel;
                                            SyncWaitView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                            SyncWaitView.ShowDialog();
                                            DeleteAlbumPhotoList.Clear();
                                        }
                                    }
                                    // Set once the user has confirmed, whether or not a job ran,
                                    // so a refresh follows every confirmed delete on this path.
                                    IsDeleting = true;                                   
                                }
                            }                            
                        }
                        else
                        {
                            string MessageStr = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                            CommonTools.MessageTips(MessageStr);
                        }
                    }
                }
                else
                {
                    // On the other path, the deletes run in message_DeletingEvent while a modal
                    // dialog is shown. Without PrDB nothing happens and no refresh follows.
                    if (_ipod.PrDB != null)
                    {
                        IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(p => p.IsSelected);
                        if (AlbumList != null && AlbumList.Count() > 0)
                        {
                            string message = LanguageResManager.GetResourceValue("MSG_COM_Delete_Item");
                            bool isDelete = CommonTools.MessageWarn(message);
                            if (isDelete)
                            {
                                MessageView messageview = new MessageView();
                                messageview.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                string LoadingData = LanguageResManager.GetResourceValue("MSG_DeletingDate");
                                MessageViewModel messagevm = new MessageViewModel(LoadingData);
                                messagevm.IsRefreshDate = true;
                                messagevm.RefreshEvent += new MessageViewModel.RefreshEventHandler(message_DeletingEvent);
                                messageview.DataContext = messagevm;
                                messageview.ShowDialog();
                                IsDeleting = true;
                            }
                        }
                        else
                        {
                            string MessageStr = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                            CommonTools.MessageTips(MessageStr);
                        }
                    }                    
                }

                // A confirmed delete marks the device view for refresh on Back and opens a second
                // loading dialog that reloads the lists.
                if (IsDeleting)
                {
                    IsRefreshDevice = true;
                    RefreshCommandMethod();
                }
            }
        }

        private void message_DeletingEvent(object sender)
        {
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // The selection is read again on this worker thread, from the tiles as they are
                // when the dialog raises the event.
                IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(p => p.IsSelected);
                if (AlbumList != null && AlbumList.Count() > 0)
                {
                    // StartSync and EndSync bracket every PrDB delete in the loop. The lists are
                    // reloaded afterwards with IsReadNewDB false.
                    _ipod.StartSync();
                    foreach (AlbumInfoViewModel item in AlbumList)
                    {
                        PhotoAlbum PhotoAlbum = item.PhotoAlbumItem;
                        if (PhotoAlbum != null && PhotoAlbum.AlbumItem != null)
                        {
                            _ipod.PrDB.DeleteAlbum(PhotoAlbum.AlbumItem);
                        }
                    }
                    _ipod.EndSync();
                    UpdateMenuCount(false);//update album list
                }
                // The dialog is closed after 200 ms, also when no tile was selected, so the
                // ShowDialog call in DeleteCommandMethod returns.
                Thread.Sleep(200);
                CloseMessage(sender);
            }));
            thread.Start();
        }

        /// <summary>
        /// Shared with LoadPhotoDataEvent: DetailsMethod sets both fields before showing the
        /// loading dialog, and the handler reads them to choose the loader.
        /// </summary>
        private PhotosViewModel photosvm = null;
        private PhotoAlbum photoAlbumItem = null;
        public void DetailsMethod(int AlbumKey)
        {
            // The call ends when there is no frame view model, the grid is empty or the key is 0.
            // The first tile with the key is used, and only when its album's AllPhotoList is
            // non-null, flat-file albums included.
            if (_photoFrameVm != null && AlbumCollection != null && AlbumCollection.Count > 0 && AlbumKey != 0)
            {
                PhotosView view = null;
                PhotoViewManager viewManager = PhotoViewManager.CreateInstence();
                IEnumerable<AlbumInfoViewModel> SearchList = AlbumCollection.Where(a => a.AlbumKey == AlbumKey);
                if (SearchList != null && SearchList.Count() > 0)
                {
                    AlbumInfoViewModel AlbumInfoVM = SearchList.First();
                    photoAlbumItem = AlbumInfoVM.PhotoAlbumItem;
                    if (photoAlbumItem != null && photoAlbumItem.AllPhotoList != null)
                    {
                        // Views are cached in PhotoViewManager.PhotosDictionary by AlbumKey. A
                        // cached view is reused with its bottom tips refreshed and no reload, so
                        // photos load only the first time an album opens.
                        if (viewManager.PhotosDictionary.ContainsKey(AlbumKey))
                        {
                            view = viewManager.PhotosDictionary[AlbumKey];
                            PhotosViewModel photosVm = view.DataContext as PhotosViewModel;
                            if (photosVm != null)
                            {
                                photosVm.UpdateBottomTips();
                            }
                            _photoFrameVm.PhotoAlbumControl = view;
                        }
                        else
                        {
                            view = new PhotosView(_ipod);
                            // Flat-file albums give the view their PhotoAlbumImage entries; all
                            // other albums give their Photo list.
                            if (photoAlbumItem.IsFlatFile)
                            {
                                List<ImageAlbumItem> ImageList = photoAlbumItem.PhotoAlbumImage;
                                photosvm = new PhotosViewModel(_ipod, ImageList, photoAlbumItem, this, view);
                            }
                            else
                            {
                                List<Photo> PhotoList = photoAlbumItem.AllPhotoList;
                                photosvm = new PhotosViewModel(_ipod, PhotoList, photoAlbumItem, this, view);
                            }                            
                            view.DataContext = photosvm;
                            // The view is cached and shown before loading starts. The loading
                            // dialog's RefreshEvent then fills it through LoadPhotoDataEvent.
                            viewManager.AddAlbumAndPhotos(AlbumKey, view);
                            _photoFrameVm.PhotoAlbumControl = view;

                            MessageView message = new MessageView(true);
                            message.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            string LoadingData = LanguageResManager.GetResourceValue("MSG_Loading");
                            MessageViewModel messagevm = new MessageViewModel(LoadingData);
                            messagevm.IsRefreshDate = true;
                            messagevm.RefreshEvent += new MessageViewModel.RefreshEventHandler(LoadPhotoDataEvent);
                            message.DataContext = messagevm;
                            message.ShowDialog();
                        }
                    }                    
                }                
            }
        }

        private void LoadPhotoDataEvent(object sender)
        {
            // Flat-file albums load through LoadCDBPhotos and others through LoadPhotos. Both
            // receive the dialog's view model as the sender.
            if (photoAlbumItem.IsFlatFile)
            {
                photosvm.LoadCDBPhotos(sender);
            }
            else
            {
                photosvm.LoadPhotos(sender);
            }
        }

        public void DetailsMethod(int AlbumKey, AlbumInfoViewModel albuminfovm)
        {
            // Opens the tile's album in a new view that is not cached, built with an empty photo
            // list. Nothing is read from the device here.
            if (_photoFrameVm != null)
            {
                PhotosView view = new PhotosView(_ipod);
                PhotoAlbum PhotoAlbum = albuminfovm.PhotoAlbumItem;
                List<Photo> PhotoList = new List<Photo>();
                PhotosViewModel photosvm = new PhotosViewModel(_ipod, PhotoList, PhotoAlbum, this, view);
                photosvm.UpdateBottomTips();
                view.DataContext = photosvm;
                _photoFrameVm.PhotoAlbumControl = view;
            }           
        }

        /// <summary>
        /// Devices support photo transfer ways
        /// </summary>
        /// <param name="pathList"></param>
        public void GetDeviceSupportAlbum(string[] pathList)
        {
            // Imports several folders at once, one album per folder that holds pictures, each
            // keyed by a numeric timestamp and then given the folder's name. Folders without
            // pictures are skipped.
            if (pathList != null && pathList.Count() > 0)
            {
                // pathAblum maps each stamp to that folder's picture paths, and AlbumDiction maps
                // the chosen album name to the same stamp.
                Dictionary<string, List<string>> pathAblum = new Dictionary<string, List<string>>();
                AlbumDiction.Clear();
                foreach (string folder in pathList)
                {
                    List<string> Photopath = CommonTools.GetPictureFile(folder);
                    if (Photopath != null && Photopath.Count > 0)
                    {
                        string FolderName = System.IO.Path.GetFileName(folder);
                        // CheckAlbumExist compares only against existing tiles, not against names
                        // picked earlier in this loop. Of two folders with the same name, only the
                        // last gets that name; the other keeps its stamp.
                        FolderName = CheckAlbumExist(FolderName);
                        string TempFolderName = "";
                        // The stamp is parsed to a long so it can be incremented; a 14-digit value
                        // fits well inside the long range.
                        long FolderTime = long.Parse(DateTime.Now.ToString("yyyyMMddHHssmm"));
                        // The stamp is bumped until unused. A second folder in the same second gets
                        // the stamp plus 1 (…140905 becomes …140906, in the minutes field), a third
                        // plus 2, and so on.
                        while (pathAblum.ContainsKey(FolderTime.ToString()))
                        {
                            FolderTime = FolderTime + 1;
                        }
                        TempFolderName = FolderTime.ToString();
                        // The indexer is used instead of Add, so a repeated name overwrites the
                        // earlier stamp rather than throwing.
                        AlbumDiction[FolderName] = TempFolderName;
                        pathAblum.Add(TempFolderName, Photopath);
                    }
                }
                if (pathAblum != null && pathAblum.Count > 0)
                {
                    // Without a main window nothing is imported, even though the maps are already
                    // built.
                    MainWindow MainWindow = MainWindowManager.CreateInstence().MainWindowObject;
                    if (MainWindow != null)
                    {
                        MainWindow.Activate();
                        if (_ipod.DeviceInfo.IsAirSync)
                        {
                            // On the sync path, placeholders are written first, then one PhotoSync
                            // quick-import job takes the stamp-keyed map. The albums get their
                            // names afterwards from the SetPhotoName handler in the refresh
                            // dialog.
                            ReadSyncPlistGetNullAlbum();
                            AbstractProgress progress = new PhotoSync(_ipod,pathAblum,SyncCtrType.SYNC_CTR_FAST_PHOTO_QUICK_IMPORT);
                            SyncProgressView SyncProgressView = new SyncProgressView();
                            SyncProgressViewModel SyncProgressViewModel = new SyncProgressViewModel(progress, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, SyncProgressView);
                            SyncProgressView.DataContext = SyncProgressViewModel;
                            SyncProgressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            SyncProgressView.ShowDialog();
                        }
                        else
                        {
                            if (_ipod.PrDB != null)
                            {
                                ProgressView ProgressView = new ProgressView();
                                // On the other path, each stamp is turned back into its album name
                                // by a reverse lookup in AlbumDiction, falling back to the stamp
                                // itself. For two "Trip" folders stamped S and S+1, AlbumDiction
                                // holds "Trip" to S+1, so the import gets S+1 as "Trip" and S
                                // under its stamp.
                                PhotoProgress progress = new PhotoImport(_ipod, pathAblum.ToDictionary(p => AlbumDiction.FirstOrDefault(a => a.Value == p.Key).Key ?? p.Key, p => p.Value));
                                ProgressViewModel ProgressViewModel = new ProgressViewModel(progress, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, ProgressView);
                                ProgressView.DataContext = ProgressViewModel;
                                ProgressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                ProgressView.ShowDialog();
                            }
                        }
                        // The name-setting handler replaces the default reload only on the sync
                        // path.
                        RefreshCommandMethod(_ipod.DeviceInfo.IsAirSync ? new MessageViewModel.RefreshEventHandler(messageviewmodel_SetPhotoNameEvent) : null);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the name unchanged when no tile has exactly that title. When an album titled
        /// "Holiday" already exists, the result for "Holiday" is "Holiday_1", or one past the
        /// highest existing "Holiday_N" (for example "Holiday_2" when "Holiday_1" exists).
        /// </summary>
        private string CheckAlbumExist(string AlbumName)
        {
            string TempAlbumName = AlbumName;
            if (AlbumCollection != null && AlbumCollection.Count > 0)
            {
                // Candidates are the exact title and any title that starts with the name plus an
                // underscore. Suffixes are counted only when the exact title exists.
                IEnumerable<AlbumInfoViewModel> AlbumList = AlbumCollection.Where(a => a.AlbumTitle == AlbumName || (a.AlbumTitle != null && a.AlbumTitle.StartsWith(AlbumName + "_")));
                if (AlbumList != null && AlbumList.Any(a => a.AlbumTitle == AlbumName))
                {
                    List<int> AlbumIndex = new List<int>();

                    foreach (AlbumInfoViewModel item in AlbumList)
                    {
                        // The name and every underscore are stripped, and what remains must parse
                        // as an integer. "Holiday_3" gives 3, while "Holiday" leaves an empty
                        // string and "Holiday_Trip" leaves "Trip"; both of those are skipped.
                        string tempIndex = item.AlbumTitle.Replace(AlbumName, "").Replace("_", "");
                        int tempkey;
                        if(!string.IsNullOrEmpty(tempIndex) && int.TryParse(tempIndex, out tempkey))
                        {
                            AlbumIndex.Add(tempkey);
                        }
                    }

                    if (AlbumIndex != null && AlbumIndex.Count > 0)
                    {
                        int Index = AlbumIndex.Max() + 1;
                        TempAlbumName = AlbumName + "_" + Index;
                    }
                    else
                    {
                        TempAlbumName = AlbumName + "_" + 1;
                    }   
                }
            }
            return TempAlbumName;
        }

        private void ReadNewsAlbumList()
        { 
        }

        /// <summary>
        /// Writes every album reported by CheckLastsyncedPlist with WriteAlbumPlist, stamped with
        /// the current time. Each album is stamped at least one second after the previous one, so
        /// albums written in the same second still get distinct real names.
        /// </summary>
        private void ReadSyncPlistGetNullAlbum()
        {
            List<PhotoAlbum> NullAlbumList = new List<PhotoAlbum>();
           
            ReadPlistNullAlbum objReadplist = new ReadPlistNullAlbum(_ipod);
            // CheckLastsyncedPlist fills the list passed in. When it adds nothing, nothing is
            // written.
            objReadplist.CheckLastsyncedPlist(NullAlbumList);
            if(NullAlbumList!=null && NullAlbumList.Count>0)
            {
                BuildAlbum buildAlbum = new BuildAlbum(_ipod);
                // Starting from MinValue makes the first album use the current time. Three albums
                // handled within the same second at time T get T, T plus 1 s and T plus 2 s, and
                // so three distinct 14-digit real names.
                DateTime NextTime = DateTime.MinValue;
                foreach (PhotoAlbum item in NullAlbumList)
                {
                    DateTime dtNow = DateTime.Now;
                    if (dtNow < NextTime)
                    {
                        dtNow = NextTime;
                    }
                    NextTime = dtNow.AddSeconds(1);
                    string AlbumTime = dtNow.ToString("yyyy-MM-dd HH:mm:ss");
                    string AlbumRealName = dtNow.ToString("yyyyMMddHHmmss");
                    buildAlbum.WriteAlbumPlist(item.Title, AlbumRealName, AlbumTime);
                }
            }
        }

        public PhotoFrameViewModel GetPhotoFrameObject()
        {
            if (_photoFrameVm != null)
            {
                return _photoFrameVm;
            }
            return null;
        }

        /// <summary>
        /// Update single album 
        /// </summary>
        /// <param name="photoalbum"></param>
        public void UpdateAlbumInfo(PhotoAlbum photoalbum)
        {
            if (photoalbum != null)
            {
                // ReadSingleCreateAlbum is called with the album first. Only when the album then
                // has photos does its AlbumRealName become its title and the lists reload with
                // IsReadNewDB false.
                _ipod.ReadSingleCreateAlbum(photoalbum);
                if (photoalbum.AllPhotoList != null && photoalbum.AllPhotoList.Count > 0)
                {
                    photoalbum.AlbumRealName = photoalbum.Title;
                    UpdateMenuCount(false);
                }
            }
        }

        private void DeletePhotosRefreshContent()
        {
            // Without _photoAlbumList, no dialog is shown.
            if (_ipod != null && _photoAlbumList != null)
            {                
                MessageView messageview = new MessageView();
                messageview.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                string LoadingData = LanguageResManager.GetResourceValue("MSG_Loading");
                MessageViewModel messagevm = new MessageViewModel(LoadingData);
                messagevm.IsRefreshDate = true;
                messagevm.RefreshEvent += new MessageViewModel.RefreshEventHandler(DeletePhoto_RefreshEvent);
                messageview.DataContext = messagevm;
                messageview.ShowDialog();
            }
        }

        private void DeletePhoto_RefreshEvent(object sender)
        {
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    _ipod.ResetPhotoMaxKeyAndUUID();
                    if (RemoveAlbumKeyList != null && RemoveAlbumKeyList.Count > 0)
                    {
                        UpdateMenuCount(false);
                    }
                    Thread.Sleep(300);
                    CloseMessage(sender);
                }));
            thread.Start();
        }

        private void CloseMessage(object sender)
        {
            // The close runs on the UI thread because most callers are worker threads. The sender
            // must be the MessageViewModel whose dialog is open, and closing that dialog ends its
            // ShowDialog call.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageViewModel messagevm = sender as MessageViewModel;
                messagevm.MessageViewObject.Close();                
            }));
        }

        public void UpdateMenuCount(bool IsReadNewDB)
        {
            // Does nothing without a frame view model. The device read runs on the calling thread,
            // and only the menu and tile reload are sent to the UI thread, with Invoke waiting for
            // them.
            if (_photoFrameVm != null)
            {
                if (_ipod.DeviceInfo.IsAirSync)
                {
                    // On the sync path, the frame's own album list is handed to
                    // RefreshPhotoContent with IsReadNewDB. The menu then reloads, and this view
                    // model takes that same list object, so both share it.
                    _ipod.RefreshPhotoContent(_photoFrameVm._photoAlbumList, "", IsReadNewDB, "");
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        _photoFrameVm.ReLoadMenu(true);
                        _photoAlbumList = _photoFrameVm._photoAlbumList;
                        ReLoadAlbumList();
                    }));
                }
                else
                {
                    // On the other path, a fresh list from the device replaces the list in both
                    // view models. A null or empty result leaves the menu and the tiles unchanged.
                    List<PhotoAlbum> PhotoAlbumList = _ipod.GetPhotoAlbumList();
                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            _photoAlbumList = PhotoAlbumList;
                            _photoFrameVm._photoAlbumList = PhotoAlbumList;
                            _photoFrameVm.ReLoadMenu(true);
                            // ReLoadAlbumList clears the grid again and starts a background
                            // rebuild, so the tiles reappear after this Invoke has returned.
                            AlbumCollection.Clear();
                            ReLoadAlbumList();
                        }));
                    }
                }
            }
        }
    }
}
