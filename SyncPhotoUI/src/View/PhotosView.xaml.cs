/*
 * Code-behind for a view that lists a device's photos in three layouts (grid, time-grouped, plain
 * list) and handles selection, group expand and collapse, select-all and drag and drop in both
 * directions. Dragging out copies the selected photos into a per-album folder under the session
 * temp path and passes those copies to DoDragDrop. Dropping in expands folders to image files on a
 * worker thread, then calls the view model's import on the UI thread. Nearly every handler reads
 * the PhotosViewModel from DataContext and does nothing when it is absent. A drag-out starts only
 * when the press point, the list box's drag state, the context-menu flag and the reentry flag all
 * allow it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Threading;
using System.Windows.Threading;
using SyncPhotoUI.Utilities;
using System.IO;
using System.Management;
using SyncPhotoUI.Controls;
using SyncPhotoUI.ViewModel;
using System.Collections;
using ImobiePodLib;
using Microsoft.Win32;
using ToolsHelper.SysLog;
using ImobiePodLib.Parsers.Photo;
using SyncPhotoUI.Utilities.DragSelectHelper;
using ToolsHelper;
using System.Diagnostics;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// PhotosView.xaml 的交互逻辑
    /// </summary>
    public partial class PhotosView : UserControl
    {
        /// <summary>
        /// Device used for the temp path, device file checks and copies, and the AirSync check
        /// during drag export; set once in the constructor.
        /// </summary>
        private IPod _ipod;
        /// <summary>
        /// Left-button press point in this control's coordinates; MouseMove measures the drag
        /// threshold from it.
        /// </summary>
        private Point _lastMouseDown;
        /// <summary>
        /// Pointer position at the last MouseMove that passed the drag preconditions; it is
        /// compared with the press point.
        /// </summary>
        private Point currentPosition;
        /// <summary>
        /// The list layout's select-all checkbox, captured when it loads so the select and unselect
        /// menu items can keep its tick in step; null until then, and the menu handlers skip it
        /// while null.
        /// </summary>
        private CheckBox _listAllCheckBox = null;
        /// <summary>
        /// Last state reported by the list box's DragProcessEvent; a drag-out and the Ctrl-release
        /// reset only act while it is None, so a rubber-band selection in progress blocks both.
        /// </summary>
        private DragProcess _process = DragProcess.None;
        /// <summary>
        /// Set while DoDragDrop runs so MouseMove events raised during that drag do not start a
        /// second one.
        /// </summary>
        private bool _isStartDray = false;
        /// <summary>
        /// True while the context menu is open; a held left button then does not start a drag-out.
        /// </summary>
        private bool _isRight = false;

        public PhotosView(IPod ipod)
        {
            _ipod = ipod;
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The height comes from the main window manager's panel height, and the list takes
            // this control's width.
            this.Height = MainWindowManager.CreateInstence().PanelHeigth;
            ImageListView.Width = this.Width;
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null)
            {
                if (vm.IsPlayTips)
                {
                    //播放完美播放小提示信息
                    PlayTipsInfo();
                }

                if (vm._ipod != null)
                {
                    IPod ipod = vm._ipod;
                    // The time layout menu item is hidden for non-AirSync devices unless the album
                    // is the camera roll; AirSync devices always keep it.
                    if (!ipod.DeviceInfo.IsAirSync)
                    {
                        if (vm._photoAlbum.Type != PhotoAlbumType.CameraRoll)
                        {
                            this.MenuTime.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                }
            }
            //鼠标拖动,创建图片拖动效果
            ImageListView.DragProcessEvent += new DragSelectListBox.DragProcessHandler(ImageListView_DragProcessEvent);

            // Margin is -2 when the add-to-album button is hidden and 6 when it is shown; it is
            // set only here, so later visibility changes leave it as it is.
            if (addToAlbumBtn.Visibility != System.Windows.Visibility.Visible)
            {
                viewMenuBtn.Margin = new Thickness(-2, 0, 0, 0);
            }
            else
            {
                viewMenuBtn.Margin = new Thickness(6, 0, 0, 0);
            }
        }

        void ImageListView_DragProcessEvent(DragProcess process)
        {
            // Stored for MouseMove and KeyUp, which both wait for DragProcess.None.
            _process = process;
        }

        private void ImageListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            object source = e.OriginalSource;
            // Presses on a Rectangle return before the start point is updated, so the previous
            // press point stays in effect.
            if (source is Rectangle)
            {
                return;
            }
            // The start point is recorded for every left press, also one that makes the first
            // selection, so the threshold in MouseMove measures from this press.
            if (e.ChangedButton == MouseButton.Left)
            {
                _lastMouseDown = e.GetPosition(this);
            }
        }

        private void listviewmenu_Opened(object sender, RoutedEventArgs e)
        {
            ContextMenu cm = sender as ContextMenu;
            // The flag copies IsOpen at the moment the menu opens; Closed clears it.
            _isRight = cm.IsOpen;

        }

        private void listviewmenu_Closed(object sender, RoutedEventArgs e)
        {
            _isRight = false;
        }

        private void ImageListView_MouseMove(object sender, MouseEventArgs e)
        {
            object source = e.OriginalSource;
            // Dragging a Thumb, such as a scrollbar's, never starts a file drag.
            if (source is System.Windows.Controls.Primitives.Thumb)
            {
                return;
            }
            bool IsMainWindowLeave = MainWindowManager.CreateInstence().IsLeave;
            Debug.WriteLine("Is Leave Main Window:" + IsMainWindowLeave);
            // All four conditions must hold: left button down, no rubber-band selection, no drag
            // already running, and the context menu closed.
            if (e.LeftButton == MouseButtonState.Pressed && _process == DragProcess.None && !_isStartDray && !_isRight)
            {
                IList selectItems = ImageListView.SelectedItems;
                if (selectItems != null && selectItems.Count > 0)
                {
                    currentPosition = e.GetPosition(this);
                    // The threshold is 40 device-independent units on either axis. Press at
                    // (100,100) and move to (130,145): Y differs by 45, so the drag begins. A move
                    // to (130,130) does not start it.
                    if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 40 ||
                        Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 40))
                    {
                        // Set before DoDragDrop, which blocks until the drop ends, and cleared
                        // after it returns.
                        _isStartDray = true;
                        // The selected photos are copied to a fresh temp folder and those copies
                        // are dragged out as files.
                        string dragPath = GetDragTempFilePath();
                        if (!string.IsNullOrEmpty(dragPath))
                        {
                            // This removes the album temp folder itself; CopyFileToTempFolder
                            // recreates it before copying, so the folder holds only this drag's
                            // files.
                            DeleteFolderContent(dragPath);
                            // The file list is whatever the copy produced. When nothing was
                            // copied, for example on a non-AirSync device, it is empty and no drag
                            // starts.
                            string[] files = Directory.GetFiles(CopyFileToTempFolder(selectItems));
                            if (files.Length > 0)
                            {
                                // The copies are offered as FileDrop paths with the Copy effect;
                                // this call blocks until the target accepts or the drag is
                                // cancelled.
                                DragDrop.DoDragDrop(ImageListView, new DataObject(DataFormats.FileDrop, files), DragDropEffects.Copy);
                            }
                        }
                        _isStartDray = false;
                    }

                }
            }
        }

        /// <summary>
        /// Builds TempFilesPath combined with the album's export name and creates that folder.
        /// Returns "" when there is no view model or album, which MouseMove treats as no drag.
        /// </summary>
        private string GetDragTempFilePath()
        {
            string AlbumTempPath = "";
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null && vm._photoAlbum != null)
            {
                string ExportAlbumName = GetExportAlbumName(vm._photoAlbum);
                // An empty album name, from an unlisted album type or an untitled regular album,
                // falls back to a localized placeholder name.
                if (string.IsNullOrEmpty(ExportAlbumName))
                    ExportAlbumName = LanguageResManager.GetResourceValue("Export_NoAlbumName");
                AlbumTempPath = System.IO.Path.Combine(_ipod.Session.TempFilesPath, ExportAlbumName);
                System.IO.Directory.CreateDirectory(AlbumTempPath);
            }
            return AlbumTempPath;
        }

        /// <summary>
        /// 拖动导出先复制至临时目录
        /// </summary>
        /// <param name="selectItems">所选图片列表</param>
        /// <returns></returns>
        private string CopyFileToTempFolder(IList selectItems)
        {
            string AlbumTempPath = "";
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null && vm._photoAlbum != null)
            {
                string ExportAlbumName = GetExportAlbumName(vm._photoAlbum);
                if (string.IsNullOrEmpty(ExportAlbumName))
                    ExportAlbumName = LanguageResManager.GetResourceValue("Export_NoAlbumName");
                string TempAlbumPath = System.IO.Path.Combine(_ipod.Session.TempFilesPath, ExportAlbumName);
                // Needed because DeleteFolderContent removed the folder; without it the copies
                // would have no target directory.
                System.IO.Directory.CreateDirectory(TempAlbumPath);
                AlbumTempPath = TempAlbumPath;
                foreach (object obj in selectItems)
                {
                    PhotosInfoViewModel vmInfo = obj as PhotosInfoViewModel;
                    // Files are copied only for AirSync devices; for other devices the folder is
                    // left empty and no drag takes place.
                    if (_ipod.DeviceInfo.IsAirSync) //如果是Wifi同步
                    {
                        //该code检查该图片文件是否存在而后再进行复制。
                        if (vmInfo != null)
                        {
                            string PhotoDirectory = vmInfo.PhotoItem.Directory;
                            string PhotoFileName = vmInfo.PhotoItem.Filename;
                            string DevicePhotoPath = System.IO.Path.Combine(PhotoDirectory, PhotoFileName);
                            // Each copy keeps its device file name, placed directly in the album
                            // temp folder.
                            string TempPhotoFilePath = System.IO.Path.Combine(TempAlbumPath, PhotoFileName);
                            // Photos that are missing on the device are skipped rather than
                            // failing the whole drag.
                            if (_ipod.FileSystem.FileExists(DevicePhotoPath))
                            {
                                _ipod.FileSystem.CopyFileFromDevice(DevicePhotoPath, TempPhotoFilePath);
                            }
                        }
                    }
                }
            }
            return AlbumTempPath;
        }

        /// <summary>
        /// 获取当前专辑的名称
        /// </summary>
        /// <param name="AlbumItem">当前专辑实体类</param>
        /// <returns>专辑名称</returns>
        private string GetExportAlbumName(PhotoAlbum AlbumItem)
        {
            string AlbumName = "";
            switch (AlbumItem.Type)
            {
                case PhotoAlbumType.CameraRoll:
                    AlbumName = LanguageResManager.GetResourceValue("CameraRoll_Album_Name");
                    break;
                case PhotoAlbumType.PhotoStream:
                    AlbumName = LanguageResManager.GetResourceValue("PhotoStream_Album_Name");
                    break;
                case PhotoAlbumType.PhotosApp:
                    AlbumName = LanguageResManager.GetResourceValue("AllPhoto_Album_Name");
                    break;
                case PhotoAlbumType.RegularAlbum:
                    AlbumName = AlbumItem.Title;
                    break;
            }
            return AlbumName;
        }

        /// <summary>
        /// Deletes the top-level files, then the folder. Directory.Delete here is non-recursive and
        /// throws if a subfolder remains or if the folder does not exist. GetDragTempFilePath
        /// creates the folder just before this call.
        /// </summary>
        private void DeleteFolderContent(string FolderPath)
        {
            string[] files = Directory.GetFiles(FolderPath);
            if (files != null && files.Count() > 0)
            {
                foreach (string file in files)
                {
                    // Checking existence again skips files that disappeared between listing and
                    // deleting.
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
            Directory.Delete(FolderPath);
        }

        private void PhotoListView_DragEnter(object sender, DragEventArgs e)
        {
            // File drops show the Link cursor; anything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.Link;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// 拖动导入,从Windows到PhotoTrans
        /// </summary>
        private void PhotoListView_Drop(object sender, DragEventArgs e)
        {
            // Dropped paths are read here on the UI thread, while the drag data is still valid.
            // Folders are expanded on a new thread. Only the CommonImport call is marshalled back
            // to the UI thread.
            Array DropFiles = e.Data.GetData(DataFormats.FileDrop) as Array;
            Thread th = new Thread(delegate()
                {
                    // Data without a FileDrop array, or with an empty one, ends the thread without
                    // importing.
                    if (DropFiles != null && DropFiles.Length > 0)
                    {
                        //获取拖动文件列表
                        List<string> PathList = new List<string>();
                        foreach (object o in DropFiles)
                        {
                            string fileName = o.ToString();
                            PathList.Add(fileName);
                        }
                        //获取Pop支持的指定图片类型的文件列表
                        List<string> ImagePathList = new List<string>();
                        foreach (string filePath in PathList)
                        {
                            //是文件
                            if (File.Exists(filePath))
                            {
                                ImagePathList.Add(filePath);
                            }
                            //是文件夹
                            else if (Directory.Exists(filePath))
                            {
                                List<string> PicList = CommonTools.GetPictureFile(filePath);
                                if (PicList != null && PicList.Count > 0)
                                {
                                    ImagePathList.AddRange(PicList);
                                }
                            }
                        }
                        //显示导入界面
                        Application.Current.Dispatcher.Invoke(new Action(delegate()
                        {
                            PhotosViewModel vm = this.DataContext as PhotosViewModel;
                            if (vm != null)
                            {
                                // The collected paths may be empty when the drop held only folders
                                // without pictures; the empty list is still passed to
                                // CommonImport.
                                vm.CommonImport(ImagePathList.ToArray(), "");
                            }
                        }));
                    }


                });
            th.Start();
        }

        #region User interface interaction events

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The list fills the space under the toolbar: a height of 600 with a 40-high toolbar
            // gives 560.
            ImageListView.Height = e.NewSize.Height - this.ToolBarBorder.ActualHeight;
        }

        private void viewMenuBtn_Click(object sender, RoutedEventArgs e)
        {
            // The menu is opened first and then anchored below the view button at a fixed width of
            // 80.
            this.MenuItmes.IsOpen = true;
            this.MenuItmes.PlacementTarget = viewMenuBtn;
            this.MenuItmes.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.MenuItmes.Width = 80;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            // The Tag selects the layout, so every item wired to this handler needs a non-null
            // Tag.
            string itemTag = item.Tag.ToString();
            switch (itemTag)
            {
                // Grid layout: all groups are expanded so no photo stays hidden, the group show
                // and hide menu items are hidden, and the wrap style is applied.
                case "view":
                    ControlButtonState(Visibility.Visible);
                    ShowAllCollapsedPhotos();
                    this.lineBorder.Visibility = Visibility.Collapsed;
                    this.PhotoList.Visibility = Visibility.Hidden;
                    this.ImageListView.Visibility = Visibility.Visible;
                    this.hideallmenu.Visibility = Visibility.Hidden;
                    this.showallmenu.Visibility = Visibility.Hidden;
                    this.separator.Visibility = Visibility.Hidden;
                    ImageListView.SetResourceReference(DragSelectListBox.StyleProperty, "WrapListStyle");
                    break;
                // List layout: groups are expanded, the import, add and delete buttons are
                // collapsed, and PhotoList is filled with photo entries only.
                case "list":
                    ShowAllCollapsedPhotos();
                    ControlButtonState(Visibility.Collapsed);
                    this.lineBorder.Visibility = Visibility.Collapsed;
                    this.PhotoList.Visibility = Visibility.Visible;
                    this.ImageListView.Visibility = Visibility.Hidden;
                    LoadPhotoListCollection();
                    break;
                // Time layout: the group menu items return and the time style is applied; groups
                // keep their current expanded or collapsed state.
                case "time":
                    ControlButtonState(Visibility.Visible);
                    this.lineBorder.Visibility = Visibility.Visible;
                    this.PhotoList.Visibility = Visibility.Hidden;
                    this.ImageListView.Visibility = Visibility.Visible;
                    this.hideallmenu.Visibility = Visibility.Visible;
                    this.showallmenu.Visibility = Visibility.Visible;
                    this.separator.Visibility = Visibility.Visible;
                    ImageListView.SetResourceReference(DragSelectListBox.StyleProperty, "TimeListStyle");
                    break;
                default:
                    break;
            }
            this.MenuItmes.IsOpen = false;
        }

        /// <summary>
        /// Shows or hides the import, add-to-album and delete toolbar buttons through the view
        /// model's visibility properties.
        /// </summary>
        private void ControlButtonState(Visibility visible)
        {
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null)
            {
                vm.ImportVis = visible;
                vm.AddToAlbumVis = visible;
                vm.DeleteVis = visible;
            }
        }

        private void ShowAllCollapsedPhotos()
        {
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null)
            {
                vm.HideOrShowAllAreaPhotos(true);
            }
        }

        /// <summary>
        /// Fills PhotoList with entries whose IsPhotoLineHeigth and IsPhotoLineWidth are both 0. An
        /// empty or missing collection, or no such entries, sets the source to null.
        /// </summary>
        private void LoadPhotoListCollection()
        {
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null && vm.PhotoCollection != null && vm.PhotoCollection.Count > 0)
            {
                var CurrentPhotos = from p in vm.PhotoCollection
                                    where p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0
                                    select p;
                if (CurrentPhotos != null && CurrentPhotos.Count() > 0)
                {
                    this.PhotoList.ItemsSource = CurrentPhotos;
                }
                else
                {
                    this.PhotoList.ItemsSource = null;
                }

            }
            else
            {
                this.PhotoList.ItemsSource = null;
            }
        }

        /// <summary>
        /// 进入主界面产生提示效果
        /// </summary>
        private void PlayTipsInfo()
        {
            // The name is registered only so that SetTargetName can resolve it within TunefulTips
            // when Begin runs; it is removed again right after.
            this.TunefulTips.RegisterName("TipsPanel", this.TunefulTips);

            Thickness startarea = TunefulTips.Margin;
            Thickness endarea = new Thickness(0);

            // Slides the tip panel from its current margin to 0 over 0.6 seconds; the completed
            // handler schedules the slide back out.
            ThicknessAnimation slideAnim = new ThicknessAnimation(startarea, endarea, new Duration(TimeSpan.FromSeconds(0.6)));
            Storyboard.SetTargetName(slideAnim, "TipsPanel");
            Storyboard.SetTargetProperty(slideAnim, new PropertyPath(FrameworkElement.MarginProperty));
            Storyboard PopStory = new Storyboard();
            PopStory.Children.Add(slideAnim);
            PopStory.Completed += new EventHandler(TipsAnimation_Completed);

            PopStory.Begin(TunefulTips, true);

            this.TunefulTips.UnregisterName("TipsPanel");
        }

        void TipsAnimation_Completed(object sender, EventArgs e)
        {
            // Each completion creates its own timer, and the tick handler stops it, so the panel
            // hides once, 5 seconds after it has slid in.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Tick += new EventHandler(CloseTipsTick);
            timer.Interval = TimeSpan.FromSeconds(5);
            timer.Start();
        }

        private void CloseTipsTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
                this.TunefulTips.RegisterName("TipsPanel", this.TunefulTips);

                Thickness startarea = new Thickness(0);
                // Slides the panel up to a top margin of -30 over 0.6 seconds, using the same
                // temporary name registration as PlayTipsInfo.
                Thickness endarea = new Thickness(0, -30, 0, 0);

                ThicknessAnimation slideAnim = new ThicknessAnimation(startarea, endarea, new Duration(TimeSpan.FromSeconds(0.6)));
                Storyboard.SetTargetName(slideAnim, "TipsPanel");
                Storyboard.SetTargetProperty(slideAnim, new PropertyPath(FrameworkElement.MarginProperty));
                Storyboard PopStory = new Storyboard();
                PopStory.Children.Add(slideAnim);

                PopStory.Begin(TunefulTips, true);

                this.TunefulTips.UnregisterName("TipsPanel");
            }
        }
        //时间分组checkbox
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                if (cb.Tag != null)
                {
                    // The Tag holds the time group number; the checkbox's new state selects or
                    // deselects every photo in that group.
                    int groupnum = Convert.ToInt32(cb.Tag);
                    bool selected = cb.IsChecked.Value;
                    photovm.SelectTimeAreaPhotos(groupnum, selected);
                }
            }
        }

        /// <summary>
        /// Changes the select-all and unselect-all menu items only when the count of entries whose
        /// IsSelected equals ischeck matches the count of photo entries. With 10 photos all
        /// selected and 2 other entries unselected, 10 equals 10, so select-all is disabled.
        /// Otherwise both items stay as they were.
        /// </summary>
        private void CheckIsSelectAllPhoto(bool ischeck)
        {
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm == null)
            {
                return;
            }

            var currentselectphotos = from p in vm.PhotoCollection
                                      where p.IsSelected == ischeck
                                      select p;

            if (currentselectphotos != null && currentselectphotos.Count() > 0)
            {
                var allphotos = from p in vm.PhotoCollection
                                where p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0
                                select p;
                if (allphotos != null && allphotos.Count() > 0)
                {
                    if (currentselectphotos.Count() == allphotos.Count())
                    {
                        if (ischeck)
                        {
                            this.selectallmenu.IsEnabled = false;
                            this.unselectallmenu.IsEnabled = true;
                        }
                        else
                        {
                            this.selectallmenu.IsEnabled = true;
                            this.unselectallmenu.IsEnabled = false;
                        }
                    }
                }
            }
        }

        //时间分组header
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button bt = sender as Button;
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                if (bt.Tag != null)
                {
                    // The Tag holds the group number to expand or collapse.
                    int groupnum = Convert.ToInt32(bt.Tag);
                    PulldownTimePhoto(bt, photovm, groupnum);
                }
            }
        }

        /// <summary>
        /// 时间视图下的相册展开和收缩
        /// </summary>
        private void PulldownTimePhoto(Button button, PhotosViewModel photovm, int groupnum)
        {
            if (photovm.PhotoCollection != null && photovm.PhotoCollection.Count > 0)
            {
                var CurrentGroupPhotos = from p in photovm.PhotoCollection
                                         where p.PhotoGroup == groupnum
                                         select p;
                var CurrentGroupVisPhotos = from p in photovm.PhotoCollection
                                            where p.PhotoGroup == groupnum && p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0
                                            select p;
                if (CurrentGroupVisPhotos != null && CurrentGroupVisPhotos.Count() > 0)
                {
                    bool isvis = false;
                    if (CurrentGroupVisPhotos.First().PhotoContentVis == Visibility.Visible)
                    {
                        isvis = false;
                    }
                    else
                    {
                        isvis = true;
                    }
                    photovm.ShowOrHiedTimeAreaPhotos(groupnum, isvis, CurrentGroupPhotos);
                }
            }
        }
        #endregion

        private void MenuItem_Check_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                if (item.Tag != null)
                {
                    int groupnum = Convert.ToInt32(item.Tag);
                    // The header text serves as the state: when it equals the c1 resource string
                    // the group is selected and the header switches to c2, otherwise the group is
                    // deselected and the header switches back. A header holding any other text is
                    // treated as c2.
                    string selectstr = LanguageResManager.GetResourceValue("photo_view_list_menu_c1");
                    if (item.Header.ToString() == selectstr)
                    {
                        photovm.SelectTimeAreaPhotos(groupnum, true);
                        item.Header = LanguageResManager.GetResourceValue("photo_view_list_menu_c2");
                    }
                    else
                    {
                        photovm.SelectTimeAreaPhotos(groupnum, false);
                        item.Header = LanguageResManager.GetResourceValue("photo_view_list_menu_c1");
                    }

                }
            }
        }

        private void camenu_Click(object sender, RoutedEventArgs e)
        {
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                // Selects every photo through the view model and ticks the list layout's
                // select-all checkbox, if it has loaded, to match.
                photovm.SelectAllPhotos(true);
                if (_listAllCheckBox != null)
                {
                    _listAllCheckBox.IsChecked = true;
                }
            }
        }

        private void ucamenu_Click(object sender, RoutedEventArgs e)
        {
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                // Same as the select-all item, with false.
                photovm.SelectAllPhotos(false);
                if (_listAllCheckBox != null)
                {
                    _listAllCheckBox.IsChecked = false;
                }
            }
        }

        private void s_menu_Click(object sender, RoutedEventArgs e)
        {
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                // Expands every time group.
                photovm.HideOrShowAllAreaPhotos(true);
            }
        }

        private void h_menu_Click(object sender, RoutedEventArgs e)
        {
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                // Collapses every time group.
                photovm.HideOrShowAllAreaPhotos(false);
            }
        }

        private void StackPanel_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks right presses within this panel handled, so ordinary handlers further along
            // the route do not process them.
            e.Handled = true;
        }

        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The sender is cast to WrapPanel, so this handler only acts when it is attached to a
            // WrapPanel whose Tag holds a group number.
            WrapPanel panel = sender as WrapPanel;
            PhotosViewModel photovm = this.DataContext as PhotosViewModel;
            if (photovm != null)
            {
                if (panel.Tag != null)
                {
                    int groupnum = Convert.ToInt32(panel.Tag);
                    if (photovm.PhotoCollection != null && photovm.PhotoCollection.Count > 0)
                    {
                        var CurrentGroupPhotos = from p in photovm.PhotoCollection
                                                 where p.PhotoGroup == groupnum
                                                 select p;
                        if (CurrentGroupPhotos != null && CurrentGroupPhotos.Count() > 0)
                        {
                            // Unlike the header button, the direction here comes from the group's
                            // last entry, whatever its kind: visible means collapse, otherwise
                            // expand.
                            PhotosInfoViewModel lastDateItem = CurrentGroupPhotos.Last();
                            bool isvis = false;
                            if (lastDateItem.PhotoContentVis == Visibility.Visible)
                            {
                                isvis = false;
                            }
                            else
                            {
                                isvis = true;
                            }
                            photovm.ShowOrHiedTimeAreaPhotos(groupnum, isvis, CurrentGroupPhotos);
                        }
                    }
                }
            }
            // The press is always handled, so clicking the group area never changes the list
            // selection.
            e.Handled = true;
        }

        private void allcheck_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chk = sender as CheckBox;
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null && vm.PhotoCollection != null && vm.PhotoCollection.Count > 0)
            {
                // Sets IsSelected on every entry in the collection, including non-photo entries,
                // and leaves the list box's SelectedItems unchanged.
                foreach (PhotosInfoViewModel viewmodel in vm.PhotoCollection)
                {
                    viewmodel.IsSelected = chk.IsChecked.Value;
                }
            }
        }

        private void ContentBorder_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Border clickBorder = sender as Border;

            // A double-click opens the preview; any other click count goes to the selection branch
            // below.
            if (e.ClickCount == 2)
            {
                PhotosViewModel vm = this.DataContext as PhotosViewModel;
                if (vm != null && vm.PhotoCollection != null)
                {
                    // The Tag holds the photo's PhotosKey; a missing Tag gives 0.
                    int ImageKey = (clickBorder.Tag != null) ? Convert.ToInt32(clickBorder.Tag) : 0;

                    // Only photo entries with a PhotoItem are searched, and the first whose key
                    // matches is opened.
                    var CurrentPhotos = from p in vm.PhotoCollection
                                        where p.PhotoItem != null
                                                && p.IsPhotoLineHeigth == 0 && p.IsPhotoLineWidth == 0
                                        select p;
                    if (CurrentPhotos != null && CurrentPhotos.Count() > 0)
                    {
                        var currentPhoto = from p in CurrentPhotos
                                           where p.PhotosKey == ImageKey
                                           select p;
                        if (currentPhoto != null && currentPhoto.Count() > 0)
                        {

                            try
                            {
                                PhotosInfoViewModel clickVM = currentPhoto.First();

                                //预览界面
                                if (clickVM.PhotoItem.Type == Photo.PhotoType.Image)
                                {
                                    PreviewView imageView = new PreviewView(clickVM, vm._ipod);
                                    // The preview receives only image entries, so moving through
                                    // it skips videos; a double-clicked video shows a message
                                    // instead.
                                    var PhotoList = from p in CurrentPhotos
                                                    where p.PhotoItem.Type == Photo.PhotoType.Image
                                                    select p;
                                    PerviewViewViewModel tmpPicviewer = new PerviewViewViewModel(PhotoList, clickVM, vm._ipod);
                                    MainWindow window = MainWindowManager.CreateInstence().MainWindowObject;
                                    // The main window becomes the dialog's owner when available;
                                    // otherwise the dialog is set Topmost.
                                    if (window != null)
                                    {
                                        imageView.Owner = window;
                                    }
                                    else
                                    {
                                        imageView.Topmost = true;
                                    }
                                    imageView.DataContext = tmpPicviewer;
                                    // ShowDialog blocks this handler until the preview closes.
                                    imageView.ShowDialog();
                                }
                                else
                                {
                                    string VideoFileTips = LanguageResManager.GetResourceValue("photo_video_file");
                                    CommonTools.MessageTips(VideoFileTips);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception while opening the preview is logged and not
                                // rethrown, so a failed preview leaves the view usable.
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Exception);
                            }
                        }
                    }
                }

            }
            else
            {
                IList selectItems = ImageListView.SelectedItems;
                // The list item never sees this handled press, so an unselected photo is selected
                // here; a selected one keeps the selection for dragging out.
                if (!selectItems.Contains(clickBorder.DataContext))
                {
                    ImageListView.SelectedItem = clickBorder.DataContext;
                }
                e.Handled = true;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Holding Ctrl switches the list to Ctrl drag-select mode.
                ImageListView.IsCtrlDragSelect = true;
            }
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl || e.Key == Key.RightCtrl)
            {
                // Releasing Ctrl during a rubber-band selection leaves the mode on; it stays on
                // until a later Ctrl release happens while the list reports DragProcess.None.
                if (_process == DragProcess.None)
                {
                    ImageListView.IsCtrlDragSelect = false;
                }
            }
        }

        private void SelectListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Copies the list box selection into each entry's IsSelected and highlight, which the
            // templates and view model read.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object selected in e.AddedItems)
                {
                    PhotosInfoViewModel itemViewModel = selected as PhotosInfoViewModel;
                    if (itemViewModel != null)
                    {
                        // Only photo entries become selected; any other entry picked up by the
                        // selection gets IsSelected false and no highlight.
                        if (itemViewModel.IsPhotoLineHeigth == 0 && itemViewModel.IsPhotoLineWidth == 0)
                        {
                            itemViewModel.IsSelected = true;
                            // The highlight is shown only for entries whose IsShowPhoto is true,
                            // although IsSelected is set either way.
                            if (itemViewModel.IsShowPhoto)
                            {
                                itemViewModel.PhotoBgVis = Visibility.Visible;
                            }
                        }
                        else
                        {
                            itemViewModel.IsSelected = false;
                            itemViewModel.PhotoBgVis = Visibility.Collapsed;
                        }
                    }
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object selected in e.RemovedItems)
                {
                    PhotosInfoViewModel itemViewModel = selected as PhotosInfoViewModel;

                    if (itemViewModel != null)
                    {
                        // Deselected entries lose both the flag and the highlight.
                        itemViewModel.IsSelected = false;
                        itemViewModel.PhotoBgVis = Visibility.Collapsed;
                    }
                }
            }
            PhotosViewModel vm = this.DataContext as PhotosViewModel;
            if (vm != null)
            {
                // Refreshes the bottom status text after every change in the selection.
                vm.UpdateBottomTips();
            }
        }

        private void allcheck_Loaded(object sender, RoutedEventArgs e)
        {
            // Captured so the select and unselect menu handlers can update this checkbox.
            _listAllCheckBox = sender as CheckBox;
        }



    }
}
