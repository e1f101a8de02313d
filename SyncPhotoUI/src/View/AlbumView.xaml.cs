/*
 * Code-behind for the album list: it turns double-clicks, drag-and-drop of files and selection
 * changes into calls on the AlbumViewModel found in DataContext. When the view loads, a one-shot
 * one-second timer checks for albums with AlbumKind 2. If it finds any, a tip banner slides in,
 * stays for five seconds, then slides out. Both slides are margin animations on TunefulTips,
 * chained through the storyboard's Completed event and a second timer. Selection is kept in two
 * places, the ListView and each item's IsSelected flag, and the handlers keep them in step.
 */
using SyncPhotoUI.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Media.Animation;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// AlbumView.xaml 的交互逻辑
    /// </summary>
    public partial class AlbumView : UserControl
    {
        public AlbumView()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Reacts only to the second click of a double-click, so single clicks still select
        /// normally. A positive AlbumKey opens details by key alone. A key of zero or below opens
        /// details only when the item is a null album, and then the item is passed along too. Any
        /// other item with such a key is ignored.
        /// </summary>
        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)  //双击时
            {
                Border border = sender as Border;
                AlbumViewModel albumViewModel = this.DataContext as AlbumViewModel;
                if (albumViewModel != null && border != null)
                {
                    AlbumInfoViewModel albumInfoViewModel = border.DataContext as AlbumInfoViewModel;
                    if (albumInfoViewModel != null)
                    {
                        int albumKey = albumInfoViewModel.AlbumKey;
                        if (albumKey>0)
                        {
                            albumViewModel.DetailsMethod(albumKey);
                        }
                        else if (albumInfoViewModel.IsNullAlbum)
                        {
                            albumViewModel.DetailsMethod(albumKey, albumInfoViewModel);
                        }
                    }
                }
            }
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Gives the list all the control's height except the toolbar, e.g. new height 600 with
            // a 40 high toolbar leaves 560.
            AlbumListView.Height = e.NewSize.Height-ToolBarBorder.ActualHeight;
        }
        private void AlbumListView_DragEnter(object sender, DragEventArgs e)
        {

            // Only file drops get the link cursor; anything else shows as not droppable.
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
        /// The dropped paths are copied into strings and passed as one array to
        /// GetDeviceSupportAlbum. An empty or non-file drop does nothing.
        /// </summary>
        private void AlbumListView_Drop(object sender, DragEventArgs e)
        {
            Array paths = e.Data.GetData(DataFormats.FileDrop) as Array;
            if (paths != null && paths.Length > 0)
            {
                List<string> pathCollection = new List<string>();
                foreach (object item in paths)
                {
                    string path = item.ToString();
                    pathCollection.Add(path);
                }

                AlbumViewModel albumViewModel = this.DataContext as AlbumViewModel;
                if (albumViewModel != null && pathCollection != null && pathCollection.Count > 0)
                {
                    albumViewModel.GetDeviceSupportAlbum(pathCollection.ToArray());
                }
            }
        }
        /// <summary>
        /// Mirrors the ListView's selection into each item's IsSelected flag. Items added to the
        /// selection are set true and removed items false, so view-model code can read selection
        /// without the control.
        /// </summary>
        private void AlbumListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                foreach (object item in e.AddedItems)
                {
                    AlbumInfoViewModel albumInfoViewModel = item as AlbumInfoViewModel;
                    if (albumInfoViewModel != null)
                    {
                        albumInfoViewModel.IsSelected = true;
                    }
                }
            }
            if (e.RemovedItems != null && e.RemovedItems.Count > 0)
            {
                foreach (object item in e.RemovedItems)
                {
                    AlbumInfoViewModel albumInfoViewModel = item as AlbumInfoViewModel;
                    if (albumInfoViewModel != null)
                    {
                        albumInfoViewModel.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 调用详情方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AlbumListButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike the Border handler, this path makes no check on AlbumKey. A null album sends
            // the key with the item, and every other album sends only the key.
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.DataContext != null && checkBox.DataContext is AlbumInfoViewModel)
            {
                AlbumInfoViewModel albumInfoViewModel = checkBox.DataContext as AlbumInfoViewModel;
                AlbumViewModel albumViewModel = this.DataContext as AlbumViewModel;
                if (albumViewModel != null && albumInfoViewModel != null)
                {
                    if (albumInfoViewModel.IsNullAlbum)
                    {
                        albumViewModel.DetailsMethod(albumInfoViewModel.AlbumKey, albumInfoViewModel);
                    }
                    else
                    {
                        albumViewModel.DetailsMethod(albumInfoViewModel.AlbumKey);
                    }
                }
            }
        }

        /// <summary>
        /// 加载时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The height comes from the shared MainWindowManager's panel height, not from the
            // layout, and the list is sized to match the control's width.
            this.Height = Utilities.MainWindowManager.CreateInstence().PanelHeigth;
            AlbumListView.Width = this.Width;

            // The timer is created on every Loaded event. It runs once, because its first tick
            // stops it, and that one-second delay presumably lets the view model's collection fill
            // before it is checked.
            DispatcherTimer _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(CheckDeviceCreateAlbum);
            _timer.Interval = TimeSpan.FromSeconds(1);
            _timer.Start();
        }

        /// <summary>
        /// 检查是否是手机端创建的相册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CheckDeviceCreateAlbum(object sender, EventArgs e)
        {
            // Stops the timer that raised this tick so the check and the tip run only once per
            // load.
            DispatcherTimer timer = sender as DispatcherTimer;
            if (timer != null)
            {
                timer.Stop();
            }
            AlbumViewModel albumViewModel = this.DataContext as AlbumViewModel;
            if (albumViewModel != null)
            {
                // Where is lazy, so each Count() below runs the filter over AlbumCollection again.
                // One matching album picks the "album_device_1" text and two or more pick
                // "album_device_2".
                IEnumerable<AlbumInfoViewModel> deviceAlbumCollection = albumViewModel.AlbumCollection.Where(a => a.AlbumKind == 2);
                if (deviceAlbumCollection != null && deviceAlbumCollection.Count() > 0)
                {
                    
                    string tips = "";
                    if (deviceAlbumCollection.Count() == 1)
                    {
                        tips = Utilities.LanguageResManager.GetResourceValue("album_device_1");
                    }
                    else
                    {
                        tips = Utilities.LanguageResManager.GetResourceValue("album_device_2");
                    }
                    txtAlbumTips.Text = tips;
                    PlayTipsInfo();
                }
            }
        }

        /// <summary>
        /// 清除选中的相册
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AlbumListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A left-click on the list clears IsSelected on every album that has it. Items are
            // only changed, not removed, so the query over AlbumCollection stays valid while the
            // loop runs.
            AlbumViewModel albumViewModel = this.DataContext as AlbumViewModel;
            if (albumViewModel != null && albumViewModel.AlbumCollection != null)
            {
                IEnumerable<AlbumInfoViewModel> selectedItem = albumViewModel.AlbumCollection.Where(a => a.IsSelected == true);
                if (selectedItem != null && selectedItem.Count() > 0)
                {
                    foreach (AlbumInfoViewModel item in selectedItem)
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// 播放Tips
        /// </summary>
        private void PlayTipsInfo()
        {
            // The name is registered in TunefulTips' own namescope so that the target name set on
            // the animation can be resolved by Begin(TunefulTips). It is unregistered right after
            // Begin, so the next call can register it again without a duplicate name.
            TunefulTips.RegisterName("TipsPanel", TunefulTips);
            // The slide starts from whatever margin the banner has now, presumably off-screen, and
            // ends at zero over 0.6 seconds. Passing true to Begin makes the storyboard
            // controllable.
            Thickness thicknessStart = TunefulTips.Margin;
            Thickness thicknessEnd = new Thickness(0, 0, 0, 0);
            ThicknessAnimation messageAnimation = new ThicknessAnimation(thicknessStart, thicknessEnd, new Duration(TimeSpan.FromSeconds(0.6)));
            Storyboard.SetTargetName(messageAnimation, "TipsPanel");
            Storyboard.SetTargetProperty(messageAnimation, new PropertyPath(MarginProperty));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(messageAnimation);
            // When the slide-in finishes, Completed starts the five-second wait before the banner
            // is hidden.
            storyboard.Completed += new EventHandler(TipsAnimation_Completed);
            storyboard.Begin(TunefulTips, true);
            TunefulTips.UnregisterName("TipsPanel");
        }
        private void TipsAnimation_Completed(object sender, EventArgs e)
        {
            // A new timer for each completed slide-in; CloseTipsTick stops it on its first tick,
            // so it fires once.
            DispatcherTimer _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(CloseTipsTick);
            _timer.Interval = TimeSpan.FromSeconds(5);
            _timer.Start();
        }
        private void CloseTipsTick(object sender, EventArgs e)
        {
            DispatcherTimer _timer = sender as DispatcherTimer;
            if (_timer != null)
            {
                _timer.Stop();
                // Same register, Begin, unregister steps as in PlayTipsInfo. The margin goes from
                // zero to a top of -30, which pulls the banner up and out of view in 0.6 seconds.
                // No Completed handler is attached, so the chain ends here.
                TunefulTips.RegisterName("TipsPanel", TunefulTips);
                Thickness thicknessStart = new Thickness(0, 0, 0, 0);
                Thickness thicknessEnd = new Thickness(0, -30, 0, 0);
                ThicknessAnimation messageAnimation = new ThicknessAnimation(thicknessStart, thicknessEnd, new Duration(TimeSpan.FromSeconds(0.6)));
                Storyboard.SetTargetName(messageAnimation, "TipsPanel");
                Storyboard.SetTargetProperty(messageAnimation, new PropertyPath(MarginProperty));
                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(messageAnimation);
                storyboard.Begin(TunefulTips, true);
                TunefulTips.UnregisterName("TipsPanel");
            }
        }
    }
}
