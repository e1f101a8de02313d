/*
 * Drives the photo section of the window. It builds a side menu of photo albums from the device's
 * album list, then swaps one hosted control between a per-album photo view and a shared album
 * overview. The constructor and LoadPhotoOrAlbum both build or refresh the menu, mark one entry as
 * checked, and then load the matching control. Each menu command routes back into LoadPhotoOrAlbum
 * with its entry's key. Views are cached in the PhotoViewManager singleton, so each album's photo
 * view is built once and then reused. A newly built photo view starts loading its photos through a
 * modal loading dialog opened from a short-lived worker thread.
 */
namespace SyncPhotoUI.ViewModel {

    using ImobiePodLib;
    using ImobiePodLib.Parsers.Artwork;
    using ImobiePodLib.Parsers.Photo;
    using SyncPhotoUI;
    using SyncPhotoUI.Animation;
    using SyncPhotoUI.Command;
    using SyncPhotoUI.Utilities;
    using SyncPhotoUI.View;
    using SyncPhotoUI.View.Dialog;
    using SyncPhotoUI.ViewModel.Dialog;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using SysLog = ToolsHelper.SysLog;

    public class PhotoFrameViewModel : ViewModelBase
    {
        #region PhotoAlbum

        private PhotoAlbumType _albumType;
        /// <summary>
        /// Full album list from the device, including MyAlbum entries. CreateAlbumMenu and both
        /// control loaders read it, and UpdatePhotoAlbumList replaces it without rebuilding
        /// anything.
        /// </summary>
        public List<PhotoAlbum> _photoAlbumList;

        #endregion

        /// <summary>
        /// The control hosted in the frame. The loaders set it to either an album's PhotosView or
        /// the shared AlbumView, and the setter raises change notification so the bound area swaps
        /// to it.
        /// </summary>
        public UserControl PhotoAlbumControl
        {
            get { return _photoAlbumControl; }
            set
            {
                _photoAlbumControl = value;
                this.OnPropertyChanged("PhotoAlbumControl");
            }
        }

        /// <summary>
        /// Menu entries built by CreateAlbumMenu. That method only appends, so callers clear the
        /// collection before rebuilding to avoid duplicate entries.
        /// </summary>
        public ObservableCollection<AlbumMenuViewModel> AlbumMenuCollection
        {
            get { return _albumMenuCollection; }
            set
            {
                _albumMenuCollection = value;
                this.OnPropertyChanged("AlbumMenuCollection");
            }
        }

        /// <summary>
        /// IPod
        /// </summary>
        private IPod _ipod = null;
        public DeviceViewModel DeviceVm = null;

        /// <summary>
        /// Set only at construction, where LoadControl reads it. Later reloads take the flag as a
        /// parameter and leave this field unchanged.
        /// </summary>
        private bool _isMyAlbum = false;

        /// <summary>
        /// Key of the album to show. The My Albums menu entry uses -1, which LoadPhotosViewControl
        /// maps to 0 before looking up a view.
        /// </summary>
        private int _albumKey = 0;

        /// <summary>
        /// Entry last marked checked by CheckMenu. It keeps its previous value when no entry
        /// matches.
        /// </summary>
        public AlbumMenuViewModel CheckAlbumMenu = null;

        /// <summary>
        /// The Photo Library entry, set when CreateAlbumMenu meets a PhotoLibrary album. A rebuild
        /// that finds none leaves the old entry here.
        /// </summary>
        public AlbumMenuViewModel PhotoLibraryMenu = null;

        /// <summary>
        /// Album and view model of the last photo view built here. LoadPhotoDataEvent reads both
        /// fields when the loading dialog raises its event.
        /// </summary>
        PhotoAlbum photoAlbumItem = null;

        PhotosViewModel photosvm = null;

        private UserControl _photoAlbumControl = null;

        private ObservableCollection<AlbumMenuViewModel> _albumMenuCollection = new ObservableCollection<AlbumMenuViewModel>();

        public PhotoFrameViewModel()
        {

        }

        /// <summary>
        /// The assignments come first because CreateAlbumMenu reads DeviceVm and the album list,
        /// CheckMenu needs the built menu and _albumKey, and LoadControl reads _isMyAlbum.
        /// Reordering them would leave the menu empty or unchecked, or load the wrong control.
        /// </summary>
        public PhotoFrameViewModel(IPod ipod, DeviceViewModel deviceVm, bool IsMyAlbum, int AlbumKey, PhotoAlbumType albumType, List<PhotoAlbum> photoAlbumList)
        {
            MainWindowManager.CreateInstence().CurrShowView = SliderToView.PhotosView;

            _ipod = ipod;

            DeviceVm = deviceVm;

            _isMyAlbum = IsMyAlbum;

            _albumKey = AlbumKey;

            _albumType = albumType;

            _photoAlbumList = photoAlbumList;


            CreateAlbumMenu();

            CheckMenu(_isMyAlbum);

            this.LoadControl();
        }

        /// <summary>
        /// 更新Ipod数据
        /// </summary>
        public void UpdatePhotoAlbumList(List<PhotoAlbum> photoAlbumList)
        {
            // Only the stored reference changes. Menu counts and the shared album view pick up the
            // new list on the next ReLoadMenu, a refreshing LoadPhotoOrAlbum, or an album view
            // load.
            this._photoAlbumList = photoAlbumList;
        }

        /// <summary>
        /// 重新对Photo和简介进行刷新
        /// </summary>
        public void LoadPhotoOrAlbum(int AlbumKey, bool isMyAlbum, bool IsRefreshMenu)
        {
            // The key is stored so CheckMenu and LoadPhotosViewControl use it. The isMyAlbum
            // argument, not the _isMyAlbum field, decides which control loads.
            _albumKey = AlbumKey;
            // Clearing first matters because CreateAlbumMenu appends to the existing collection.
            if (IsRefreshMenu)
            {
                if (this.AlbumMenuCollection != null)
                {
                    this.AlbumMenuCollection.Clear();
                }
                CreateAlbumMenu();
            }

            CheckMenu(isMyAlbum);
            if (isMyAlbum)
            {
                LoadAlbumViewControl();
            }
            else
            {
                LoadPhotosViewControl();
            }
        }

        /// <summary>
        /// Rebuilds and rechecks the menu without changing the displayed control.
        /// </summary>
        public void ReLoadMenu(bool isMyAlbum)
        {
            if (this.AlbumMenuCollection != null)
            {
                this.AlbumMenuCollection.Clear();
            }
            CreateAlbumMenu();
            CheckMenu(isMyAlbum);
        }

        /// <summary>
        /// For My Albums it picks the entry whose AlbumType is None, which is the entry
        /// CreateAlbumMenu appends last. Otherwise it picks the first entry whose key equals
        /// _albumKey. This method only ever sets IsCheck to true, and does nothing when the
        /// collection is empty.
        /// </summary>
        private void CheckMenu(bool IsMyAlbum)
        {
            if (this.AlbumMenuCollection != null && this.AlbumMenuCollection.Count > 0)
            {
                IEnumerable<AlbumMenuViewModel> list;
                if (IsMyAlbum)
                {
                    list = this.AlbumMenuCollection.Where(a => a.AlbumType == PhotoAlbumType.None);
                    if (list != null && list.Count() > 0)
                    {
                        AlbumMenuViewModel albumMenu = list.First();
                        this.CheckAlbumMenu = albumMenu;
                        if (albumMenu != null)
                        {
                            albumMenu.IsCheck = true;
                        }
                    }
                }
                else
                {
                    list = this.AlbumMenuCollection.Where(a => a.AlbumKey == _albumKey);
                    if (list != null && list.Count() > 0)
                    {
                        AlbumMenuViewModel albumMenu = list.First();
                        this.CheckAlbumMenu = albumMenu;

                        if (albumMenu != null)
                        {
                            albumMenu.IsCheck = true;
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 加载相应的Control
        /// </summary>
        private void LoadControl()
        {
            if (_isMyAlbum)
            {
                LoadAlbumViewControl();
            }
            else
            {
                LoadPhotosViewControl();
            }
        }

        /// <summary>
        /// 加载PhotoView Control
        /// </summary>
        private void LoadPhotosViewControl()
        {
            SysLog.LogMessager.WriteInfo("Begin To Load PhotoView Control");

            // Cache of album views shared across the application through the manager singleton.
            PhotoViewManager viewmanager = PhotoViewManager.CreateInstence();
            PhotosView photoView = null;
            // The My Albums key maps to the first album key. For example, -1 becomes 0 while 5
            // stays 5, so the lookup and any new cache entry both use 0.
            _albumKey = _albumKey == -1 ? 0 : _albumKey;
            // When the cache dictionary is null, nothing is shown and the end message is not
            // logged.
            if (viewmanager.PhotosDictionary != null)
            {
                // A cached view is shown as it is, with no reload and no loading dialog.
                if (viewmanager.PhotosDictionary.ContainsKey(_albumKey))
                {
                    photoView = viewmanager.PhotosDictionary[_albumKey];
                    PhotoAlbumControl = photoView;
                }
                else
                {
                    // If no album has this key, or its photo list is null, no view is built and
                    // PhotoAlbumControl keeps its current control.
                    if (_photoAlbumList != null && _photoAlbumList.Count > 0)
                    {
                        photoAlbumItem = _photoAlbumList.FirstOrDefault(a => a.Key == _albumKey);
                        if (photoAlbumItem != null && photoAlbumItem.AllPhotoList != null)
                        {
                            photoView = new PhotosView(_ipod);

                            // Both branches build the same view model type. Flat-file albums pass
                            // their PhotoAlbumImage items, and other albums pass their Photo list.
                            if (photoAlbumItem.IsFlatFile)
                            {
                                List<ImageAlbumItem> PhotoList = photoAlbumItem.PhotoAlbumImage;

                                //加载Photo Flat File
                                photosvm = new PhotosViewModel(_ipod, PhotoList, photoAlbumItem, DeviceVm, photoView);
                            }
                            else
                            {
                                List<Photo> PhotoList = photoAlbumItem.AllPhotoList;

                                //加载CDB的文件
                                photosvm = new PhotosViewModel(_ipod, PhotoList, photoAlbumItem, DeviceVm, photoView);
                            }

                            photoView.DataContext = photosvm;
                            // Caching before the dialog opens means a second visit to this key
                            // takes the cached branch above instead of loading again.
                            viewmanager.AddAlbumAndPhotos(_albumKey, photoView);
                            PhotoAlbumControl = photoView;

                            // A worker thread waits one second and then queues the loading dialog
                            // on the UI dispatcher, so this method returns and the new view is
                            // assigned before the dialog opens. ShowDialog runs modally on the UI
                            // thread. The album and view model are captured here and put back into the
                            // fields just before loading, since another album may be chosen meanwhile.
                            PhotoAlbum loadAlbumItem = photoAlbumItem;
                            PhotosViewModel loadPhotosVm = photosvm;
                            ThreadStart ts = () =>
                            {
                                Thread.Sleep(1000);
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    MessageView msgView = new MessageView(true);
                                    // Owning the dialog by the main window keeps it centred over
                                    // and modal to that window.
                                    msgView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                                    string message = LanguageResManager.GetResourceValue("MSG_Loading");
                                    MessageViewModel viewModel = new MessageViewModel(message);
                                    viewModel.IsRefreshDate = true;
                                    viewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(s => { photoAlbumItem = loadAlbumItem; photosvm = loadPhotosVm; LoadPhotoDataEvent(s); });
                                    msgView.DataContext = viewModel;
                                    msgView.ShowDialog();
                                }));
                            };

                            Thread thread = new Thread(ts);
                            thread.Start();
                        }
                    }
                }

                SysLog.LogMessager.WriteInfo("Load PhotoView Control End!");
            }
        }

        /// <summary>
        /// This reads the photoAlbumItem and photosvm fields as they stand when the dialog raises
        /// its event. The dialog's handler first sets them back to the album it was opened for.
        /// </summary>
        private void LoadPhotoDataEvent(object sender)
        {
            // Flat-file albums call LoadCDBPhotos and other albums call LoadPhotos, each receiving
            // the dialog's sender unchanged.
            if (photoAlbumItem.IsFlatFile)
            {
                photosvm.LoadCDBPhotos(sender);
            }
            else
            {
                photosvm.LoadPhotos(sender);
            }
        }

        /// <summary>
        /// 加载Album Control
        /// </summary>
        private void LoadAlbumViewControl()
        {
            SysLog.LogMessager.WriteInfo("Begin To Load AlbumView Control");

            PhotoViewManager viewmanager = PhotoViewManager.CreateInstence();
            AlbumView albumView = null;

            // One AlbumView is shared by every visit. On reuse, its view model receives the
            // current album list and reloads, so a list passed to UpdatePhotoAlbumList shows up
            // here.
            if (viewmanager.AlbumView != null)
            {
                albumView = viewmanager.AlbumView;
                AlbumViewModel vm = albumView.DataContext as AlbumViewModel;
                if (vm != null)
                {
                    vm.UpdatePhotoAlbumList(this._photoAlbumList);
                    vm.ReLoadAlbumList();
                }
            }
            else
            {
                albumView = new AlbumView();
                // The new view model also receives this instance, so it holds a reference back to
                // the frame.
                AlbumViewModel albumViewModel = new AlbumViewModel(_ipod, _photoAlbumList,this);
                albumView.DataContext = albumViewModel;

                viewmanager.AlbumView = albumView;
            }

            MainWindowManager mainManager = MainWindowManager.CreateInstence();

            if (mainManager.MainWindowVm != null)
            {
                // Tip text is cleared when the album overview opens; the photo view path leaves it
                // unchanged.
                mainManager.MainWindowVm.TipsText = "";
            }

            PhotoAlbumControl = albumView;

            SysLog.LogMessager.WriteInfo("Load AlbumView Control End!");
        }

        #region 菜单内容

        /// <summary>
        /// Returns without adding entries if there is no device view model, or if the album list is
        /// null or empty, so not even My Albums appears then. Otherwise it appends one entry per
        /// non-MyAlbum album in list order, then one My Albums entry.
        /// </summary>
        private void CreateAlbumMenu()
        {
            if (DeviceVm == null)
                return;

            if (_photoAlbumList != null && _photoAlbumList.Count > 0)
            {
                int PhotoLibraryCount = 0;

                //组装菜单
                List<PhotoAlbum> photoAlbumMenuList = _photoAlbumList.FindAll(a => a.Type != PhotoAlbumType.MyAlbum);

                SysLog.LogMessager.WriteInfo("Begin Create Album Menu");
                foreach (PhotoAlbum photoAlbum in photoAlbumMenuList)
                {
                    AlbumMenuViewModel albumMenuVm = new AlbumMenuViewModel();
                    albumMenuVm.AlbumKey = photoAlbum.Key;

                    // Only these three types get a localized name; an album of any other type
                    // keeps the view model's default AlbumName.
                    if (photoAlbum.Type == PhotoAlbumType.PhotoLibrary)
                    {
                        albumMenuVm.AlbumName = LanguageResManager.GetResourceValue("AllPhoto_Album_Name");
                    }
                    else if (photoAlbum.Type == PhotoAlbumType.CameraRoll)
                    {
                        albumMenuVm.AlbumName = LanguageResManager.GetResourceValue("CameraRoll_Album_Name");
                    }
                    else if (photoAlbum.Type == PhotoAlbumType.PhotoStream)
                    {
                        albumMenuVm.AlbumName = LanguageResManager.GetResourceValue("PhotoStream_Album_Name");
                    }

                    // The count is shown as text, and is "0" when the album has no photo list.
                    albumMenuVm.AlbumPhotoCount = photoAlbum.AllPhotoList != null ? photoAlbum.AllPhotoList.Count.ToString() : "0";
                    albumMenuVm.AlbumType = photoAlbum.Type;
                    // albumMenuVm is declared inside the loop, so each command captures its own
                    // entry and sends that entry's key.
                    albumMenuVm.MenuCommand = new RelayCommand(param =>
                    {
                        this.MenuCommandEventMethod(albumMenuVm.AlbumKey);
                    });

                    //取得照片图库的个数
                    if (photoAlbum.Type == PhotoAlbumType.PhotoLibrary)
                    {
                        PhotoLibraryCount = photoAlbum.AllPhotoList != null ? photoAlbum.AllPhotoList.Count : 0;
                        // The Photo Library entry does not set IsAlbumEnabled here, so it keeps
                        // the view model's default.
                        albumMenuVm.MenuStyleName = "PhotoLibraryStyle";
                        this.PhotoLibraryMenu = albumMenuVm;
                    }
                    else if (photoAlbum.Type == PhotoAlbumType.CameraRoll)
                    {
                        // Camera Roll is disabled when its list is null or empty and enabled
                        // otherwise; Photo Stream below follows the same rule.
                        if (photoAlbum.AllPhotoList == null || photoAlbum.AllPhotoList.Count == 0)
                        {
                            albumMenuVm.IsAlbumEnabled = false;
                        }
                        else
                        {
                            albumMenuVm.IsAlbumEnabled = true;
                        }
                        albumMenuVm.MenuStyleName = "CameraStyle";
                    }
                    else if (photoAlbum.Type == PhotoAlbumType.PhotoStream)
                    {
                        if (photoAlbum.AllPhotoList == null || photoAlbum.AllPhotoList.Count == 0)
                        {
                            albumMenuVm.IsAlbumEnabled = false;
                        }
                        else
                        {
                            albumMenuVm.IsAlbumEnabled = true;
                        }

                        albumMenuVm.MenuStyleName = "PhotoStreamStyle";
                    }


                    this.AlbumMenuCollection.Add(albumMenuVm);
                }

                //MyAlbum的菜单
                AlbumMenuViewModel MyAlbumMenuVm = new AlbumMenuViewModel();
                // Key -1 marks this entry: MenuCommandEventMethod treats -1 as My Albums, and
                // CheckMenu finds the entry by its AlbumType of None.
                MyAlbumMenuVm.AlbumKey = -1;
                MyAlbumMenuVm.AlbumName = LanguageResManager.GetResourceValue("MyAlbums_Album_Name");
                MyAlbumMenuVm.MenuStyleName = "MyAlbumStyle";
                // The shown count adds MyAlbum entries in the list to the user-created albums read
                // from the device. For example, 3 in the list plus 2 from BuildAlbum shows "5".
                List<PhotoAlbum> myAlbumList = _photoAlbumList.FindAll(a => a.Type == PhotoAlbumType.MyAlbum);
                int myAlbumCount = 0;
                if (myAlbumList != null && myAlbumList.Count > 0)
                {
                    myAlbumCount = myAlbumList.Count;
                }

                //获取IPOD中的用户Album
                BuildAlbum BuildAlbum = new BuildAlbum(_ipod);

                List<PhotoAlbum> UserCreateAlbum = BuildAlbum.GetUserCreateAlbum();
                if (UserCreateAlbum != null && UserCreateAlbum.Count > 0)
                {
                    myAlbumCount += UserCreateAlbum.Count();
                }
                // This entry stays enabled even when the count is 0.
                MyAlbumMenuVm.IsAlbumEnabled = true;
                MyAlbumMenuVm.AlbumPhotoCount = myAlbumCount.ToString();
                MyAlbumMenuVm.AlbumType = PhotoAlbumType.None;
                MyAlbumMenuVm.MenuCommand = new RelayCommand(param =>
                {
                    this.MenuCommandEventMethod(MyAlbumMenuVm.AlbumKey);
                });

                this.AlbumMenuCollection.Add(MyAlbumMenuVm);
                SysLog.LogMessager.WriteInfo("Create Album Menu End");
            }
        }

        /// <summary>
        /// Menu clicks never rebuild the menu. Key -1 selects the album overview and any other key
        /// shows that album's photo view; for example, -1 loads AlbumView and 7 loads album 7's
        /// PhotosView.
        /// </summary>
        private void MenuCommandEventMethod(int AlbumKey)
        {
            bool IsMyAlbum = false;

            if (AlbumKey == -1)
            {
                IsMyAlbum = true;
            }

            LoadPhotoOrAlbum(AlbumKey, IsMyAlbum, false);
        }

        #endregion
    }
}
