/*
 * Drives a WPF list of one album on the connected device, filling PhotoCollection with date header
 * rows, marked by nonzero IsPhotoLineHeigth and IsPhotoLineWidth, and photo rows where both are
 * zero. LoadPhotos builds rows grouped by day from a Photo list on a worker thread. LoadCDBPhotos
 * builds ungrouped rows from the album's AllPhotoList and its artwork. Commands open modal
 * windows, and after an import or delete CreateRefreshWindow shows a waiting MessageView whose
 * RefreshEvent handler reloads the album and then closes it through CloseMessage. The device's
 * IsAirSync flag chooses between sync-based and direct database operations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ImobiePodLib;
using System.Collections.ObjectModel;
using ImobiePodLib.Parsers.Photo;
using SyncPhotoUI.Command;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.InteropServices;
using ImobiePodLib.Parsers.Artwork;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Threading;
using SyncPhotoUI.Utilities;
using ImobiePodLib.Transfer.MediaTrans.PhotoTrans;
using System.Windows.Threading;
using ImobiePodLib.Transfer;
using ImobiePodLib.Transfer.MediaTrans;
using Microsoft.Win32;
using SyncPhotoUI.View;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.View.Windows;
using SyncPhotoUI.View.Window;
using SyncPhotoUI.Animation;
using SyncPhotoUI.PortableDevice;
using ToolsHelper.RegisterInfo;
using SyncPhotoUI.ViewModel.Window;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// Derives from ViewModelBase and raises change notifications through base.OnPropertyChanged
    /// with literal property names, so renaming a bound property means updating its string as well.
    /// State such as _photoAlbum, _photos, DeletePhotosList, AlbumDiction and IsRefreshDevice is
    /// written by one step of the command and refresh flows and read by a later one, often on a
    /// different thread than the one that wrote it.
    /// </summary>
    public class PhotosViewModel : ViewModelBase
    {
        #region DLL
        /// <summary>
        /// Declares a native cdecl export that takes a device identifier string, an array of
        /// strings and that array's count, and returns bool. Strings use the default DllImport
        /// marshalling because no CharSet is given.
        /// </summary>
        [DllImport("CRControl.dll", EntryPoint = "CRControlFiles", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool CRControlFiles(string uuid, string[] DelPhotoArray, int count);
        #endregion

        #region 属性

        /// <summary>
        /// 能加载的结构视图类型
        /// </summary>
        private FrameShowControl _frameShow;

        private ICommand _backCommand;
        private ICommand _refreshCommand;
        private ICommand _importCommand;
        private ICommand _exportCommand;
        private ICommand _deleteCommand;
        private ICommand _testDeleteCommand;
        private ICommand _addToAlbumCommand;
        private ICommand _slideshowCommand;

        /// <summary>
        /// 获取或设置照片集合.
        /// </summary>
        public ObservableCollection<PhotosInfoViewModel> PhotoCollection
        {
            get { return _photoCollection; }
            // Assigning a new collection raises PhotoCollection so bindings move to the new
            // instance. The loaders never assign here: they Clear and Add on the existing instance
            // through the dispatcher.
            set
            {
                _photoCollection = value;
                base.OnPropertyChanged("PhotoCollection");
            }
        }


        /// <summary>
        /// Each read builds a new RelayCommand that ignores its parameter and calls
        /// BackCommandMethod. The other command properties below follow the same pattern, each with
        /// its own private method.
        /// </summary>
        public ICommand BackCommand
        {
            get { return new RelayCommand(p => BackCommandMethod()); }
            set
            {
                _backCommand = value;
            }
        }

        public ICommand RefreshCommand
        {
            // Calls RefreshCommandMethod, which acts only for albums whose TempKey is empty.
            get { return new RelayCommand(p => RefreshCommandMethod()); }
            set
            {
                _refreshCommand = value;
            }
        }

        public ICommand ImportCommand
        {
            // Calls ImportCommandMethod. CheckAlbumButton hides the import button for camera roll,
            // photo stream and Kind 2 albums.
            get { return new RelayCommand(p => ImportCommandMethod()); }
            set
            {
                _importCommand = value;
            }
        }

        public ICommand ExportCommand
        {
            // Calls ExportCommandMethod, which works on every row whose IsSelected is true.
            get { return new RelayCommand(p => ExportCommandMethod()); }
            set
            {
                _exportCommand = value;
            }
        }

        public ICommand DeleteCommand
        {
            // Calls DeleteCommandMethod. Which deletion path runs depends on IsAirSync and on the
            // album type.
            get { return new RelayCommand(p => DeleteCommandMethod()); }
            set
            {
                _deleteCommand = value;
            }
        }

        public ICommand TestDeleteCommand
        {
            get { return new RelayCommand(p => TestDeletePhotoContent()); }
            set
            {
                _testDeleteCommand = value;
            }
        }

        public ICommand AddToAlbumCommand
        {
            // Calls AddToAlbumMethod, which does nothing unless this instance was built with a
            // device view model.
            get { return new RelayCommand(p => AddToAlbumMethod()); }
            set
            {
                _addToAlbumCommand = value;
            }
        }

        public ICommand SlideshowCommand
        {
            // Calls SlideshowMethod, which plays only rows whose Photo type is Image.
            get { return new RelayCommand(p => SlideshowMethod()); }
            set
            {
                _slideshowCommand = value;
            }
        }

        /// <summary>
        /// The Visibility properties start from the field defaults further down. CheckAlbumButton
        /// reassigns them from the album type while the instance is being constructed.
        /// </summary>
        public Visibility ImportVis
        {
            get { return _importVis; }
            set
            {
                _importVis = value;
                base.OnPropertyChanged("ImportVis");
            }
        }

        public Visibility ExportVis
        {
            get { return _exportVis; }
            set
            {
                _exportVis = value;
                base.OnPropertyChanged("ExportVis");
            }
        }

        public Visibility DeleteVis
        {
            get { return _deleteVis; }
            set
            {
                _deleteVis = value;
                base.OnPropertyChanged("DeleteVis");
            }
        }

        /// <summary>
        /// Every constructor sets this to Visible and AlbumControlVis to Collapsed, so a new
        /// instance always shows the photo panel.
        /// </summary>
        public Visibility PhotoControlVis
        {
            get { return _photoControlVis; }
            set
            {
                _photoControlVis = value;
                base.OnPropertyChanged("PhotoControlVis");
            }
        }

        public Visibility AddToAlbumVis
        {
            get { return _addToAlbumVis; }
            set
            {
                _addToAlbumVis = value;
                base.OnPropertyChanged("AddToAlbumVis");
            }
        }

        public Visibility AlbumControlVis
        {
            get { return _albumControlVis; }
            set
            {
                _albumControlVis = value;
                base.OnPropertyChanged("AlbumControlVis");
            }
        }

        /// <summary>
        /// Progress counter written by LoadThumbImage and UpdateIthmbImagePhoto. Each pass resets
        /// it to 0 and then raises it one row at a time.
        /// </summary>
        public int LoadCount
        {
            get { return _loadCount; }
            set
            {
                _loadCount = value;
                base.OnPropertyChanged("LoadCount");
            }
        }

        /// <summary>
        /// Set by ShowAlbumInfo. It holds a localized name for the system album types and the album
        /// Title for ordinary albums.
        /// </summary>
        public string CalbumName
        {
            get { return _calbumName; }
            set
            {
                _calbumName = value;
                base.OnPropertyChanged("CalbumName");
            }
        }

        /// <summary>
        /// Number of photo rows, with headers excluded. StatisticsTipsText sets it from the
        /// collection, and the empty branches of both loaders force it to 0.
        /// </summary>
        public int CalbumCount
        {
            get { return _calbumCount; }
            set
            {
                _calbumCount = value;
                base.OnPropertyChanged("CalbumCount");
            }
        }
        #endregion

        #region 变量
        /// <summary>
        /// Device handle used to read thumbnails, to check DeviceInfo flags and serial number, and
        /// for every transfer. Many methods dereference it without a null check.
        /// </summary>
        public IPod _ipod = null;
        /// <summary>
        /// 传入的照片列表
        /// </summary>
        private List<Photo> _photos = null;
        /// <summary>
        /// 相册里的照片对象列表
        /// </summary>
        private List<ImageAlbumItem> _photoImages = null;

        /// <summary>
        /// 封面图.
        /// </summary>
        private BitmapImage _coverImage = null;
        /// <summary>
        /// 相册对象
        /// </summary>
        public PhotoAlbum _photoAlbum = null;
        /// <summary>
        /// 记录视图返回的设备对象
        /// </summary>
        private DeviceViewModel _deviceVm = null;
        /// <summary>
        /// 记录视图返回的相册对象
        /// </summary>
        private AlbumViewModel _albumVM = null;
        /// <summary>
        /// 是否需要刷新设备上的照片
        /// </summary>
        private bool IsRefreshDevice = false;
       /// <summary>
       /// 记录视图对象
       /// </summary>
        private PhotosView _photosview = null;
        /// <summary>
        /// 是否需要提醒
        /// </summary>
        public  bool IsPlayTips = false;

        /// <summary>
        /// 记录删除的照片
        /// </summary>
        private List<PhotosInfoViewModel> DeletePhotosList = null;
        #endregion


        #region 变量
            /// <summary>
            /// 照片列表.
            /// </summary>
            private ObservableCollection<PhotosInfoViewModel> _photoCollection = new ObservableCollection<PhotosInfoViewModel>();
            /// <summary>
            /// 导入按钮是否可见
            /// </summary>
            private Visibility _importVis = Visibility.Visible;
            /// <summary>
            /// 导出按钮是否可见
            /// </summary>
            private Visibility _exportVis = Visibility.Visible;
            /// <summary>
            /// 删除按钮是否可见
            /// </summary>
            private Visibility _deleteVis = Visibility.Visible;
            /// <summary>
            /// 照片面板
            /// </summary>
            private Visibility _photoControlVis = Visibility.Visible;
            /// <summary>
            /// Starts Collapsed. CheckAlbumButton shows it only for the all-photos album opened
            /// from the device view, and only when another ordinary album exists.
            /// </summary>
            private Visibility _addToAlbumVis = Visibility.Collapsed;
            /// <summary>
            /// 相册面板
            /// </summary>
            private Visibility _albumControlVis = Visibility.Collapsed;
            /// <summary>
            /// 当前加载图片数
            /// </summary>
            private int _loadCount;
            /// <summary>
            /// 相册名称.
            /// </summary>
            private string _calbumName;
            /// <summary>
            /// 相册图片数.
            /// </summary>
            private int _calbumCount;

            /// <summary>
            /// Group number shared by a header and its photo rows. It is incremented before its
            /// first use, so groups start at 1 and 0 never names a group; message_DeletingCrEvent
            /// relies on this when it treats a Find result of 0 as absent. It is not reset between
            /// loads, so numbers keep rising across reloads of the same instance.
            /// </summary>
            private int timegroup = 0;
            /// <summary>
            /// CaptureTimeStr of the group being filled. A photo whose yyyyMMdd string differs from
            /// this value starts a new header.
            /// </summary>
            private string currtime = "";
        #endregion

            /// <summary>
            /// Maps the album name shown to the user to the album's real name. CommonImport fills
            /// it with exactly one entry before a sync add. The import refresh passes it to a
            /// SetPhotoName sync, and the sync-complete handler clears it.
            /// </summary>
            private Dictionary<string, string> AlbumDiction = new Dictionary<string, string>();
        #region 函数
            /// <summary>
            /// 构造方法.传入照片列表
            /// </summary>
            /// <param name="ipod">设备.</param>
            /// <param name="PhotoList">照片列表.</param>
            public PhotosViewModel(IPod iPod, List<Photo> PhotoList, PhotoAlbum photoAlbum, AlbumViewModel albumVM, PhotosView photosview)            {
            // All four constructors follow this sequence. ShowAlbumInfo must run before any row is
            // built, because it loads the cover image that every row uses as its placeholder
            // thumbnail. CheckAlbumButton reads _photoAlbum.Type, so photoAlbum must not be null.
            _ipod = iPod;
            _photoAlbum = photoAlbum;
            _photos = PhotoList;
            _albumVM = albumVM;
            _photosview = photosview;
            // When an album view model is passed, Back swaps the frame back to the album list
            // instead of animating to the device view.
            if (albumVM != null)
            {
                this._frameShow = FrameShowControl.AlbumPhotos;
            }

            PhotoControlVis = Visibility.Visible;
            AlbumControlVis = Visibility.Collapsed;

            if (PhotoCollection == null)
               {
                   PhotoCollection = new ObservableCollection<PhotosInfoViewModel>();
            }

            ShowAlbumInfo();

            CheckAlbumButton(_photoAlbum.Type);
        }

        /// <summary>
            /// 构造方法.传入照片列表
            /// </summary>
            /// <param name="ipod">设备.</param>
            /// <param name="PhotoImageList">照片列表.</param>
        public PhotosViewModel(IPod iPod, List<ImageAlbumItem> PhotoList, PhotoAlbum photoAlbum, AlbumViewModel albumVM, PhotosView photosview)
        {
            // Stores the ImageAlbumItem list in _photoImages, not _photos. LoadPhotos reads only
            // _photos, so for an instance built this way it takes its empty branch until _photos
            // is assigned.
            _ipod = iPod;
            _photoImages = PhotoList;
            _photoAlbum = photoAlbum;
            _albumVM = albumVM;
            _photosview = photosview;

            if (albumVM != null)
            {
                this._frameShow = FrameShowControl.AlbumPhotos;
            }

            PhotoControlVis = Visibility.Visible;
            AlbumControlVis = Visibility.Collapsed;

            if (PhotoCollection == null)
            {
                PhotoCollection = new ObservableCollection<PhotosInfoViewModel>();
            }

            ShowAlbumInfo();

            CheckAlbumButton(_photoAlbum.Type);
         }

        /// <summary>
            /// 构造方法.传入照片列表
            /// </summary>
            /// <param name="ipod">设备.</param>
            /// <param name="PhotoList">照片列表.</param>
            public PhotosViewModel(IPod iPod, List<Photo> PhotoList,PhotoAlbum photoAlbum,DeviceViewModel deviceVm, PhotosView photosview)
            {
            // Device-view overload. _frameShow becomes Photos, and the stored _deviceVm enables
            // the add-to-album checks in CheckAlbumButton and AddToAlbumMethod.
            _ipod = iPod;
            _photoAlbum = photoAlbum;
            _photos = PhotoList;
            _deviceVm = deviceVm;
            _photosview = photosview;

            if (_deviceVm != null)
            {
                this._frameShow = FrameShowControl.Photos;
            }

            PhotoControlVis = Visibility.Visible;
            AlbumControlVis = Visibility.Collapsed;

            if (PhotoCollection == null)
            {
                PhotoCollection = new ObservableCollection<PhotosInfoViewModel>();
            }

            ShowAlbumInfo();

            CheckAlbumButton(_photoAlbum.Type);
        }

        /// <summary>
            /// 构造方法.传入照片列表
            /// </summary>
            /// <param name="ipod">设备.</param>
            /// <param name="PhotoImageList">照片列表.</param>
        public PhotosViewModel(IPod iPod, List<ImageAlbumItem> PhotoList, PhotoAlbum photoAlbum, DeviceViewModel deviceVm, PhotosView photosview)            {
            // Same as the device-view overload above, but with ImageAlbumItem rows. Here the
            // collection check runs before the visibility assignments; neither step depends on the
            // other.
            _ipod = iPod;
            _photoAlbum = photoAlbum;
            _photoImages = PhotoList;
            _deviceVm = deviceVm;
            _photosview = photosview;

            if (_deviceVm != null)
            {
                this._frameShow = FrameShowControl.Photos;
            }

            if (PhotoCollection == null)
            {
                PhotoCollection = new ObservableCollection<PhotosInfoViewModel>();
            }
            PhotoControlVis = Visibility.Visible;
            AlbumControlVis = Visibility.Collapsed;

            ShowAlbumInfo();

            CheckAlbumButton(_photoAlbum.Type);
        }


        /// <summary>
        /// 更新照片专辑以及列表
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="PhotosList"></param>
        public void UpdatePhotoAlbumContent(PhotoAlbum photoAlbum, List<Photo> PhotosList)
        {
            // Only swaps the references. Nothing is reloaded or relabelled here, so the rows
            // change only after a later LoadPhotos call, and CalbumName and the button
            // visibilities keep their current values.
            this._photoAlbum = photoAlbum;
            this._photos = PhotosList;
           
        }

        /// <summary>
        /// 更新照片专辑以及列表
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="PhotosList"></param>
        public void UpdatePhotoAlbumContent(PhotoAlbum photoAlbum, List<ImageAlbumItem> PhotoList)
        {
            // Same as the overload above for the ImageAlbumItem list. The rows are not rebuilt
            // until a loader runs.
            this._photoAlbum = photoAlbum;
            this._photoImages = PhotoList;

        }

        /// <summary>
        /// 显示照片
        /// </summary>
        /// <param name="photo"></param>
        /// <param name="PhotosList"></param>
        private void ShowAlbumInfo()
        {
            // Names come from language resources for the all-photos, camera roll and photo stream
            // types, and from Title for ordinary albums. For any other type, such as the memory
            // folder types, CalbumName keeps its previous value. The cover image below is
            // refreshed even when _photoAlbum is null.
            if (_photoAlbum != null)
            {
                //设置相册名称
                if (_photoAlbum.Type == PhotoAlbumType.AllPhotosType)
                {
                    CalbumName = LanguageResManager.GetResourceValue("AllPhoto_Album_Name");
                }
                else if (_photoAlbum.Type == PhotoAlbumType.CameraRollType)
                {
                    CalbumName = LanguageResManager.GetResourceValue("CameraRoll_Album_Name");
                }
                else if (_photoAlbum.Type == PhotoAlbumType.PhotoStreamType)
                {
                    CalbumName = LanguageResManager.GetResourceValue("PhotoStream_Album_Name");
                }
                else if (_photoAlbum.Type == PhotoAlbumType.OrdinaryAlbumType)
                {
                    CalbumName = _photoAlbum.Title;
                }
            }
            // Cached in _coverImage and assigned as the ThumbPhoto of every new row. It stays
            // there until real thumbnail bytes decode.
            _coverImage = PhotoViewManager.CreateInstence().CoverBitmapImg;
        }

        /// <summary>
        /// 加载照片列表
        /// </summary>
        /// <param name="sender"></param>
        public void LoadPhotos(object sender)
        {
            //清空视图中的照片集合.
            Application.Current.Dispatcher.Invoke(new Action(delegate { PhotoCollection.Clear(); }));

            // Rows are cleared synchronously on the UI thread before either branch, so a reload
            // never appends to old rows. With photos, the rest runs on a new thread. With none,
            // the tip text and count are reset here and the waiting view, if one was passed, is
            // closed at once.
            if (_photos != null && _photos.Count > 0)
            {
                Thread thread = new Thread(delegate()
                {
                     // Free space, photo count and start time are written only to the log; none of
                     // them affects loading.
                     long DeviceFree=  _ipod.DeviceInfo.TotalDataAvailable;
                     LogMessager.WriteInfo("DeviceFree:"+CommonTools.GetFileSizeString(DeviceFree, 2));
                     LogMessager.WriteInfo("Photo Total Count:" + _photos.Count);
                     LogMessager.WriteInfo("Load Photo Time:" + DateTime.Now);
                    // Sorted newest first by the raw CaptureTime, so photos from the same day sit
                    // next to each other. Example: capture days A, A, B with A later than B give
                    // header 1, two photo rows in group 1, header 2, and one photo row in group 2.
                    List<Photo> PhotosList = _photos.OrderByDescending(p => p.CaptureTime).ToList();

                    if (PhotosList != null && PhotosList.Count > 0)
                    {
                        int photokey = 0;
                        int photoIndex = 0;
                        foreach (Photo item in PhotosList)
                        {
                            if (item != null)
                            {
                                // Every photo gets its own row. When a new day starts, a separate
                                // header view model is built from the same Photo and added before
                                // that row.
                                PhotosInfoViewModel photosInfoVm = this.CreatePhotoItems(item);

                                // dt starts as DateTime.Now and keeps that value if the conversion
                                // throws, so a photo with an unreadable timestamp shows today's
                                // date on the header it opens.
                                DateTime dt = DateTime.Now;
                                try
                                {
                                     dt = ImobiePodLib.Parsers.Helpers.GetDateTimeFromTimeStamp2001((uint)item.CaptureTime);
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                                }
                                // CaptureTimeStr is the yyyyMMdd string set by CreatePhotoItems.
                                // It is the grouping key, so groups are calendar days.
                                string currentTime = photosInfoVm.CaptureTimeStr;

                                // The first photo always opens a group, whatever currtime holds.
                                // This also discards any currtime value left from an earlier load.
                                if (photoIndex == 0)
                                {
                                    PhotosInfoViewModel photosTimeVm = this.CreatePhotoItems(item);
                                    // A nonzero line height and width are what every other method
                                    // tests to tell a header from a photo row. 40 and 846 are the
                                    // header's sizes.
                                    photosTimeVm.IsPhotoLineHeigth = 40;
                                    photosTimeVm.IsPhotoLineWidth = 846;
                                    timegroup = timegroup + 1;
                                    photosTimeVm.PhotoGroup = timegroup;
                                    CreateDateShowFormat(dt, photosTimeVm);
                                    this.currtime = currentTime;
                                    // The header cannot be clicked and shows only its date part.
                                    // CreateDateShowFormat filled its day, month/year and weekday
                                    // strings from dt just above.
                                    photosTimeVm.IsEnabledListItem = false;
                                    photosTimeVm.PhotoContentVis = Visibility.Collapsed;
                                    photosTimeVm.PhotoTimeVis = Visibility.Visible;
                                    PhotoCollectionAddMethod(photosTimeVm);
                                    photosInfoVm.PhotoGroup = timegroup;
                                }
                                else
                                {
                                    // Same day as the previous photo, so this row joins the
                                    // current group without a new header.
                                    if (this.currtime == currentTime)
                                    {
                                        photosInfoVm.PhotoGroup = timegroup;
                                        
                                    }
                                    else
                                    {
                                        // Same header construction as the first-photo branch. A
                                        // change to one of these two branches needs the same
                                        // change in the other.
                                        PhotosInfoViewModel photosTimeVm = this.CreatePhotoItems(item);
                                        photosTimeVm.IsPhotoLineHeigth = 40;
                                        photosTimeVm.IsPhotoLineWidth = 846;
                                        timegroup = timegroup + 1;
                                        photosTimeVm.PhotoGroup = timegroup;
                                        CreateDateShowFormat(dt, photosTimeVm);
                                        this.currtime = currentTime;
                                        photosTimeVm.IsEnabledListItem = false;
                                        photosTimeVm.PhotoContentVis = Visibility.Collapsed;
                                        photosTimeVm.PhotoTimeVis = Visibility.Visible;
                                        PhotoCollectionAddMethod(photosTimeVm);
                                        photosInfoVm.PhotoGroup = timegroup;
                                    }
                                }
                               
                                try
                                {
                                    // Thumbnail bytes are read from the device synchronously on
                                    // this worker thread, then decoded on the UI thread by
                                    // VoluationThumPhoto. A failure for one photo is logged, and
                                    // that row keeps the cover placeholder.
                                    Photo PhotoItem = photosInfoVm.PhotoItem;
                                    if (PhotoItem != null)
                                    {
                                        LogMessager.WriteInfo(string.Format("Read {0} Photo Thumb", photoIndex));
                                        PhotoItem.ReadPhotoImage(_ipod);
                                        LogMessager.WriteInfo(string.Format("Read {0} Photo Thumb End", photoIndex));
                                        LogMessager.WriteInfo("Voluation Thum Photo");
                                        VoluationThumPhoto(photosInfoVm, PhotoItem);
                                        LogMessager.WriteInfo("Voluation Thum Photo End");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                                }
                                // With this subscription, selection changes on rows built by
                                // LoadPhotos update their group header's checkbox. Rows built by
                                // LoadCDBPhotos get no such handler.
                                photosInfoVm.PropertyChanged += new PropertyChangedEventHandler(photoItemVm_PropertyChanged);
                                // Each row is added with its own Invoke after its thumbnail has
                                // been set, so the list fills while the loop is still running.
                                PhotoCollectionAddMethod(photosInfoVm);


                                photokey++;
                                photoIndex++;
                            }
                        }
                    }
                    // The statistics and group counts run only after every row has been added,
                    // because both scan the whole collection.
                    System.Diagnostics.Debug.WriteLine("Load Photo Time End:" +DateTime.Now);
                    LogMessager.WriteInfo("Load Photo End Time:" + DateTime.Now);
                     //加载统计信息
                     StatisticsTipsText();
                     //计算每时间段的照片个数
                     ComputeGroupCount();
                    //回收内存
                    try
                    {
                        // Forces a garbage collection, then calls CommonTools.SetWorkingSet with
                        // 1024000, the same value as 4096 * 250 in LoadThumbImage. Any failure
                        // here is only logged.
                        GC.Collect();
                        int cacheSize = 1024000;
                        CommonTools.SetWorkingSet(cacheSize);
                    }
                    catch (Exception ex) 
                    { 
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }

                    // When a refresh flow called this method, sender is the waiting
                    // MessageViewModel, and the view closes after loading. Direct callers pass
                    // null, and nothing is closed.
                    if (sender != null)
                    {
                        CloseMessage(sender);
                    }
                });
                thread.Start();
            }
            else
            {
                // Empty list: the main window's selection tip is cleared on the UI thread, because
                // no rows exist to count.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    MainWindowManager windowManager = MainWindowManager.CreateInstence();
                    MainWindowViewModel mainwindowvm = windowManager.MainWindowVm;
                    if (mainwindowvm != null)
                    {
                        mainwindowvm.TipsText = "";
                    }
                }));

                // This branch never calls StatisticsTipsText, so the album name is applied again
                // and CalbumCount is forced to 0 here.
                ShowAlbumInfo();
                this.CalbumCount = 0;
                if (sender != null)
                {
                    CloseMessage(sender);
                }
            }

        }

        /// <summary>
        ///向照片集合中添加项的方法.
        /// </summary>
        private void PhotoCollectionAddMethod(PhotosInfoViewModel photoItemVm)
        {
            // Dispatcher.Invoke makes the calling thread wait until the UI thread runs the Add at
            // SystemIdle priority, so rows are added only when the dispatcher has no
            // higher-priority work. Any exception is logged and not rethrown, so the caller's loop
            // continues with the next row.
            try
            {
                Action action = delegate
                {
                    //将照片对象添加到集合中
                    Application.Current.Dispatcher.Invoke(new Action(delegate { this.PhotoCollection.Add(photoItemVm); }), DispatcherPriority.SystemIdle, null);
                };
                action();

            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);

            }
        }

        /// <summary>
        /// Fills a header's date strings. The day is zero-padded to two digits, the month is
        /// zero-padded and followed by a slash and the year, and the weekday is the DayOfWeek enum
        /// name. Example: a Friday that is the 7th of month 3 in year Y gives FileTimeDayStr "07",
        /// FileTimeStr "03/Y" and FileWeekStr "Friday". A null photovm is ignored.
        /// </summary>
        private void CreateDateShowFormat(DateTime datetime,PhotosInfoViewModel photovm)
        {
            if (photovm == null)
            {
                return;
            }
            int year = 0;
            int month = 0;
            int day = 0;
            DayOfWeek week = DayOfWeek.Friday;

                 
            try
            {
                year = datetime.Year;
                month = datetime.Month;
                day = datetime.Day;
                week = datetime.DayOfWeek;
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);

            }
            if (day < 10)
            {
                photovm.FileTimeDayStr = "0"+day;
            }
            else
            {
                photovm.FileTimeDayStr = day.ToString();
            }

            if (month < 10)
            {
                photovm.FileTimeStr = "0" + month + "/" + year;
            }
            else
            {
                photovm.FileTimeStr = month + "/" + year;
            }

            photovm.FileWeekStr = week.ToString();
        }

        /// <summary>
        /// Sets each header's ChildGroupCount to the number of photo rows that share its
        /// PhotoGroup. Example: the header of group 2 followed by three photo rows gets 3. The
        /// inner query runs once for every header, so the cost grows with headers times rows. It
        /// reads PhotoCollection from the worker thread of LoadPhotos.
        /// </summary>
        private void ComputeGroupCount()
        {
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            { 
                var groupLists = PhotoCollection.Where(p => p.IsPhotoLineHeigth != 0 && p.IsPhotoLineWidth != 0);
                if (groupLists != null && groupLists.Count() > 0)
                {
                    IEnumerable<PhotosInfoViewModel> tempPhotoCollection;
                    foreach (PhotosInfoViewModel item in groupLists)
                    { 
                        tempPhotoCollection = PhotoCollection.Where(p => p.PhotoGroup == item.PhotoGroup &&p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0);
                        if (tempPhotoCollection != null)
                        {
                            item.ChildGroupCount = tempPhotoCollection.Count();
                        }
                        else
                        {
                            item.ChildGroupCount = 0;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Resets a view model to a placeholder named "isline", with key, size, date and dimensions
        /// of 0, no Photo, an empty export path and the cover thumbnail.
        /// </summary>
        private void SetPhotoInfoVm(PhotosInfoViewModel photovm)
        {
            photovm.PhotosKey = 0;
            photovm.PhotoItem = null;
            photovm.PhotoName = "isline";
            photovm.FileSize = 0;
            photovm.CreateDate = 0;
            photovm.PhotoWidth = 0;
            photovm.PhotoHeigth = 0;
            photovm.ExportPhotoPath = "";
            photovm.ThumbPhoto = this._coverImage;
       
        }
   

        /// <summary>
        /// 创建照片数据
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private PhotosInfoViewModel CreatePhotoItems(Photo item)
        {
            // Maps one Photo to a row without touching the device. Name, size and dates come from
            // the Photo, the thumbnail is the cover placeholder, and the display size is fixed at
            // 98 by 98. PhotosKey is Z_key, the same value the AirSync delete sends for this
            // photo.
            PhotosInfoViewModel photoItemVm = new PhotosInfoViewModel();
            photoItemVm.PhotosKey = item.Z_key;
            photoItemVm.PhotoItem = item;
            photoItemVm.PhotoName = item.Title;
            photoItemVm.FileSize = item.FileSize;
            // If the size formatting or the timestamp conversion throws, the error is logged and
            // CaptureTimeStr is not assigned here, so this photo's grouping key keeps the view
            // model's default.
            try
            {
                photoItemVm.FileSizeStr = CommonTools.GetFileSizeString(item.FileSize, 2);
                DateTime dt = ImobiePodLib.Parsers.Helpers.GetDateTimeFromTimeStamp2001((uint)item.CaptureTime);
                photoItemVm.CaptureTimeStr = dt.ToString("yyyyMMdd");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }

            photoItemVm.CreateDate = item.RecordModDate;
            photoItemVm.CreateDateStr = item.RecordModDateString;
            photoItemVm.PhotoWidth = 98;
            photoItemVm.PhotoHeigth = 98;
            photoItemVm.FileTimeStr = item.CaptureTimeString;
            // ExportPhotoPath is set only when both Directory and Filename are non-empty;
            // otherwise it keeps its default. SlideshowMethod uses this same path as the play
            // path.
            try
            {
                if (!string.IsNullOrEmpty(item.Directory) && !string.IsNullOrEmpty(item.Filename))
                {
                    photoItemVm.ExportPhotoPath = Path.Combine(item.Directory, item.Filename);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
            photoItemVm.ThumbPhoto = this._coverImage;

            //判断是否为视频
            if (item.Type == Photo.PhotoType.Image)
            {
                // Any type other than Image counts as video and shows the video icon.
                // SlideshowMethod skips these rows.
                photoItemVm.IsVideo = false;
            }
            else
            {
                photoItemVm.IsVideo = true;
                photoItemVm.VisibilityVideoIcon = Visibility.Visible;
            }

            return photoItemVm;
        }

      /// <summary>
        /// 更新缩略图列表.
        /// </summary>
        public void UpdatePhotoThumbImge()
        {
            // LoadThumbImage receives a ToList copy, so rows added or removed meanwhile do not
            // disturb its enumeration.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                LoadThumbImage(PhotoCollection.ToList());
            }
        }


        /// <summary>
        /// 加载缩略图
        /// </summary>
        /// <param name="PhotoVmList"></param>
        private void LoadThumbImage(List<PhotosInfoViewModel> PhotoVmList)
        {
            // Rows are split into those whose Photo already holds thumbnail bytes and those that
            // do not. Both lists can contain header rows, because a header shares its photo's
            // Photo object; the size checks in the loops skip them. Rows with a null PhotoItem
            // fall into neither list.
            List<PhotosInfoViewModel> PhotoVmHashImageList = PhotoVmList.FindAll(p => p.PhotoItem != null &&p.PhotoItem.PhotoImageByte!=null&& p.PhotoItem.PhotoImageByte.Length>0);

            List<PhotosInfoViewModel> PhotoVmNullImageList = PhotoVmList.FindAll(p => p.PhotoItem != null && (p.PhotoItem.PhotoImageByte==null||p.PhotoItem.PhotoImageByte.Length==0));
            // loadCount counts only the photo rows handled, across both passes, and is copied into
            // LoadCount after each row so bound progress updates. Example: 3 rows with bytes and 2
            // without end at LoadCount 5.
            int loadCount = 0;
            LoadCount = 0;
            if (PhotoVmHashImageList != null && PhotoVmHashImageList.Count > 0)
            {
                foreach (PhotosInfoViewModel photoItemVm in PhotoVmHashImageList)
                {
                    if (photoItemVm.IsPhotoLineHeigth == 0 && photoItemVm.IsPhotoLineWidth == 0)
                    {
                        Photo photoItem = photoItemVm.PhotoItem;
                        loadCount++;
                        LoadCount = loadCount;

                        VoluationThumPhoto(photoItemVm, photoItem);
                    }
                }
            }

            if (PhotoVmNullImageList != null && PhotoVmNullImageList.Count > 0)
            {
                foreach (PhotosInfoViewModel photoItemVm in PhotoVmNullImageList)
                {
                    Photo photoItem = photoItemVm.PhotoItem;
                    if (photoItemVm.IsPhotoLineHeigth == 0 && photoItemVm.IsPhotoLineWidth == 0)
                    {
                        // Reads from the device only if the bytes are still missing, then decodes
                        // whatever ReadPhotoImage produced. VoluationThumPhoto does nothing if
                        // there are still no bytes.
                        if (photoItem.PhotoImageByte == null || photoItem.PhotoImageByte.Length == 0)
                        {
                            photoItem.ReadPhotoImage(_ipod);
                        }

                        loadCount++;
                        LoadCount = loadCount;

                        VoluationThumPhoto(photoItemVm, photoItem);
                    }
                }
            }


            // Memory is reclaimed after the batch. 4096 * 250 is 1024000, the value LoadPhotos and
            // LoadCDBPhotos pass, but here there is no try/catch around these calls.
            GC.Collect();

            int cacheSize = 4096 * 250;
            CommonTools.SetWorkingSet(cacheSize);
        }


        /// <summary>
        /// 设置缩略图
        /// </summary>
        /// <param name="item"></param>
        /// <param name="photoItem"></param>
        internal static void VoluationThumPhoto(PhotosInfoViewModel item, Photo photoItem)
        {
            // Static, so it can be called without an instance. It returns when there are no bytes
            // or no Application. Otherwise it decodes on the UI thread, and the caller waits until
            // that is done. OnLoad caching reads the whole stream at EndInit, so the bitmap does
            // not keep the MemoryStream. A decode failure is logged, and the row keeps its
            // previous thumbnail.
            if (photoItem.PhotoImageByte != null && photoItem.PhotoImageByte.Length > 0)
            {
                if (Application.Current == null)
                {
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    try
                    {
                        Byte[] bytePhoto = photoItem.PhotoImageByte;
                        BitmapImage bitImg = new BitmapImage();
                        bitImg.BeginInit();
                        bitImg.CacheOption = BitmapCacheOption.OnLoad;
                        bitImg.StreamSource = new MemoryStream(bytePhoto);
                        bitImg.EndInit();
                        item.ThumbPhoto = bitImg;
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }));
            }
        }

        #region 时间分组事件

        /// <summary>
        /// 根据时间段选择照片
        /// </summary>
        /// <param name="GroupNum"></param>
        /// <param name="IsChecked"></param>
        public void SelectTimeAreaPhotos(int GroupNum, bool IsChecked)
        {
            // Checks or clears every photo row of one group and leaves the header alone. If
            // IsSelected raises PropertyChanged, rows built by LoadPhotos then call
            // CheckMainCheckBoxStatus, which sets the header's IsCheckAll again.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                IEnumerable<PhotosInfoViewModel> PhotoVmList = PhotoCollection.Where(p => p.PhotoGroup == GroupNum);
                if (PhotoVmList != null && PhotoVmList.Count() > 0)
                {
                    //赋值给对应的照片框
                    foreach (PhotosInfoViewModel item in PhotoVmList)
                    {
                        if (item.IsPhotoLineHeigth == 0 && item.IsPhotoLineWidth == 0)
                        { 
                            item.IsSelected = IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据时间段选择照片
        /// </summary>
        /// <param name="GroupNum"></param>
        /// <param name="IsChecked"></param>
        public void SelectAllPhotos(bool IsChecked)
        {
            // Photo rows get IsSelected and header rows get IsCheckAll directly, so headers match
            // the new state even for rows that have no change handler.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                if (PhotoCollection != null && PhotoCollection.Count() > 0)
                {
                    //赋值给对应的照片框
                    foreach (PhotosInfoViewModel item in PhotoCollection)
                    {
                        if (item.IsPhotoLineHeigth == 0 && item.IsPhotoLineWidth == 0)
                        { 
                            item.IsSelected = IsChecked;
                        } 
                        else
                        {
                            item.IsCheckAll = IsChecked;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 根据时间段显示或隐藏照片
        /// </summary>
        /// <param name="GroupNum"></param>
        /// <param name="IsChecked"></param>
        public void ShowOrHiedTimeAreaPhotos(int GroupNum, bool IsShow, IEnumerable<PhotosInfoViewModel> PhotoVmList)
        {
            // Photo rows switch IsShowPhoto and their content visibility. Only selected rows also
            // switch PhotoBgVis, so unselected rows keep theirs. Header rows stay visible and only
            // change their style key between photo_openbtn and photo_closebtn.
            foreach (PhotosInfoViewModel item in PhotoVmList)
            {
                if (item.IsPhotoLineHeigth == 0 && item.IsPhotoLineWidth == 0)
                {
                    if (IsShow)
                    {
                        if (item.IsSelected)
                        {
                            item.PhotoBgVis = Visibility.Visible;
                        }
                        item.IsShowPhoto = true;
                        item.PhotoContentVis = Visibility.Visible;
                    }
                    else
                    {
                        if (item.IsSelected)
                        {
                            item.PhotoBgVis = Visibility.Collapsed;
                        }
                        item.IsShowPhoto = false;
                        item.PhotoContentVis = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (IsShow)
                    {
                        item.TimeAreaStyle = "photo_openbtn";
                    }
                    else
                    {
                        item.TimeAreaStyle = "photo_closebtn";
                    }
                }
            }
        }

        /// <summary>
        ///折叠所有时间段
        /// </summary>
        public void HideOrShowAllAreaPhotos(bool IsShow)
        { 
            // Applies the same row rules as ShowOrHiedTimeAreaPhotos to the whole collection, so
            // every group collapses or expands together.
            foreach (PhotosInfoViewModel item in PhotoCollection)
            {
                if (item.IsPhotoLineHeigth == 0 && item.IsPhotoLineWidth == 0)
                {
                    if (IsShow)
                    {
                        if (item.IsSelected)
                        {
                            item.PhotoBgVis = Visibility.Visible;
                        }
                        item.IsShowPhoto = true;
                        item.PhotoContentVis = Visibility.Visible;
                    }
                    else
                    {
                        if (item.IsSelected)
                        {
                            item.PhotoBgVis = Visibility.Collapsed;
                        }
                        item.IsShowPhoto = false;
                        item.PhotoContentVis = Visibility.Collapsed;
                    }
                }
                else
                {
                    if (IsShow)
                    {
                        item.TimeAreaStyle = "photo_openbtn";
                    }
                    else
                    {
                        item.TimeAreaStyle = "photo_closebtn";
                    }
                }
            }
        }

        /// <summary>
        /// 根据组内所有的项是否选择设置头部
        /// </summary>
        /// <param name="GroupNum"></param>
        public void CheckMainCheckBoxStatus(int GroupNum)
        {
            //取得元素所对应的项.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                IEnumerable<PhotosInfoViewModel> PhotoVmList;
                PhotosInfoViewModel PhotoHeadItem = null;
                IEnumerable<PhotosInfoViewModel> currentVmList;
                IEnumerable<PhotosInfoViewModel> selectVmList;
               // Takes every row of the group and uses its first header. IsCheckAll is true only
               // when the number of selected photo rows equals the group size minus one. Example:
               // a header plus 3 photos is 4 rows, so 3 selected gives true and 2 gives false. The
               // count assumes exactly one header per group, which is how LoadPhotos builds
               // groups.
               PhotoVmList = PhotoCollection.Where(p => p.PhotoGroup == GroupNum);
               if (PhotoVmList != null && PhotoVmList.Count() > 0)
               {
                   PhotoHeadItem = null;
                   currentVmList = PhotoVmList.Where(p => p.IsPhotoLineHeigth != 0 && p.IsPhotoLineWidth != 0);
                   if (currentVmList != null && currentVmList.Count() > 0)
                   {
                       PhotoHeadItem = currentVmList.First();
                   }

                   if (PhotoHeadItem != null)
                   {
                       selectVmList = PhotoVmList.Where(p => p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0 && p.IsSelected);
                       if (selectVmList != null && selectVmList.Count() > 0)
                       {
                           if (PhotoVmList.Count() - 1 == selectVmList.Count())
                           {
                               PhotoHeadItem.IsCheckAll = true;
                           }
                           else
                           {
                               PhotoHeadItem.IsCheckAll = false;
                           }
                       }
                       else
                       {
                           PhotoHeadItem.IsCheckAll = false;
                       }
                   }
               }
            }
        }

        /// <summary>
        /// Reacts only to IsSelected changes. A sender that is not a PhotosInfoViewModel is
        /// ignored.
        /// </summary>
        void photoItemVm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                PhotosInfoViewModel item = sender as PhotosInfoViewModel;
                if (item != null)
                {
                    CheckMainCheckBoxStatus(item.PhotoGroup);
                }
            }
        }
        #endregion


        #region 查询图像库加载图像

        /// <summary>
        /// 加载CDB数据.
        /// </summary>
        public void LoadCDBPhotos(object sender)
        {
            //清空数据
            Application.Current.Dispatcher.Invoke(new Action(delegate { PhotoCollection.Clear(); }));

            // Unlike LoadPhotos, this runs on the calling thread, builds no headers or groups, and
            // reads _photoAlbum.AllPhotoList, not _photos or _photoImages. Each row takes its
            // thumbnail from the largest artwork format file if that loads, and otherwise keeps
            // the cover placeholder.
            if (this._photoAlbum.AllPhotoList != null &&this._photoAlbum.AllPhotoList.Count>0)
            {
                int photoIndex = 0;
                foreach (Photo item in this._photoAlbum.AllPhotoList)
                {
                    // item.ImageItem is used for Artwork without a null check, so every Photo in
                    // AllPhotoList must carry an ImageAlbumItem here.
                    ImageAlbumItem imageAlbumitem = item.ImageItem;
                    PhotosInfoViewModel photoItemVm = new PhotosInfoViewModel();
                    // Names are positional ("Photos (0)", "Photos (1)" and so on) and are not
                    // taken from the photo.
                    photoItemVm.PhotoName ="Photos (" + photoIndex + ")";

                    if (imageAlbumitem.Artwork != null)
                    {
                        // PhotosKey is the artwork Id converted with Convert.ToInt32, and size
                        // comes from OriginalImageSize. Without artwork, key and size keep their
                        // defaults.
                        photoItemVm.PhotosKey =Convert.ToInt32(imageAlbumitem.Artwork.Id);
                        photoItemVm.FileSize = imageAlbumitem.Artwork.OriginalImageSize;
                        photoItemVm.FileSizeStr = CommonTools.GetFileSizeString(imageAlbumitem.Artwork.OriginalImageSize,2);
                    }
                    photoItemVm.CreateDate = 0;
                    photoItemVm.CreateDateStr = "";
                    photoItemVm.PhotoWidth = 98;
                    photoItemVm.PhotoHeigth = 98;

                    photoItemVm.PhotoItem = item;

                    // Writes the album title onto the Photo object itself, so every other holder
                    // of that Photo sees the change.
                    item.AlbumTitle = this._photoAlbum.Title;

                    //获取路径
                    photoItemVm.ExportPhotoPath = GetPhotoPath(item.ImageItem, item);

                    //获取大图路径
                    if (imageAlbumitem.Artwork != null && imageAlbumitem.Artwork.SourceFormats != null)
                    {
                        // IpodImage is set only when the artwork has SourceFormats. Rows without
                        // it are skipped by UpdateIthmbImagePhoto.
                        photoItemVm.IpodImage = imageAlbumitem.Artwork;
                    }

                    photoItemVm.ThumbPhoto = this._coverImage;
                    if (photoItemVm.IpodImage != null)
                    {
                        if (photoItemVm.IpodImage.LargestFormat != null)
                        {
                            //大图路径
                            IPodImageFormat largestFormat=  photoItemVm.IpodImage.LargestFormat;
                            if (largestFormat != null)
                            {
                                // The bitmap file is loaded on this thread for every photo that
                                // has a largest format, one after another, before the row is
                                // added.
                                System.Drawing.Bitmap podBitmap=   largestFormat.LoadFromFile();
                                if(podBitmap!=null)
                                {
                                    photoItemVm.ThumbPhoto = ImageHelper.TransFormBitmapSource(podBitmap);
                                }
                            }
                        }
                    }

                    PhotoCollectionAddMethod(photoItemVm);

                    photoIndex++;
                   
                }

                // StatisticsTipsText already marshals its own writes. This outer Invoke also moves
                // the counting onto the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    //加载统计信息
                    StatisticsTipsText(); 
                }));

                try
                {
                    GC.Collect();
                    int cacheSize = 1024000;
                    CommonTools.SetWorkingSet(cacheSize);
                }
                catch (Exception ex) 
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                }


                if (sender != null)
                {
                    CloseMessage(sender);
                }
            }
            else
            {
                //加载统计信息
                MainWindowManager windowManager = MainWindowManager.CreateInstence();
                // With no photos, the tip text is cleared, the name is applied again and the count
                // is forced to 0, as in the empty branch of LoadPhotos.
                MainWindowViewModel mainwindowvm = windowManager.MainWindowVm;
                if (mainwindowvm != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        mainwindowvm.TipsText = "";
                    }));
                }

                ShowAlbumInfo();
                this.CalbumCount = 0;
                if (sender != null)
                {
                    CloseMessage(sender);
                }
            }
        }


      /// <summary>
      /// Picks the first artwork source format whose Width and Height are both 0 and converts its
      /// device file name to a standard path. It then prefixes the Photos folder and copies that
      /// format's Width and Height onto the Photo. Without artwork or a matching format with a file
      /// name, the result is an empty string.
      /// </summary>
      private string GetPhotoPath(ImageAlbumItem albumItem, Photo item)
      {
            string photoPath = "";
          if (albumItem != null)
          {
              if (albumItem.Artwork != null)
              {
                  IEnumerable<IPodImageFormat> format = albumItem.Artwork.SourceFormats.Where(f => f.Width == 0 && f.Height == 0);
                  if (format != null && format.Count() > 0)
                  {
                      IPodImageFormat iformat = format.First();
                      if (iformat != null && !string.IsNullOrEmpty(iformat.FileName))
                      {
                          string tempPath = ImobiePodLib.Parsers.Helpers.iPodPathToStandardPath(iformat.FileName);
                          // NUL characters are removed and backslashes become forward slashes
                          // before the path is joined with the Photos folder.
                          tempPath = tempPath.Replace("\0","");
                          tempPath = tempPath.Replace("\\", "/");
                        photoPath = Path.Combine("Photos", tempPath);
                        item.Width = Convert.ToInt32(iformat.Width);
                        item.Height = Convert.ToInt32(iformat.Height);
                      }
                  }
              }
          }
        return photoPath;
      }

        #endregion

        #region 统计个数

       /// <summary>
       /// Counts photo rows and how many are selected, writes a localized tip using the plural noun
       /// above one, and sets CalbumCount to the photo-row total. Example: 12 photo rows with 3
       /// selected give photo_view_selectlist_tips formatted with 3 plus photo_view_images, and
       /// CalbumCount 12. With none selected the tip is empty. With an empty collection,
       /// CalbumCount is left unchanged.
       /// </summary>
       private void StatisticsTipsText()
      {
            MainWindowManager windowManager = MainWindowManager.CreateInstence();
            MainWindowViewModel mainwindowvm = windowManager.MainWindowVm;
            int photoCount = 0;
          int SelectCount =0;
            if (PhotoCollection != null && PhotoCollection.Count() > 0)
            {
                IEnumerable<PhotosInfoViewModel> currPhotoList = PhotoCollection.Where(p => p.IsPhotoLineWidth==0 && p.IsPhotoLineHeigth == 0);

                photoCount = currPhotoList != null ? currPhotoList.Count() : 0;

              IEnumerable<PhotosInfoViewModel> selectPhotoList =  currPhotoList.Where(p => p.IsSelected==true);
              if (selectPhotoList != null)
              {
                  SelectCount = selectPhotoList.Count();
              }

              if (SelectCount == 0)
              {
                  Application.Current.Dispatcher.Invoke(new Action(delegate
                  {
                      mainwindowvm.TipsText = "";
                  }));
              }
              else
              {
                  if (SelectCount > 1)
                  {
                      Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        mainwindowvm.TipsText = string.Format(LanguageResManager.GetResourceValue("photo_view_selectlist_tips"), SelectCount) + " " + LanguageResManager.GetResourceValue("photo_view_images");
                    }));
                  }
                  else
                  {

                      Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        mainwindowvm.TipsText = string.Format(LanguageResManager.GetResourceValue("photo_view_selectlist_tips"), SelectCount) + " " + LanguageResManager.GetResourceValue("photo_view_image");
                    }));
                  }
              }
                this.CalbumCount = photoCount;
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    mainwindowvm.TipsText = "";
                }));
                }
           
        }
        #endregion

        #region 更新完整图片
        /// <summary>
        /// 更新缩略图
        /// </summary>
        public void UpdateIthmbImagePhoto()
        {
            // Replaces the thumbnails of rows that have artwork with their largest-format bitmap.
            // Files load on the calling thread; only the conversion and assignment run on the UI
            // thread. LoadCount counts rows that have artwork, whether or not a bitmap loads.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                LoadCount = 0;
                int loadCount = 0;
                foreach (PhotosInfoViewModel item in PhotoCollection)
                {
                    if (item.IpodImage != null)
                    {
                        loadCount++;
                        LoadCount = loadCount;
                        if (item.IpodImage.LargestFormat != null)
                        {
                            IPodImageFormat largestFormat = item.IpodImage.LargestFormat;
                            if (largestFormat != null)
                            {
                                System.Drawing.Bitmap PodBitmap = largestFormat.LoadFromFile();
                                if (PodBitmap != null)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(delegate
                                    {
                                        item.ThumbPhoto = ImageHelper.TransFormBitmapSource(PodBitmap);
                                    }));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region 查询提示

        /// <summary>
        /// 显示提示框
        /// </summary>
        private void OpenTipsBorder()
        {

            if (this._photosview != null)
            {
            }
        }

        /// <summary>
        /// 隐藏提示框
        /// </summary>
        private void CloseTipsBorder()
        {
            Thread.Sleep(1000);
            if (this._photosview != null)
            {
            }
        }

        #endregion

        #region 按钮事件

        /// <summary>
      /// 返回
      /// </summary>
        private void BackCommandMethod()
        {

            // The Photos frame, opened from the device view, fades back to the device view.
            // AlbumPhotos swaps the frame content back to the album view. Either way, the tip text
            // is cleared at the end.
            if (this._frameShow == FrameShowControl.Photos)
            {
                ViewProcessAnimation animation = new ViewProcessAnimation();
                animation.StartAnimation(AnimationType.fade, SliderToView.DeviceView, SliderToView.PhotosView);

                //判断是否需要重新加载设备数据
                if (IsRefreshDevice)
                {
                    // After an import or delete has set IsRefreshDevice, the device photo list is
                    // refreshed 2 seconds later by a DispatcherTimer. Its handler stops the timer
                    // on the first tick, so the refresh runs once.
                    DispatcherTimer DelayTimer = new DispatcherTimer();
                    DelayTimer.Tick += new EventHandler(UpdateDeviceContentTick);
                    DelayTimer.Interval = TimeSpan.FromSeconds(2);
                    DelayTimer.Start();
                }
            }
            else if (this._frameShow == FrameShowControl.AlbumPhotos)
            {
                //返回相册列表
                if (_albumVM != null)
                {
                    // GetPhotoFrameObject supplies the frame whose PhotoAlbumControl is set back
                    // to the AlbumView held by PhotoViewManager. Nothing changes if either one is
                    // missing.
                    PhotoFrameViewModel photoframe = _albumVM.GetPhotoFrameObject();
                    PhotoViewManager photoViewManager = PhotoViewManager.CreateInstence();

                    if (photoframe != null && photoViewManager.AlbumView != null)
                    {
                        photoframe.PhotoAlbumControl = photoViewManager.AlbumView;
                    }

                }
            }
            // Clearing TipsText removes this view's selection summary from the main window before
            // it is left.
            MainWindowManager windowManager = MainWindowManager.CreateInstence();
            MainWindowViewModel mainwindowvm = windowManager.MainWindowVm;
            if (mainwindowvm != null)
            {
                mainwindowvm.TipsText = "";
            }


        }

        /// <summary>
        /// 动画加载后的更新设备的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UpdateDeviceContentTick(object sender, EventArgs e)
        {
            // Stopping the timer first makes the 2-second delay fire once. IsRefreshDevice is
            // cleared only if a device view model exists; otherwise it stays set, and the next
            // Back schedules another attempt.
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            PhotoFrameViewModel photoframevm = PhotoViewManager.CreateInstence().PhotoFrameVM;
            if (photoframevm != null)
            {
                if (photoframevm.DeviceVm != null)
                {
                    photoframevm.DeviceVm.RefreshAllPhoto();
                    this.IsRefreshDevice = false;
                }
            }

        }
        /// <summary>
        /// 刷新事件
        /// </summary>
        private void RefreshCommandMethod()
        {
            // Only albums with an empty TempKey are refreshed. The reload runs in
            // RefreshAllPhoto_RefreshEvent once the waiting view raises its RefreshEvent.
            if (_photoAlbum != null)
            {
                if (string.IsNullOrEmpty(_photoAlbum.TempKey))
                {
                    CreateRefreshWindow(RefreshType.All);
                }
            }
        }

        /// <summary>
        /// 导入事件
        /// </summary>
        private void ImportCommandMethod()
        {
            if (_photoAlbum != null)
            {
                if (_ipod != null)
                {
                        string SrcIdentity = _ipod.DeviceInfo.SerialNumber;
                        // If CheckOpenInformationWindow returns true, the import stops here and no
                        // file selection is asked for.
                        bool IsOpenCheck = CommonTools.CheckOpenInformationWindow(SrcIdentity, TransferType.Import);

                    if (!IsOpenCheck)
                    {


                        string[] photoList = null;
                        // When ImportOptionType is "images", the paths come from the "add" key,
                        // and otherwise from the NewAlbumName key. Either way they go into this
                        // album. photoList stays null when the chosen list is empty, and
                        // CommonImport then does nothing.
                        Dictionary<string, List<string>> importImagePathDic = CommonTools.GetImportPhotoPath(false);
                        if (importImagePathDic != null && importImagePathDic.Count() > 0)
                        {
                            string albumName = _photoAlbum.Title;
                            if (CommonTools.ImportOptionType == "images")
                            {
                                if (importImagePathDic["add"] != null && importImagePathDic["add"].Count > 0)
                                {
                                    photoList = importImagePathDic["add"].ToArray();
                                }
                            }
                            else
                            {
                                string newAddName = CommonTools.NewAlbumName;
                                if (importImagePathDic[newAddName] != null && importImagePathDic[newAddName].Count > 0)
                                {
                                    photoList = importImagePathDic[newAddName].ToArray();
                                }
                            }

                            CommonImport(photoList, albumName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 导入操作
        /// </summary>
        /// <param name="photoList"></param>
        /// <param name="albumName"></param>
        public void CommonImport(string[] importImagePath, string albumName)
        {
            // A null or empty path array does nothing. An empty albumName falls back to the album
            // Title.
            if (importImagePath != null && importImagePath.Length > 0)
            {
                if (String.IsNullOrEmpty(albumName))
                {
                    albumName = _photoAlbum.Title;
                }

                // AirSync devices import through PhotoSync in a SyncProgressView. Other devices
                // import through PhotoImport into the album's AlbumItem in a ProgressView. Both
                // windows are modal, and the refresh window opens only after they return.
                if (_ipod.DeviceInfo.IsAirSync)
                {
                    AbstractProgress importSync = null;
                    // With an empty TempKey, photos are synced into the album by its Key.
                    // Otherwise the album is addressed by AlbumRealName; when that is empty it
                    // falls back to TempKey and is stored back on the album. AlbumDiction then
                    // maps the shown name to that real name for the later SetPhotoName step.
                    if (string.IsNullOrEmpty(_photoAlbum.TempKey))
                    {
                        importSync = new PhotoSync(_ipod, importImagePath, _photoAlbum.Key, SyncCtrType.OrdinaryAlbum);
                    }
                    else
                    {
                        // Cleared before the single Add, so a repeated import on this instance
                        // cannot add a duplicate key.
                        AlbumDiction.Clear();
                        string AlbumRealName = _photoAlbum.AlbumRealName;
                        if (!string.IsNullOrEmpty(AlbumRealName))
                        {
                            AlbumDiction.Add(albumName, AlbumRealName);
                        }
                        else
                        {
                            _photoAlbum.AlbumRealName = _photoAlbum.TempKey;
                            AlbumRealName = _photoAlbum.AlbumRealName;
                            AlbumDiction.Add(albumName, AlbumRealName);
                        }
                        importSync = new PhotoSync(_ipod, importImagePath, AlbumRealName, SyncCtrType.OrdinaryAlbumAdd);
                    }
                    SyncProgressView progressView = new SyncProgressView();
                    SyncProgressViewModel progressViewModel = new SyncProgressViewModel(importSync, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, progressView);
                    progressView.DataContext = progressViewModel;
                    progressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                    progressView.ShowDialog();
                    GC.Collect();
                }
                else
                {
                    ProgressView progressView = new ProgressView();
                    PhotoProgress photoImport = new PhotoImport(_ipod, importImagePath, _photoAlbum.AlbumItem);
                    ProgressViewModel progressViewModel = new ProgressViewModel(photoImport, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, progressView);
                    progressView.DataContext = progressViewModel;
                    progressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                    progressView.ShowDialog();
                }
                // Marks the device view for a refresh on Back, then reloads this album through
                // messageviewmodel_RefreshEvent.
                this.IsRefreshDevice = true;
                CreateRefreshWindow(RefreshType.Import);

            }
        }

        /// <summary>
        /// 导出
        /// </summary>
        private void ExportCommandMethod()
        {
            // Exports the Photo of every selected row to a folder the user picks. Nothing happens
            // if the information-window check returns true or the folder dialog returns an empty
            // path. With no selection, a localized message is shown.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                IEnumerable<PhotosInfoViewModel> PhotoVmList = PhotoCollection.Where(p => p.IsSelected);
                if (PhotoVmList != null && PhotoVmList.Count() > 0)
                {
                    string SrcIdentity = _ipod.DeviceInfo.SerialNumber;
                    bool IsOpenCheck = CommonTools.CheckOpenInformationWindow(SrcIdentity, TransferType.Export);
                    if (!IsOpenCheck)
                    {
                        string exportFolderpath = CommonTools.folderDialog();
                        if (!string.IsNullOrEmpty(exportFolderpath))
                        {

                            PhotoProgress photoExport = null;
                            ProgressView progressView = new ProgressView();
                            List<Photo> ExportPhotoList = new List<Photo>();
                            foreach (PhotosInfoViewModel photo in PhotoVmList)
                            {
                                ExportPhotoList.Add(photo.PhotoItem);
                            }

                            // The export runs in a modal ProgressView owned by the main window.
                            // Selection is cleared after that view returns, whatever the outcome.
                            photoExport = new PhotoExport(_ipod, ExportPhotoList, ProgressType.SpecificInterval, exportFolderpath);
                            ProgressViewModel progressViewModel = new ProgressViewModel(photoExport, OperatingType.Export, _ipod.DeviceInfo.SerialNumber, progressView);
                            progressView.DataContext = progressViewModel;
                            progressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            progressView.ShowDialog();
                            CleanCollectionSelectItems();
                        }
                    }
                }
                else
                {
                    string strMessage = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    CommonTools.MessageTips(strMessage);
                }
            }
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        private void DeleteCommandMethod()
        {
            // Asks for confirmation with a singular message or a count-formatted plural one, then
            // runs the information-window check. AirSync devices delete by Z_key through
            // PhotoSync, or by file name through the camera control for the camera roll. Other
            // devices delete from the photo database inside a MessageView.
            if (PhotoCollection != null && PhotoCollection.Count > 0 && _photoAlbum != null)
            {
                //获取选中的照片集合
                IEnumerable<PhotosInfoViewModel> PhotoVmList = PhotoCollection.Where(p => p.IsSelected);
                if (PhotoVmList != null && PhotoVmList.Count() > 0)
                {
                    string DeleteWarningMsg = "";
                    if (PhotoVmList.Count() == 1)
                    {
                         DeleteWarningMsg =LanguageResManager.GetResourceValue("MSG_COM_Delete_Item");
                    }
                    else
                    {
                        DeleteWarningMsg =string.Format( LanguageResManager.GetResourceValue("MSG_COM_Delete_Items"), PhotoVmList.Count());
                    }
                    //弹出警告窗口
                    bool issure = CommonTools.MessageWarn(DeleteWarningMsg);
                    if (issure)
                    {
                        string SrcIdentity = _ipod.DeviceInfo.SerialNumber;
                        bool IsOpenCheck = CommonTools.CheckOpenInformationWindow(SrcIdentity, TransferType.Delete);
                        if (!IsOpenCheck)
                        {
                            if (_ipod.DeviceInfo.IsAirSync)
                            {
                                // DeletePhotosList is kept between calls but emptied here, so it
                                // holds only this delete's photos. DeletePhoto_RefreshEvent reads
                                // it to decide whether to reload.
                                if (DeletePhotosList == null)
                                {
                                    DeletePhotosList = new List<PhotosInfoViewModel>();
                                }
                                DeletePhotosList.Clear();
                                List<int> KeyList = new List<int>();
                                // When the software needs registration and is not registered, at
                                // most DeleteNum selected rows are taken. Example: DeleteNum 5
                                // with 8 selected keeps the first 5 in collection order. index
                                // also advances for rows without a Photo, so such rows still use
                                // up one of the 5 places.
                                SoftwareInfo info = SoftwareInfo.getInstence();
                                ///如果需要提醒
                                if (info.IsNeedRegister && !info.IsRegister)
                                {
                                    if (PhotoVmList.Count()> info.DeleteNum)
                                    {
                                        int index = 0;
                                        foreach (PhotosInfoViewModel item in PhotoVmList)
                                        {
                                            PhotosInfoViewModel viewItem = item;
                                            if (index == info.DeleteNum)
                                            {
                                                break;
                                            }
                                            if (viewItem.PhotoItem != null)
                                            {
                                           DeletePhotosList.Add(viewItem);
                                           KeyList.Add(viewItem.PhotoItem.Z_key);
                                            }
                                            index++;
                                        }
                                    }
                                    else
                                    {
                                        foreach (PhotosInfoViewModel item in PhotoVmList)
                                        {
                                            PhotosInfoViewModel viewItem = item;
                                            if (viewItem.PhotoItem != null)
                                            {
                                        DeletePhotosList.Add(viewItem);
                                        KeyList.Add(viewItem.PhotoItem.Z_key);
                                            }
                                    }
                                    }
                                }
                                else
                                {
                                    // With no registration limit, every selected row that has a
                                    // Photo is queued.
                                    foreach (PhotosInfoViewModel item in PhotoVmList)
                                    {
                                        PhotosInfoViewModel viewItem = item;
                                        if (viewItem.PhotoItem != null)
                                        {
                                    DeletePhotosList.Add(viewItem);
                                    KeyList.Add(viewItem.PhotoItem.Z_key);
                                        }
                                }
                                }

                                //源为cameraroll 的删除方式
                                if (_photoAlbum.Type == PhotoAlbumType.CameraRollType)
                                {
                                    // The camera roll path does not use KeyList.
                                    // message_DeletingCrEvent works from DeletePhotosList by file
                                    // name and removes the rows itself; no refresh window is
                                    // opened.
                                    DeleteCameraRollPhoto();
                                }
                                else
                                {
                                    // Other albums on AirSync devices: PhotoSync deletes the keys
                                    // from this album's Key inside a modal SyncWaitView, then the
                                    // Delete refresh reloads the album.
                                    AbstractProgress importSync = new PhotoSync(_ipod, KeyList, SyncCtrType.OrdinaryAlbumDelete, _photoAlbum.Key);
                                    SyncWaitView progressView = new SyncWaitView();
                                    SyncWaitViewModel progressViewModel = new SyncWaitViewModel(importSync, OperatingType.Delete, _ipod.DeviceInfo.SerialNumber, progressView);
                                    progressView.DataContext = progressViewModel;
                                    progressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                    progressView.ShowDialog();

                                    KeyList.Clear();
                                    this.IsRefreshDevice = true;
                                    CreateRefreshWindow(RefreshType.Delete);
                                }

                            }
                            else
                            {
                                // Non-AirSync: the MessageView raises RefreshEvent into
                                // message_DeletingEvent, which deletes the selected rows from the
                                // database. After it closes, the Delete refresh reloads the album
                                // from the device.
                                MessageView messageView = new MessageView();
                                messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                string strMessage = LanguageResManager.GetResourceValue("MSG_DeletingDate");
                                MessageViewModel messageviewmodel = new MessageViewModel(strMessage);
                                messageviewmodel.IsRefreshDate = true;
                                messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(message_DeletingEvent);
                                messageView.DataContext = messageviewmodel;
                                messageView.ShowDialog();
                                //设置设备为刷新
                                this.IsRefreshDevice = true;
                                CreateRefreshWindow(RefreshType.Delete);
                            }
                        }
                    }
                }
                else
                {
                    string strMessage = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    CommonTools.MessageTips(strMessage);
                }
            }
        }

        /// <summary>
        /// 删除cameraroll
        /// </summary>
        private void DeleteCameraRollPhoto()
        {
            // Checks the shared DeviceCameraControl's EnumResult. A registration failure or no
            // device shows a fixed English message. Only Success opens the deleting MessageView;
            // any other result does nothing.
            DeviceCameraControl cameraControl = DeviceCameraControl.CreateInstence();
            if (cameraControl.EnumResult == EnumDevice.RegSvrError)
            {
                string strError = "Register Com component failed, Contact us!";
                CommonTools.MessageTips(strError);
            }
            else if (cameraControl.EnumResult == EnumDevice.NoDevices)
            {
                CommonTools.MessageTips("Please disconnect the device, connection device!");
            }
            else if (cameraControl.EnumResult == EnumDevice.Success)
            {
                MessageView messageView = new MessageView();
                messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                string strMessage = LanguageResManager.GetResourceValue("MSG_DeletingDate");
                MessageViewModel messageviewmodel = new MessageViewModel(strMessage);
                messageviewmodel.IsRefreshDate = true;
                messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(message_DeletingCrEvent);
                messageView.DataContext = messageviewmodel;
                messageView.ShowDialog();
            }
        }

        private void message_DeletingCrEvent(object sender)
        {
            // Runs on a new thread, and each branch ends by closing the waiting view passed as
            // sender. Only rows whose Photo has a non-empty Filename are sent. DelFilenameList and
            // videoinfovmList stay index-aligned, so trimming both from the end keeps each name
            // paired with its row.
            Thread thread = new Thread(delegate()
            {
                if (this.DeletePhotosList != null && this.DeletePhotosList.Count > 0)
                {
                  SoftwareInfo info = SoftwareInfo.getInstence();
                    List<string> DelFilenameList = new List<string>();
                    List<PhotosInfoViewModel> videoinfovmList = new List<PhotosInfoViewModel>();
                        foreach (PhotosInfoViewModel item in this.DeletePhotosList)
                        {
                            string Filename = (item.PhotoItem != null)?item.PhotoItem.Filename:"";
                            if(!string.IsNullOrEmpty(Filename))
                            {
                                DelFilenameList.Add(Filename);
                                videoinfovmList.Add(item);
                            }
                        }

                        if (DelFilenameList.Count > 0)
                        {
                            string uuid = this._ipod.DeviceInfo.SerialNumber;


                            // The registration cap is applied again here, on file names, after the
                            // information window has been shown on the UI thread. Example: 7 names
                            // with DeleteNum 5 give num 2, which removes the last two names and
                            // their rows.
                            if (info.IsNeedRegister && !info.IsRegister)
                            {
                                if (DelFilenameList.Count > info.DeleteNum)
                                {
                                    DialogInformationWindow(uuid, TransTypeEnum.Delete);

                                    int num = DelFilenameList.Count - info.DeleteNum;
                                    for (int i = 0; i < num; i++)
                                    {
                                        DelFilenameList.RemoveAt(DelFilenameList.Count -1);
                                        videoinfovmList.RemoveAt(videoinfovmList.Count - 1);
                                    }
                                }
                            }

                            string[] delList = DelFilenameList.ToArray();
                            string ipodID = _ipod.DeviceInfo.SerialNumber;
                            DeviceCameraControl cameraControl = DeviceCameraControl.CreateInstence();

                            bool IsRetryDelete = false;
                            // ExtractCurrentDevice must succeed before anything is deleted. The
                            // list that DeleteDevicesPicture returns is treated below as the names
                            // that were removed, and progress is reported through the
                            // MessageViewModel.
                            if (cameraControl.ExtractCurrentDevice(_ipod))
                            {
                                MessageViewModel messageviewmodel = sender as MessageViewModel;
                                List<string> deleteCamerList = cameraControl.DeleteDevicesPicture(delList, messageviewmodel);
                            if (deleteCamerList != null && deleteCamerList.Count > 0)
                            {
                                if (info.IsNeedRegister && !info.IsRegister)
                                {
                                    DeviceRegInfo devInfo = DeviceRegInfo.getInstence();
                                    // For unregistered copies, the number deleted this time is
                                    // written under the device serial.
                                    devInfo.WriteIniDeleteNumByKey(uuid, deleteCamerList.Count);
                                }

                                //删除内存
                                if (this.PhotoCollection != null && this.PhotoCollection.Count > 0)
                                {
                                    List<int> deleterows = new List<int>();
                                    string lastItem = "";
                                    foreach (PhotosInfoViewModel pvmitem in videoinfovmList)
                                    {
                                        if (pvmitem.PhotoItem != null)
                                        {
                                            // A row is removed only if its Photo's Filename
                                            // appears in the returned list.
                                            lastItem = deleteCamerList.Find(p => p == pvmitem.PhotoItem.Filename);
                                        }
                                        if(!string.IsNullOrEmpty(lastItem))
                                        {

                                            int DeleteGroup = 0;
                                        PhotosInfoViewModel DeleteItem = pvmitem;
                                            // deleterows records each affected group once.
                                            // List<int>.Find returns 0 when nothing matches, which
                                            // works because group numbers start at 1.
                                            DeleteGroup = deleterows.Find(p=>p==DeleteItem.PhotoGroup);
                                            if(DeleteGroup==0)
                                            {
                                                deleterows.Add(DeleteItem.PhotoGroup);
                                            }
                                        // The index is taken on this worker thread and used inside
                                        // the UI-thread delegate. The group header's
                                        // ChildGroupCount drops by one for each photo removed.
                                        var indexs = this.PhotoCollection.IndexOf(DeleteItem);
                                        Application.Current.Dispatcher.Invoke(new Action(delegate
                                        {
                                            this.PhotoCollection.RemoveAt(indexs);
                                            PhotosInfoViewModel itemtime =  this.PhotoCollection.First(p => p.PhotoGroup == DeleteItem.PhotoGroup && p.PhotoTimeVis == Visibility.Visible);
                                                    if (itemtime != null)
                                                    {
                                                        itemtime.ChildGroupCount = itemtime.ChildGroupCount - 1;
                                                    }
                                        }));
                                    }
                                }
                                        if (deleterows.Count > 0)
                                        {
                                            foreach (int GroupNum in deleterows)
                                        {

                                            // A group whose only remaining row is its header loses
                                            // the header too. The query is deferred, so First
                                            // inside the UI delegate evaluates it against the
                                            // collection at that moment.
                                            var PhotosInfovmList = PhotoCollection.Where(p => p.PhotoGroup == GroupNum);

                                            if (PhotosInfovmList != null && PhotosInfovmList.Count() == 1)
                                                {
                                                    Application.Current.Dispatcher.Invoke(new Action(delegate
                                                    {
                                                        PhotosInfoViewModel PhotosInfovm = PhotosInfovmList.First();
                                                        int index = this.PhotoCollection.IndexOf(PhotosInfovm);
                                                        this.PhotoCollection.RemoveAt(index);
                                                    }));
                                                }
                                            }
                                        }
                                        deleterows.Clear();
                                }

                                this.DeletePhotosList.Clear();
                                videoinfovmList.Clear();


                                // If fewer names came back than were sent, this counts as a
                                // failure: the list is cleared, the view closes and a localized
                                // delete-error message appears. Rows already removed stay removed.
                                if (deleteCamerList.Count != delList.Count())
                                {
                                    IsRetryDelete = true;
                                }
                                else
                                {
                                    CloseMessage(sender);
                                }
                            }
                            else
                            {
                                IsRetryDelete = true;
                            }
                            }
                            else
                            {
                                IsRetryDelete = true;
                                LogMessager.WriteInfo(string.Format("Load Device Failed.UUID:{0}", ipodID));
                            }

                            if (IsRetryDelete)
                            {
                                this.DeletePhotosList.Clear();

                                CloseMessage(sender);
                                string loadTips = LanguageResManager.GetResourceValue("MSG_COM_Delete_Error");
                                Application.Current.Dispatcher.Invoke(new Action(delegate
                                {
                                    CommonTools.MessageTips(loadTips);
                                }));
                            }
                        }
                        else
                        {
                            LogMessager.WriteInfo("Delete CameraRoll Photos Is Null.");
                            CloseMessage(sender);
                        }
                    }
                else
                {
                    LogMessager.WriteInfo("Delete CameraRoll Photos Is Null.");
                    CloseMessage(sender);
                }
                });

           
            thread.Start();
            }

        private void DialogInformationWindow(string SrcIdentity, TransTypeEnum TransType)
        {

            // Shows the modal information window on the UI thread only when the program's AppType
            // is not Normal. The worker thread that calls this waits until that window closes.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                SoftwareInfo info = SoftwareInfo.getInstence();

                if (info.ProgramBaseInfo.AppType != ProgramType.Normal)
             {
                InformationWindow InfoWindow = new InformationWindow();
                InfoWindow.Owner = (System.Windows.Window)MainWindowManager.CreateInstence().MainWindowObject;
                InformationViewModel TransferInfovm = new InformationViewModel(InfoWindow, InformationType.harass, TransferType.Delete, SrcIdentity);
                InfoWindow.DataContext = TransferInfovm;
                InfoWindow.ShowDialog();
             }
            }));
        }


        /// <summary>
        /// 正式删除
        /// </summary>
       
        private void message_DeletingEvent(object sender)
        {
            // Non-AirSync delete on a new thread. The selected rows' ImageAlbumItems go to
            // PrDB.DeletePhotos in one call with the album's ImageAlbum. The rows are then removed
            // from PhotoCollection and from the album's PhotoAlbumImage on the UI thread, and the
            // view closes after a 200 ms pause.
            Thread thread = new Thread(delegate()
            {
                IEnumerable<PhotosInfoViewModel> PhotoVmList = PhotoCollection.Where(p => p.IsSelected);
                if (PhotoVmList != null && PhotoVmList.Count() > 0)
                {
                    ImageAlbum albuminfo = _photoAlbum.AlbumItem;

                    List<ImageAlbumItem> albumitemList = new List<ImageAlbumItem>();
                    List<PhotosInfoViewModel> RemoveImageList = new List<PhotosInfoViewModel>();

                    foreach (PhotosInfoViewModel viewItem in PhotoVmList)
                    {
                        if (viewItem.PhotoItem != null)
                        {
                            albumitemList.Add(viewItem.PhotoItem.ImageItem);
                            RemoveImageList.Add(viewItem);
                        }
                    }

                    if (albuminfo != null && albumitemList != null && albumitemList.Count > 0)
                    {
                        _ipod.PrDB.DeletePhotos(albumitemList, albuminfo);
                    }

                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        foreach (PhotosInfoViewModel viewItem in RemoveImageList)
                        {
                            PhotoCollection.Remove(viewItem);
                            if (viewItem.PhotoItem != null)
                            {
                                this._photoAlbum.PhotoAlbumImage.Remove(viewItem.PhotoItem.ImageItem);
                            }
                        }
                        albumitemList.Clear();
                        RemoveImageList.Clear();
                    }));
                }

                Thread.Sleep(200);
                CloseMessage(sender);
            });
            thread.Start();
        }

        /// <summary>
        /// 添加到相册
        /// </summary>
        private void AddToAlbumMethod()
        {
            // Works only when opened from the device view, because the candidates come from
            // _deviceVm._photoAlbumList. Candidates are ordinary albums whose Kind is not 2 and
            // whose AllPhotoList is non-empty, excluding this album by Key. Nothing is added
            // unless the picker leaves a SelectAlbumVm.
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                IEnumerable<PhotosInfoViewModel> SelectPhotosVMList = PhotoCollection.Where(p => p.IsSelected);
                if (SelectPhotosVMList != null && SelectPhotosVMList.Count() > 0)
                {
                    if (_deviceVm != null)
                    {
                        if (_deviceVm._photoAlbumList != null)
                        {

                            if (this._photoAlbum != null)
                            {
                                //添加限制条件
                                List<PhotoAlbum> albumList=   this._deviceVm._photoAlbumList.FindAll(a => a.Type == PhotoAlbumType.OrdinaryAlbumType &&a.Kind !=2 && a.AllPhotoList!=null &&a.AllPhotoList.Count>0);
                                if (albumList != null)
                                {
                                    List<PhotoAlbum> TempalbumList = albumList.FindAll(a => a.Key != this._photoAlbum.Key);
                                    SelectAlbumView messageView = new SelectAlbumView();
                                    SelectAlbumViewModel messageviewmodel = new SelectAlbumViewModel(this._ipod, TempalbumList, messageView);
                                    messageView.DataContext = messageviewmodel;
                                    messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                    messageView.ShowDialog();
                                    if (messageviewmodel.SelectAlbumVm != null)
                                    {
                                        this.AddPhotoToAlbum(SelectPhotosVMList, messageviewmodel.SelectAlbumVm);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    string strMessage = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    CommonTools.MessageTips(strMessage);
                }


            }
        }

        /// <summary>
        /// Target albums of Kind 2 go through PhotoShare in a WaitView. Any other target goes
        /// through PhotoSync with the Photo list in a SyncProgressView, which is labelled as an
        /// import.
        /// </summary>
        private void AddPhotoToAlbum(IEnumerable<PhotosInfoViewModel> SelectPhotosVMList, AddToAlbumViewModel SelectAlbumVm)
        {
            List<Photo> photoList = new List<Photo>();
            foreach (PhotosInfoViewModel item in SelectPhotosVMList)
            {
                photoList.Add(item.PhotoItem);
            }

            if (SelectAlbumVm.PhotoAlbum.Kind == 2)
            {
                PhotoProgress photoshare = new PhotoShare(_ipod,photoList, SelectAlbumVm.PhotoAlbum);
                WaitView messageView = new WaitView();
                WaitViewModel messageviewmodel = new WaitViewModel(photoshare, _ipod.DeviceInfo.SerialNumber, messageView);
                messageView.DataContext = messageviewmodel;
                messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                messageView.ShowDialog();
            }
            else
            {
                AbstractProgress importSync = new PhotoSync(_ipod, photoList, SelectAlbumVm.PhotoAlbum);
                SyncProgressView progressView = new SyncProgressView();
                SyncProgressViewModel progressViewModel = new SyncProgressViewModel(importSync, OperatingType.Import, _ipod.DeviceInfo.SerialNumber, progressView);
                progressView.DataContext = progressViewModel;
                progressView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                progressView.ShowDialog();
            }
        }

        /// <summary>
        /// 幻灯片
        /// </summary>
        private void SlideshowMethod()
        {
            // Uses only image photo rows, skipping headers and videos, and starts at the first
            // selected row, wrapping around. Example: five image rows with the first selection at
            // position 3 play in the order 3, 4, 0, 1, 2. With none selected, index stays 0 and
            // the rows play in list order.
            IEnumerable<PhotosInfoViewModel> vmList = PhotoCollection.Where(p => p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0 && p.PhotoItem.Type==Photo.PhotoType.Image);
            if (vmList != null &&vmList.Count()>0)
            {
                List<PhotosInfoViewModel> vmChangeList =vmList.ToList();

                List<PlayPhotoModel> playModelList = new List<PlayPhotoModel>();

                IEnumerable<PhotosInfoViewModel> selectPhotoList =vmChangeList.Where(p => p.IsSelected == true);
                int index = 0;
                if (selectPhotoList != null&&selectPhotoList.Count()>0)
                {
                   PhotosInfoViewModel currentItem = selectPhotoList.First();
                    index =vmChangeList.IndexOf(currentItem);
                }


                for (int i = index;i<vmChangeList.Count();i++)
                {
                    if (vmChangeList[i].PhotoItem.Type == Photo.PhotoType.Image)
                    {
                        PlayPhotoModel model = new PlayPhotoModel();
                        // Each slide takes ExportPhotoPath as its play path, plus width, height
                        // and both orientation values from its Photo.
                        model.PlayPath = vmChangeList[i].ExportPhotoPath;
                        if (vmChangeList[i].PhotoItem != null)
                        {
                            model.PhotoWidth = vmChangeList[i].PhotoItem.Width;
                            model.PhotoHeigth = vmChangeList[i].PhotoItem.Height;
                            model.PhotoOrientation = vmChangeList[i].PhotoItem.getOrientationValue();
                            model.RotationOrientation = vmChangeList[i].PhotoItem.RotationOrientation;
                        }
                        playModelList.Add(model);
                    }
                }

                if (index > 0)
                {
                    for (int i = 0; i < index; i++)
                    {
                        if (vmChangeList[i].PhotoItem.Type == Photo.PhotoType.Image)
                        {
                            PlayPhotoModel model = new PlayPhotoModel();
                            model.PlayPath = vmChangeList[i].ExportPhotoPath;
                            if (vmChangeList[i].PhotoItem != null)
                            {
                                model.PhotoWidth = vmChangeList[i].PhotoItem.Width;
                                model.PhotoHeigth = vmChangeList[i].PhotoItem.Height;
                                model.PhotoOrientation = vmChangeList[i].PhotoItem.getOrientationValue();
                                model.RotationOrientation = vmChangeList[i].PhotoItem.RotationOrientation;
                            }
                            playModelList.Add(model);
                        }
                    }
                }

                // The player opens as a modal window and receives the device together with the
                // slide list.
                if (playModelList != null && playModelList.Count > 0)
                {
                    PlayPhotos playPhotos = new PlayPhotos(playModelList,_ipod);
                    playPhotos.ShowDialog();
                }
            }
        }

        private void TestDeletePhotoContent()
        {
        }

        private void CleanCollectionSelectItems()
        {
            // Clears IsSelected on every selected row and then calls UnselectAll on the view's
            // ImageListView, so both the view-model flags and the ListView selection end empty.
            IEnumerable<PhotosInfoViewModel> PhotoVmList;
            if(PhotoCollection!=null&&PhotoCollection.Count>0)
            {
                PhotoVmList =PhotoCollection.Where(p => p.IsSelected);
                if (PhotoVmList!=null&&PhotoVmList.Count() > 0)
                {
                    foreach (PhotosInfoViewModel item in PhotoVmList)
                    {
                        item.IsSelected =false;
                    }
                }
            }

            if (this._photosview != null)
            {
                System.Collections.IList selectionItems = this._photosview.ImageListView.SelectedItems;
                if (selectionItems != null && selectionItems.Count > 0)
                {
                    this._photosview.ImageListView.UnselectAll();
                }
            }
          
        }

        #endregion
        
        #region 刷新处理

        /// <summary>
        /// 创建一个等待窗口.
        /// </summary> 
        private void CreateRefreshWindow(RefreshType refreshType)
        {
            //创建等待窗口.
            if (_ipod != null && this._photoAlbum != null)
            {
                // Needs both the device and the album; otherwise no window opens. The handler
                // chosen by refreshType does the reload and closes the view by passing the
                // MessageViewModel it receives as sender to CloseMessage. ShowDialog runs inside
                // Dispatcher.Invoke, so it executes on the UI thread.
                MessageView messageView = new MessageView(true);
                messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                string strMessage = LanguageResManager.GetResourceValue("MSG_Loading");
                MessageViewModel messageviewmodel = new MessageViewModel(strMessage);
                messageviewmodel.IsRefreshDate = true;
            switch (refreshType)
            {
                case RefreshType.Import:
                    messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(messageviewmodel_RefreshEvent);
                    break;
                case RefreshType.Delete:
                    messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(DeletePhoto_RefreshEvent);
                    break;
                case RefreshType.All:
                    messageviewmodel.RefreshEvent += new MessageViewModel.RefreshEventHandler(RefreshAllPhoto_RefreshEvent);
                    break;
            }
                messageView.DataContext = messageviewmodel;
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    messageView.ShowDialog();
                }));
            }
        }



        /// <summary>
        /// Import refresh, run on a new thread. On AirSync with an empty TempKey, RefreshMenuInfo
        /// reloads, ending in LoadPhotos closing the view. On AirSync with a TempKey, the album is
        /// renamed through a SetPhotoName sync, and messageviewmodel_SyncUpdateCompleteEvent
        /// finishes. Other devices reload the album list on the UI thread.
        /// </summary>
        void messageviewmodel_RefreshEvent(object sender)
        {
            Thread thread = new Thread(delegate()
            {
                #region 操作
                bool IsCloseMessage = true;
                if (this._photoAlbum != null && this._ipod != null)
                {
                    //判断是否为新同步方式
                    if (this._ipod.DeviceInfo.IsAirSync)
                    {
                        if (string.IsNullOrEmpty(_photoAlbum.TempKey))
                        {
                            // Setting IsCloseMessage to false leaves closing the view to the flow
                            // called next.
                            IsCloseMessage = false;
                            RefreshMenuInfo(true, sender);
                        }
                        else
                        {
                            // If either name is missing, nothing is renamed; IsCloseMessage stays
                            // true, and the view closes after 300 ms.
                            if (!string.IsNullOrEmpty(_photoAlbum.AlbumRealName) && !string.IsNullOrEmpty(_photoAlbum.Title))
                            {
                                IsCloseMessage = false;
                                _photoAlbum.AlbumRealName = _photoAlbum.Title;
                                // AlbumRealName was set to Title just before, and the PhotoSync
                                // receives AlbumDiction's single shown-name to real-name entry.
                                // The waiting view model runs it through RefreshSyncContent.
                                AbstractProgress updateAlbum = new PhotoSync(_ipod, AlbumDiction, SyncCtrType.SetPhotoName);
                                MessageViewModel progressViewModel = sender as MessageViewModel;
                                progressViewModel.SyncUpdateCompleteEvent += new MessageViewModel.SyncUpdateCompleteEventHandler(messageviewmodel_SyncUpdateCompleteEvent);
                                progressViewModel.RefreshSyncContent(updateAlbum);
                            }
                        }
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                       {
                           // The album is found again by Key in the freshly read list and replaces
                           // _photoAlbum. The frame menu reloads, LoadCDBPhotos rebuilds the rows
                           // if the album has images, and the album list view reloads with the new
                           // list.
                           List<PhotoAlbum> PhotoAlbumList = _ipod.GetPhotoAlbumList();
                           if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                           {

                               PhotoAlbum tempPhotoAlbum = PhotoAlbumList.Find(a => a.Key ==this._photoAlbum.Key);
                               if (tempPhotoAlbum != null)
                               {
                                   this._photoAlbum = tempPhotoAlbum;

                                   PhotoFrameViewModel vm = PhotoViewManager.CreateInstence().PhotoFrameVM;
                                   if (vm != null)
                                   {
                                       vm._photoAlbumList = PhotoAlbumList;
                                       if (this._photoAlbum.Type == PhotoAlbumType.OrdinaryAlbumType)
                                       {
                                           vm.ReLoadMenu(true);
                                       }
                                       else
                                       {
                                           vm.ReLoadMenu(false);
                                       }
                                   }

                                   this._photoImages = tempPhotoAlbum.PhotoAlbumImage;
                                   if (this._photoImages != null && this._photoImages.Count > 0)
                                   {
                                       this.LoadCDBPhotos(sender);
                                   }

                                   if (_albumVM != null)
                                   {
                                       _albumVM.ReLoadAlbumList(PhotoAlbumList);
                                   }
                               }
                           }

                       }));
                    }
                }

                // The 300 ms pause happens on this worker thread, before the view closes.
                if (IsCloseMessage)
                {
                    Thread.Sleep(300);
                    CloseMessage(sender);
                }

                #endregion
            });
            thread.Start();
        }

        /// <summary>
        /// Runs after the SetPhotoName sync. With an album view model, the album info is updated.
        /// If the album has photos, AlbumDiction is emptied, DeleteNullAlbum is called with the old
        /// TempKey (errors are logged), and TempKey is cleared so later imports and refreshes use
        /// the Key path. LoadPhotos then rebuilds the rows and closes the view. Any other case
        /// closes it after 300 ms.
        /// </summary>
        void messageviewmodel_SyncUpdateCompleteEvent(object sender)
        {
            bool IsCloseMessage = true;
            if (_albumVM != null)
            {
                _albumVM.UpdateAlbumInfo(_photoAlbum);
                if (_photoAlbum.AllPhotoList != null && _photoAlbum.AllPhotoList.Count > 0)
                {
                    this.AlbumDiction.Clear();
                    List<string> tempList = new List<string>();
                    tempList.Add(_photoAlbum.TempKey);
                    try
                    {
                     BuildAlbum AlbumBuild = new BuildAlbum(this._ipod);
                     AlbumBuild.DeleteNullAlbum(tempList);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                    tempList.Clear();
                    tempList = null;
                    this._photoAlbum.TempKey = "";
                    if (_albumVM != null)
                    {
                        IsCloseMessage = false;
                        this._photos =this._photoAlbum.AllPhotoList;
                        this.LoadPhotos(sender);
                    }
                }
            }

            if (IsCloseMessage)
            {
                Thread.Sleep(300);
                CloseMessage(sender);
            }
        }

        /// <summary>
        /// 删除事件
        /// </summary>
        private void DeletePhoto_RefreshEvent(object sender)
        {
            // On AirSync, after ResetPhotoMaxKeyAndUUID, the album reloads through RefreshMenuInfo
            // only when DeletePhotosList holds rows from the last delete; otherwise the view just
            // closes. Other devices always reload through RefreshMenuInfo.
            Thread thread = new Thread(delegate()
            {
                //判断是否为新同步方式
                if (this._ipod.DeviceInfo.IsAirSync)
                {
                    this._ipod.ResetPhotoMaxKeyAndUUID();

                    if (DeletePhotosList != null && DeletePhotosList.Count > 0)
                    {
                        RefreshMenuInfo(true, sender);
                    }
                    else
                    {
                        CloseMessage(sender);
                    }
                }
                else
                {
                    RefreshMenuInfo(true, sender);
                }
            });
            thread.Start();
        }

        private void RefreshAllPhoto_RefreshEvent(object sender)
        {
            // isCloseMessage is captured by the thread delegate. AirSync clears it and leaves
            // closing to the LoadPhotos that RefreshMenuInfo starts. Other devices reload on the
            // UI thread and close after 300 ms.
            bool isCloseMessage = true;
            if (this._photoAlbum != null)
            {
                Thread thread = new Thread(delegate()
                {
                    //判断是否为新同步方式
                    if (this._ipod.DeviceInfo.IsAirSync)
                    {
                        isCloseMessage = false;
                        RefreshMenuInfo(true, sender);
                    }
                    else
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            List<PhotoAlbum>  PhotoAlbumList = this._ipod.GetPhotoAlbumList();
                            if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                            {

                                PhotoAlbum tempPhotoAlbum =PhotoAlbumList.Find(a => a.Key ==this._photoAlbum.Key);
                                if (tempPhotoAlbum != null)
                                {
                                    this._photoAlbum = tempPhotoAlbum;
                                    this._photoImages = tempPhotoAlbum.PhotoAlbumImage;
                                    if (this._photoImages != null && this._photoImages.Count > 0)
                                    {
                                        this.LoadCDBPhotos(sender);
                                    }
                                }
                            }
                        }));
                    }
                    if (isCloseMessage)
                    {
                        Thread.Sleep(300);
                        CloseMessage(sender);
                    }
                });
                thread.Start();
            }
        }

        

        /// <summary>
        /// 刷新菜单数据
        /// </summary>
        private void RefreshMenuInfo(bool IsReadNewDB,object sender)
        {
            // Reloads the current album from the device. On AirSync, RefreshPhotoContent refreshes
            // the frame's album list using the album's PhotoZUUID and title. Then, on the UI
            // thread, the menu reloads and the album is found again: ordinary albums by
            // PhotoZUUID, other types by Type.
            PhotoFrameViewModel photoFramevm = PhotoViewManager.CreateInstence().PhotoFrameVM;
            if (_photoAlbum != null && photoFramevm != null)
            {
                if(_ipod.DeviceInfo.IsAirSync)
                {
                    _ipod.RefreshPhotoContent(photoFramevm._photoAlbumList,this._photoAlbum.PhotoZUUID, IsReadNewDB, this._photoAlbum.Title);
                    //重新刷新面板
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        if (this._photoAlbum.Type == PhotoAlbumType.OrdinaryAlbumType)
                        {
                            photoFramevm.ReLoadMenu(true);
                        }
                        else
                        {
                            photoFramevm.ReLoadMenu(false);
                        }
                        //更新当前专辑的对象
                        if (photoFramevm._photoAlbumList != null)
                        {
                            PhotoAlbum tempPhotoAlbum = null;
                            if (this._photoAlbum.Type == PhotoAlbumType.OrdinaryAlbumType)
                            {
                                tempPhotoAlbum = photoFramevm._photoAlbumList.Find(a => a.PhotoZUUID == this._photoAlbum.PhotoZUUID);
                            }
                            else
                            {
                                tempPhotoAlbum = photoFramevm._photoAlbumList.Find(a => a.Type == this._photoAlbum.Type);
                            }
                           

                            if (tempPhotoAlbum != null&&tempPhotoAlbum.AllPhotoList!=null)
                            {
                                // Key and TempKey are copied into the existing _photoAlbum rather
                                // than replacing it, so other holders of this album object see the
                                // new keys. _photos then takes the fresh AllPhotoList, and
                                // LoadPhotos rebuilds the rows and closes the view.
                                this._photoAlbum.Key = tempPhotoAlbum.Key;
                                this._photoAlbum.TempKey = tempPhotoAlbum.TempKey;
                                this._photoAlbum.SyncIsNullAblum = true;
                                this._photos = tempPhotoAlbum.AllPhotoList;
                                this.LoadPhotos(sender);
                            }
                           
                        }
                    }));
                }
                else
                {
                    // Other devices: the album list is read on the calling thread, and on the UI
                    // thread the album matched by Key replaces _photoAlbum. LoadCDBPhotos then
                    // rebuilds the rows, or the view closes at once if the album has no images.
                    List<PhotoAlbum> PhotoAlbumList =this._ipod.GetPhotoAlbumList();
                    if (PhotoAlbumList != null && PhotoAlbumList.Count > 0)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(delegate
                        {
                            PhotoAlbum tempPhotoAlbum = PhotoAlbumList.Find(a => a.Key ==this._photoAlbum.Key);
                            if (tempPhotoAlbum != null)
                            {
                                this._photoAlbum = tempPhotoAlbum;
                                this._photoImages = tempPhotoAlbum.PhotoAlbumImage;
                                if (this._photoImages != null && this._photoImages.Count > 0)
                                {
                                    this.LoadCDBPhotos(sender);
                                }
                                else
                                {
                                    CloseMessage(sender);
                                }
                            }
                        }));
                    }
                }
            }
        }
      
        /// <summary>
        /// 关闭等待提示
        /// </summary>
        private void CloseMessage(object sender)
        {
            // sender must be the waiting MessageViewModel. Its MessageViewObject window is closed
            // on the UI thread, and the caller waits until that has happened.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                MessageViewModel messageviewmodel = sender as MessageViewModel;
                //关闭提示视图
               messageviewmodel.MessageViewObject.Close();
            }));
        }
       #endregion


        #region 根据专辑类型确认显示按钮
        private void CheckAlbumButton(PhotoAlbumType albumType)
        {
            // Camera roll allows export and delete but not import. All-photos allows all three.
            // Photo stream allows only export. Ordinary and memory-folder albums allow export,
            // plus import and delete unless Kind is 2, in which case IsPlayTips is set. Types not
            // listed keep their current visibilities.
            bool IsOrdinaryAlbum = false;
            switch (albumType)
            {
                case PhotoAlbumType.CameraRollType:
                    ImportVis = Visibility.Collapsed;
                    ExportVis = Visibility.Visible;
                    DeleteVis = Visibility.Visible;
                    break;
                case PhotoAlbumType.AllPhotosType:
                    ImportVis = Visibility.Visible;
                    ExportVis = Visibility.Visible;
                    DeleteVis = Visibility.Visible;
                    // IsOrdinaryAlbum is set only for the all-photos album, and it controls the
                    // add-to-album button below.
                    IsOrdinaryAlbum = true;
                    break;
                case PhotoAlbumType.PhotoStreamType:
                    ImportVis = Visibility.Collapsed;
                    ExportVis = Visibility.Visible;
                    DeleteVis = Visibility.Collapsed;
                    break;
                case PhotoAlbumType.OrdinaryAlbumType:
                case PhotoAlbumType.MemoryFoldType:
                case PhotoAlbumType.MemoryFoldChildType:

                    if (_photoAlbum.Kind == 2)
                    {
                        this.IsPlayTips = true;
                        ImportVis = Visibility.Collapsed;
                        DeleteVis = Visibility.Collapsed;
                    }
                    else
                    {
                        ImportVis = Visibility.Visible;
                        DeleteVis = Visibility.Visible;
                    }
                    ExportVis = Visibility.Visible;
                    break;
            }

            // Add to album is shown only from the device view, and only when at least one ordinary
            // album other than this one (by Key) exists. Unlike the candidate list in
            // AddToAlbumMethod, this check does not exclude Kind 2 albums or albums without
            // photos.
            if (IsOrdinaryAlbum && this._deviceVm != null && this._deviceVm._photoAlbumList != null && this._photoAlbum != null)
            {
                List<PhotoAlbum> albumList = this._deviceVm._photoAlbumList.FindAll(a => a.Type == PhotoAlbumType.OrdinaryAlbumType);
                if (albumList != null)
                {
                    List<PhotoAlbum> TempalbumList = albumList.FindAll(a => a.Key != this._photoAlbum.Key);
                    if (TempalbumList != null && TempalbumList.Count > 0)
                    {
                        AddToAlbumVis = Visibility.Visible;
                    }
                    else
                    {
                        AddToAlbumVis = Visibility.Collapsed;
                    }
                }
                else
                {
                    AddToAlbumVis = Visibility.Collapsed;
                }
            }
            else
            {
                AddToAlbumVis = Visibility.Collapsed;
            }
        }
        #endregion
       
        #region 更新提示信息
        /// <summary>
        /// Counts the rows again and refreshes the selection tip and CalbumCount through
        /// StatisticsTipsText; callers outside this class use it after selection changes.
        /// </summary>
        public void UpdateBottomTips()
        {
            StatisticsTipsText();
        }
        #endregion
        
        #endregion
    }
}
