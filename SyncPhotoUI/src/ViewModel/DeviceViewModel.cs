/*
 * Backs the device page. The constructor takes the device and its album list and fills
 * RecentPhotos at once, reading thumbnails on a background thread. The commands open the photo
 * frame, which is cached in PhotoViewManager and MainWindowViewModel.PhotosFrameView, or export
 * categories through ExportDialog and ProgressView. RefreshAllPhoto reads the album list again
 * under a loading dialog. It then drops the cached frame and rebuilds the recent list on the UI
 * thread. Every album lookup reads _photoAlbumList, so replacing that field is what makes a
 * refresh take effect.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ImobiePodLib;
using ImobiePodLib.Parsers.Photo;
using ImobiePodLib.Transfer.MediaTrans;
using ImobiePodLib.Transfer.MediaTrans.PhotoTrans;
using SyncPhotoUI.Animation;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.ViewModel.Window;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// The device page: the newest photos of the device, and the ways into the photo frame (all
    /// photos or my albums) and to the export of whole categories.
    /// </summary>
    public class DeviceViewModel : ViewModelBase
    {
        /// <summary>
        /// How many of the newest photos the device page shows.
        /// </summary>
        private const int RecentPhotoCount = 30;

        /// <summary>
        /// May be null; RefreshAllPhoto, ExportMethod and LoadRecentPhotos then return early, and
        /// the constructor skips the device name.
        /// </summary>
        public IPod _ipod = null;
        /// <summary>
        /// While this is null, GetAlbum returns null and every count is 0. RefreshAllPhoto replaces
        /// it only when a new list is read.
        /// </summary>
        public List<PhotoAlbum> _photoAlbumList = null;
        /// <summary>
        /// When null, no frame view is cached on the main window, so the check in OpenPhotoFrame
        /// fails and the frame is built again on each opening.
        /// </summary>
        private MainWindowViewModel _mainVm = null;

        /// <summary>
        /// The view's text that shows how many photos the device holds.
        /// </summary>
        public TextBlock PageVal { get; set; }

        private string _deviceName = "";
        public string DeviceName
        {
            get { return _deviceName; }
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
        }

        private ObservableCollection<PhotosInfoViewModel> _recentPhotos = new ObservableCollection<PhotosInfoViewModel>();
        public ObservableCollection<PhotosInfoViewModel> RecentPhotos
        {
            get { return _recentPhotos; }
            set
            {
                _recentPhotos = value;
                OnPropertyChanged("RecentPhotos");
            }
        }

        /// <summary>
        /// The photo last clicked in the list; the preview opens on it.
        /// </summary>
        private PhotosInfoViewModel _selectedPhoto = null;
        public PhotosInfoViewModel SelectedPhoto
        {
            get { return _selectedPhoto; }
            set
            {
                _selectedPhoto = value;
                OnPropertyChanged("SelectedPhoto");
            }
        }

        public ICommand PhotosCommand
        {
            // Each get returns a new RelayCommand; false opens All Photos, the photo library
            // album.
            get { return new RelayCommand(param => OpenPhotoFrame(false)); }
        }

        public ICommand AlbumsCommand
        {
            get { return new RelayCommand(param => OpenPhotoFrame(true)); }
        }

        public ICommand ExportCommand
        {
            get { return new RelayCommand(param => ExportMethod()); }
        }

        public DeviceViewModel(IPod ipod, List<PhotoAlbum> photoAlbumList, MainWindowViewModel mainVm, DeviceView view)
        {
            _ipod = ipod;
            _photoAlbumList = photoAlbumList;
            _mainVm = mainVm;
            // The view reads its DataContext before the caller sets it, so its text is taken here.
            if (view != null)
            {
                PageVal = view.txtval;
            }
            if (_ipod != null)
            {
                DeviceName = _ipod.DeviceInfo.DeviceName;
            }
            // PageVal is set above because LoadRecentPhotos skips the count text while it is null.
            LoadRecentPhotos();
        }

        /// <summary>
        /// Opens the preview on the clicked photo, stepping through the images of the list.
        /// </summary>
        public void OpenPerviewPhotoWindow()
        {
            PhotosInfoViewModel clickVM = SelectedPhoto;
            if (clickVM == null || clickVM.PhotoItem == null)
            {
                return;
            }
            try
            {
                if (clickVM.PhotoItem.Type == Photo.PhotoType.Image)
                {
                    PreviewView imageView = new PreviewView(clickVM, _ipod);
                    // Videos and items without a photo are left out, so the viewer steps only
                    // through images among the newest photos shown. The clicked item is an image,
                    // so it is in this list.
                    var photoList = RecentPhotos.Where(p => p.PhotoItem != null && p.PhotoItem.Type == Photo.PhotoType.Image).ToList();
                    imageView.DataContext = new PerviewViewViewModel(photoList, clickVM, _ipod);
                    MainWindow window = MainWindowManager.CreateInstence().MainWindowObject;
                    if (window != null)
                    {
                        imageView.Owner = window;
                    }
                    else
                    {
                        // Without a main window there is no owner, so Topmost keeps the preview
                        // above other windows.
                        imageView.Topmost = true;
                    }
                    imageView.ShowDialog();
                }
                else
                {
                    // Videos get no preview; a tip is shown instead.
                    CommonTools.MessageTips(LanguageResManager.GetResourceValue("photo_video_file"));
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or showing the preview is logged and swallowed.
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
            }
        }

        /// <summary>
        /// Reads the albums of the device again after an import or delete. The cached photo frame
        /// and its views are dropped, so the next opening builds them from the new list.
        /// </summary>
        public void RefreshAllPhoto()
        {
            if (_ipod == null)
            {
                return;
            }
            MessageView messageView = new MessageView(true);
            messageView.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            MessageViewModel messageViewModel = new MessageViewModel(LanguageResManager.GetResourceValue("MSG_Loading"));
            messageViewModel.IsRefreshDate = true;
            // The loading work runs in RefreshAllPhoto_RefreshEvent, which receives the
            // MessageViewModel as sender. ShowDialog blocks until that handler closes the dialog.
            messageViewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(RefreshAllPhoto_RefreshEvent);
            messageView.DataContext = messageViewModel;
            messageView.ShowDialog();
        }

        private void RefreshAllPhoto_RefreshEvent(object sender)
        {
            Thread thread = new Thread(delegate()
            {
                // Stays null when reading fails. The old list, frame and recent photos are then
                // kept, but the dialog still closes.
                List<PhotoAlbum> albumList = null;
                try
                {
                    albumList = _ipod.GetPhotoAlbumList();
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
                // The list, the cached views and the bound collection are changed on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    if (albumList != null)
                    {
                        _photoAlbumList = albumList;
                        // Dropping the manager content and PhotosFrameView makes the next
                        // OpenPhotoFrame take its else branch and build a frame from the new list.
                        PhotoViewManager.CreateInstence().CleanContent();
                        if (_mainVm != null)
                        {
                            _mainVm.PhotosFrameView = null;
                        }
                        LoadRecentPhotos();
                    }
                    ((MessageViewModel)sender).MessageViewObject.Close();
                }));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Shows the photo frame on All Photos, or on My Albums. The frame is built on first use
        /// and kept in PhotoViewManager until the device is refreshed or removed.
        /// </summary>
        private void OpenPhotoFrame(bool isMyAlbum)
        {
            PhotoAlbum library = GetAlbum(PhotoAlbumType.PhotoLibrary);
            // My Albums can open without a photo library; All Photos cannot.
            if (library == null && !isMyAlbum)
            {
                return;
            }
            // My Albums is addressed as key -1 with type None, the same pair the side menu uses
            // for that entry.
            int albumKey = isMyAlbum ? -1 : library.Key;
            PhotoAlbumType albumType = isMyAlbum ? PhotoAlbumType.None : library.Type;

            PhotoViewManager viewManager = PhotoViewManager.CreateInstence();
            // The default cover is created on first need and shared with LoadRecentPhotos.
            if (viewManager.CoverBitmapImg == null)
            {
                viewManager.CreateDefaultImage();
            }
            // The frame is reused only when both the view model and the cached view exist.
            // LoadPhotoOrAlbum then switches the existing frame to the asked album or to My
            // Albums.
            if (viewManager.PhotoFrameVM != null && _mainVm != null && _mainVm.PhotosFrameView != null)
            {
                viewManager.PhotoFrameVM.LoadPhotoOrAlbum(albumKey, isMyAlbum, false);
            }
            else
            {
                PhotoFrame frame = new PhotoFrame();
                // A new frame gets this view model and the album list as it is now.
                PhotoFrameViewModel frameVm = new PhotoFrameViewModel(_ipod, this, isMyAlbum, albumKey, albumType, _photoAlbumList);
                frame.DataContext = frameVm;
                viewManager.PhotoFrameVM = frameVm;
                if (_mainVm != null)
                {
                    _mainVm.PhotosFrameView = frame;
                }
            }
            ViewProcessAnimation animation = new ViewProcessAnimation();
            // Fades from the device view to the photos view.
            animation.StartAnimation(AnimationType.fade, SliderToView.PhotosView, SliderToView.DeviceView);
        }

        /// <summary>
        /// Exports whole categories (Camera Roll, Photo Library and, on AirSync devices, Photo
        /// Share) to a PC folder chosen in the ExportDialog. The trial limit is checked first.
        /// </summary>
        private void ExportMethod()
        {
            if (_ipod == null || _photoAlbumList == null)
            {
                return;
            }
            string serialNumber = _ipod.DeviceInfo.SerialNumber;
            // A true result ends the export before any dialog opens.
            if (CommonTools.CheckOpenInformationWindow(serialNumber, TransferType.Export))
            {
                return;
            }
            System.Windows.Window mainWindow = MainWindowManager.CreateInstence().MainWindowObject;
            ExportDialog exportDialog = new ExportDialog(_ipod.DeviceInfo.IsAirSync);
            // A category whose album is missing is offered with a count of 0.
            exportDialog.DataContext = new ExportDialogViewModel(GetPhotoCount(PhotoAlbumType.CameraRoll), GetPhotoCount(PhotoAlbumType.PhotoLibrary), GetPhotoCount(PhotoAlbumType.PhotoStream));
            exportDialog.Owner = mainWindow;
            exportDialog.ShowDialog();
            // Cancel, or OK with no folder, ends here.
            if (!exportDialog.DialogResult || string.IsNullOrEmpty(exportDialog.ExportPath))
            {
                return;
            }
            List<PhotoAlbum> exportAlbums = new List<PhotoAlbum>();
            foreach (PhotoAlbumType exportType in exportDialog.AlbumList)
            {
                PhotoAlbum album = GetAlbum(ToAlbumType(exportType));
                // Contains keeps each album once. For example, A2PhotoLibrary and any unmatched
                // value both map to PhotoLibrary and add the library album only once. Categories
                // with no album on the device are skipped.
                if (album != null && !exportAlbums.Contains(album))
                {
                    exportAlbums.Add(album);
                }
            }
            if (exportAlbums.Count == 0)
            {
                // Nothing to export when none of the chosen categories has an album.
                return;
            }
            // One PhotoExport covers every chosen album and writes to the chosen folder. Its
            // progress and the serial number go to the progress dialog.
            PhotoProgress progress = new PhotoExport(_ipod, exportAlbums, ProgressType.IsOpenFor, exportDialog.ExportPath);
            ProgressView progressView = new ProgressView();
            ProgressViewModel progressViewModel = new ProgressViewModel(progress, OperatingType.Export, serialNumber, progressView);
            progressView.DataContext = progressViewModel;
            progressView.Owner = mainWindow;
            progressView.ShowDialog();
        }

        /// <summary>
        /// The export dialog names the categories A1CameroRoll, A2PhotoLibrary and A3PhotoShare;
        /// the album list names them CameraRoll, PhotoLibrary and PhotoStream.
        /// </summary>
        private static PhotoAlbumType ToAlbumType(PhotoAlbumType exportType)
        {
            if (exportType == PhotoAlbumType.A1CameroRoll)
            {
                return PhotoAlbumType.CameraRoll;
            }
            if (exportType == PhotoAlbumType.A3PhotoShare)
            {
                return PhotoAlbumType.PhotoStream;
            }
            // Every other value, A2PhotoLibrary included, maps to PhotoLibrary.
            return PhotoAlbumType.PhotoLibrary;
        }

        private PhotoAlbum GetAlbum(PhotoAlbumType albumType)
        {
            // Returns the first album of the type, or null when the list is null or has no such
            // album.
            return _photoAlbumList != null ? _photoAlbumList.FirstOrDefault(a => a.Type == albumType) : null;
        }

        private int GetPhotoCount(PhotoAlbumType albumType)
        {
            PhotoAlbum album = GetAlbum(albumType);
            // Returns 0 both for a missing album and for an album without a photo list.
            return (album != null && album.AllPhotoList != null) ? album.AllPhotoList.Count : 0;
        }

        /// <summary>
        /// Fills the list with the newest photos of the photo library and reads their thumbnails
        /// from the device on a worker thread; each row shows the cover until its thumbnail is in.
        /// </summary>
        private void LoadRecentPhotos()
        {
            // Clearing first means a device without a library shows an empty list, while the count
            // text still shows (0).
            RecentPhotos.Clear();
            int total = GetPhotoCount(PhotoAlbumType.PhotoLibrary);
            if (PageVal != null)
            {
                // The count is for the whole library, not for the rows shown: 1200 photos shows
                // "(1200)" above at most 30 rows.
                PageVal.Text = string.Format("({0})", total);
            }
            PhotoAlbum library = GetAlbum(PhotoAlbumType.PhotoLibrary);
            if (library == null || library.AllPhotoList == null || _ipod == null)
            {
                return;
            }
            // Newest first by capture time, at most 30; a library of 12 photos gives 12 rows.
            List<Photo> photos = library.AllPhotoList.OrderByDescending(p => p.CaptureTime).Take(RecentPhotoCount).ToList();
            PhotoViewManager viewManager = PhotoViewManager.CreateInstence();
            if (viewManager.CoverBitmapImg == null)
            {
                viewManager.CreateDefaultImage();
            }
            // Every row shares this one bitmap until its own thumbnail replaces it.
            BitmapImage cover = viewManager.CoverBitmapImg;
            foreach (Photo photo in photos)
            {
                PhotosInfoViewModel item = new PhotosInfoViewModel();
                item.PhotosKey = photo.Z_key;
                item.PhotoItem = photo;
                item.PhotoName = photo.Filename;
                if (!string.IsNullOrEmpty(photo.Directory) && !string.IsNullOrEmpty(photo.Filename))
                {
                    item.ExportPhotoPath = Path.Combine(photo.Directory, photo.Filename);
                }
                item.ThumbPhoto = cover;
                RecentPhotos.Add(item);
            }
            // The worker loops over a copy, so a Clear on the UI thread during a refresh does not
            // change the list it walks.
            List<PhotosInfoViewModel> items = RecentPhotos.ToList();
            Thread thread = new Thread(delegate()
            {
                foreach (PhotosInfoViewModel item in items)
                {
                    try
                    {
                        // Each photo is read from the device, then its thumbnail is set on the
                        // row. A failure is logged and the loop goes on, so that row keeps the
                        // cover.
                        item.PhotoItem.ReadPhotoImage(_ipod);
                        PhotosViewModel.VoluationThumPhoto(item, item.PhotoItem);
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            });
            // A background thread does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
