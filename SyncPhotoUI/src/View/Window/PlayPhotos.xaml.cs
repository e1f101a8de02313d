/*
 * Runs a full-screen slideshow of photos read from a connected device's file system. After the
 * window loads, a background thread hands work back to the UI thread to decode the first photo. A
 * border then grows to fill the primary monitor and the photo fades in. From there, storyboard
 * Completed handlers and a two-second timer repeat a loop: decode the next photo in advance, wait,
 * fade the current one out, swap in the next, and fade it in, wrapping to the first photo after
 * the last. The index, the prefetched image, the storyboards and the first-load flag are shared
 * across these handlers. Closing by button, Escape or double-click stops both storyboards and
 * clears the photo list.
 */
using SyncPhotoUI.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ImobiePodLib;
using System.IO;
using System.Windows.Threading;

namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// 播放照片窗口
    /// </summary>
    public partial class PlayPhotos : System.Windows.Window
    {
        #region 播放照片成员变量

        /// <summary>
        /// Photos to play in order. The list is cleared on close, after which
        /// RecoverAnimation_Completed finds it empty and loads nothing more.
        /// </summary>
        private List<PlayPhotoModel> _playPhotos = null;

        //苹果设备
        private IPod _ipod = null;

        //当前播放照片索引
        private int _playIndex = 0;

        //是否首次加载
        private bool _isInitLoad = true;

        //下一张照片
        private ImageSource _nextImage = null;

        /// <summary>
        /// Set once the first prefetch into _nextImage succeeds. OpacityAnimation_Completed only
        /// swaps images while this is true and _nextImage is set.
        /// </summary>
        private bool _nextLoadFinish = false;

        //屏幕高度
        private double workAreaHeight = 0;

        //屏幕宽度
        private double workAreaWidth = 0;

        //照片动画播放类
        private Storyboard storyboard = null;

        /// <summary>
        /// Storyboard for the opening expand of PerviewBorder. It is kept so that close can stop it
        /// mid-run, and it is nulled once it completes.
        /// </summary>
        private Storyboard bv_storyboard = null;

        /// <summary>
        /// The decoded first photo, held back until the opening expand finishes so that it appears
        /// only on the full-screen border.
        /// </summary>
        private ImageSource firstSource = null;

        #endregion          

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlayPhotos(List<PlayPhotoModel> PlayPhotos,IPod ipod)
        {
            this._ipod = ipod;
            this._playPhotos = PlayPhotos;
            InitializeComponent();
        }                

        #region 事件处理
        /// <summary>
        /// 窗口加载事件
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {          
            //初始化索引
            this._playIndex = 0;
            //获取有效工作区高度
            this.workAreaHeight = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Height;
            // PrimaryMonitorSize is the whole primary display, taskbar included, so the window and
            // the animated border cover the full screen.
            this.workAreaWidth = System.Windows.Forms.SystemInformation.PrimaryMonitorSize.Width;
            this.Width = workAreaWidth;
            this.Height = workAreaHeight;
            this.PerviewBorder.Opacity = 1;                    
            //加载照片
            Thread loadThread = new Thread(()=>
            {
                this.LoadImage();
            });
            // LoadImage only hands its work back through Application.Current.Dispatcher.Invoke, so
            // decoding the first photo still happens on the UI thread; the thread just lets Loaded
            // return before that work runs.
            loadThread.Start();
        }

        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Both storyboards were begun as controllable on their target elements, which is what
            // allows Stop to be called here with the same element.
            if (this.storyboard != null)
            {
                this.storyboard.Stop(this.perviewImg);
                this.storyboard = null;
            }
            if (this.bv_storyboard != null)
            {
                this.bv_storyboard.Stop(this.PerviewBorder);
                this.bv_storyboard = null;
            }
            if (this._playPhotos != null)
            {
                this._playPhotos.Clear();
            }
            this.firstSource = null;
            int maxWorkingSet = 1024000;
            CommonTools.SetWorkingSet(maxWorkingSet);
            this.Close();
        }
        #endregion      

        #region 窗体动画和照片加载效果
        /// <summary>
        /// 加载播放照片
        /// </summary>
        public void LoadImage()
        {
            // For a null or empty list nothing happens: the tips text stays visible and no
            // animation starts.
            if (_playPhotos != null
                 && _playPhotos.Count() > 0)
            {
                //调用UI线程加载第一张图片
                Application.Current.Dispatcher.Invoke(new Action(delegate
                {
                    // Only the first photo goes through this path; later photos come from the
                    // animation loop. If the first photo cannot be decoded, _playIndex stays 0 and
                    // no animation starts.
                    if (this._isInitLoad)
                    {
                        //还没有初始化
                        if (this.LoadPhotoOrgImg(this._playPhotos[this._playIndex]))
                        {
                            // The index now points at the photo to prefetch next, for example 1
                            // after the first of three photos.
                            this._playIndex++;   
                            this.txtTips.Visibility = System.Windows.Visibility.Hidden;
                            this.CloseBtn.Visibility = System.Windows.Visibility.Visible;
                            //开始播放
                            this.PerviewBorder.CornerRadius = new CornerRadius(0);
                            this.BeginViewAnimation();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 开始播放动画
        /// </summary>
        private void BeginViewAnimation()
        {
            // Target names are resolved when Begin runs, so the name is registered just for that
            // call and unregistered afterwards. Registering a name that is still registered would
            // throw, so this pattern lets each cycle reuse the name.
            this.PerviewBorder.RegisterName("BeginView", this.PerviewBorder);
            // All four animations last 0.4 s. They run from the border's current size, opacity and
            // margin to the full screen size, opacity 0.8 and zero margin.
            DoubleAnimation doubleWidthAnimation = new DoubleAnimation(this.PerviewBorder.Width, this.workAreaWidth, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTargetName(doubleWidthAnimation, "BeginView");
            Storyboard.SetTargetProperty(doubleWidthAnimation, new PropertyPath(FrameworkElement.WidthProperty));

            DoubleAnimation doubleHeightAnimation = new DoubleAnimation(this.PerviewBorder.Height, this.workAreaHeight, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTargetName(doubleHeightAnimation, "BeginView");
            Storyboard.SetTargetProperty(doubleHeightAnimation, new PropertyPath(FrameworkElement.HeightProperty));
            
            DoubleAnimation doubleOpacityAnimation = new DoubleAnimation(this.PerviewBorder.Opacity, 0.8, new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTargetName(doubleOpacityAnimation, "BeginView");
            Storyboard.SetTargetProperty(doubleOpacityAnimation, new PropertyPath(OpacityProperty));

            ThicknessAnimation ThicknessMarginAnimation = new ThicknessAnimation(this.PerviewBorder.Margin, new Thickness(0), new Duration(TimeSpan.FromSeconds(0.4)));
            Storyboard.SetTargetName(ThicknessMarginAnimation, "BeginView");
            Storyboard.SetTargetProperty(ThicknessMarginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            
            this.bv_storyboard = new Storyboard();
            this.bv_storyboard.Children.Add(doubleWidthAnimation);
            this.bv_storyboard.Children.Add(doubleHeightAnimation);
            this.bv_storyboard.Children.Add(doubleOpacityAnimation);
            this.bv_storyboard.Children.Add(ThicknessMarginAnimation);
            this.bv_storyboard.Completed += new EventHandler(this.BeginViewAnimation_Completed);
            
            // Passing true makes the storyboard controllable, so the Completed handler and close
            // can Pause, Remove or Stop it on this element.
            this.bv_storyboard.Begin(this.PerviewBorder, true);
            this.PerviewBorder.UnregisterName("BeginView");
        }

        private void BeginViewAnimation_Completed(object sender, EventArgs e)
        {
            // Pause and Remove drop the animated values, so the border would fall back to its base
            // size and margin. The assignments below store the final values as base values to keep
            // the border full screen.
            this.bv_storyboard.Pause(this.PerviewBorder);
            this.bv_storyboard.Remove(this.PerviewBorder);
            this.bv_storyboard = new Storyboard(); 
            ClockGroup clock = sender as ClockGroup; 
            // sender is the storyboard's clock group; the reset and the next step only run when it
            // reports Stopped.
            if (clock.CurrentState == ClockState.Stopped)
            {      
                  //首次播放化动画后重置赋值
                this.PerviewBorder.Width = workAreaWidth;
                this.PerviewBorder.Height = workAreaHeight;
                this.PerviewBorder.Opacity = 1;
                this.PerviewBorder.Margin = new Thickness(0);
                if (this._isInitLoad)
                {
                    // The first photo is shown only now, after the expand; StartRecoverAnimation
                    // then fades it in from opacity 0.
                    this.perviewImg.Source = this.firstSource;
                }
                this.bv_storyboard = null;
                GC.Collect();
                //开始恢复动画
                this.StartRecoverAnimation();
            }
        }

        /// <summary>
        /// //加载播放图片
        /// </summary>
        private bool LoadPhotoOrgImg(PlayPhotoModel PlayPhotoItem)
        {
            bool result = false;
            // A missing file yields the shared cover image. A decode failure yields null, which
            // makes this method return false.
            ImageSource cuImageSource = this.CreateBitmapImage(PlayPhotoItem);
            if (cuImageSource != null)
            {
                if (this._isInitLoad)
                {
                    this.firstSource = cuImageSource;
                }
                else
                {
                    this.perviewImg.Source = cuImageSource;
                }
                //可能当前图片在设备上不存在，这里做一个容错处理
                if (this._ipod.FileSystem.FileExists(PlayPhotoItem.PlayPath))
                {
                    //在此我们做一个特别处理，如果是大图片则将其等比例缩小显示，如果是小图片则显示原始尺寸
                    if (PlayPhotoItem.PhotoHeigth < this.workAreaHeight)
                    {
                        // Example with a screen 1080 pixels high: an 800×600 photo is shown at
                        // 800×600, while a 3024×4032 photo gets a 1080×1080 box.
                        this.perviewImg.Width = PlayPhotoItem.PhotoWidth;
                        this.perviewImg.Height = PlayPhotoItem.PhotoHeigth;
                    }
                    else
                    {
                        this.perviewImg.Height = this.workAreaHeight;
                        this.perviewImg.Width = this.workAreaHeight;
                    }                    
                }
                else
                {
                    // A missing file shows the cover image at a fixed 124×124.
                    this.perviewImg.Width = 124;
                    this.perviewImg.Height = 124;
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// 加载下一张图片
        /// </summary>
        /// <param name="PlayPhotoItem"></param>
        /// <returns></returns>
        private bool LoadNextPhotoOrgImg(PlayPhotoModel PlayPhotoItem)
        {
            bool result = false;
            if (PlayPhotoItem != null)
            {
                // This only decodes into _nextImage; the displayed image is not touched until the
                // fade-out completes.
                ImageSource cuImageSource = this.CreateBitmapImage(PlayPhotoItem); 
                if (cuImageSource != null)
                {
                    this._nextImage = cuImageSource;
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// 创建图片
        /// </summary>
        private ImageSource CreateBitmapImage(PlayPhotoModel PlayPhotoItem)
        {
            string cameraImagePath = PlayPhotoItem.PlayPath;
            int imgOrt = PlayPhotoItem.PhotoOrientation;
            int rotOrt = PlayPhotoItem.RotationOrientation;
            ImageSource cuImageSource = null;
            // When the file is missing, the cover image from PhotoViewManager is returned instead
            // of null.
            if (this._ipod.FileSystem.FileExists(cameraImagePath))
            {
                Stream imageStream = this._ipod.FileSystem.OpenFile(cameraImagePath, FileAccess.ReadWrite);
                if (imageStream != null)
                {
                    try
                    { 
                        cuImageSource = ImageHelper.ReadIosPhotoImage(imageStream, imgOrt, rotOrt);
                    }
                    catch (Exception ex)
                    {
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message),
                                                       ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }          
                    // This line is reached whether decoding succeeded or threw, because the catch
                    // logs the exception and does not rethrow it.
                    imageStream.Close();                
                }
            }
            else
            {
                //文件不存在
                cuImageSource = PhotoViewManager.CreateInstence().CoverBitmapImg;
            }
            return cuImageSource;
        }

        

        /// <summary>
        /// 开始播放动画
        /// </summary>
        private void StartPlayAnimation()
        {
            // Fades the current photo from its present opacity to 0 over one second; the swap to
            // the next photo happens in OpacityAnimation_Completed.
            this.perviewImg.RegisterName("OpacityImage", this.perviewImg);

            DoubleAnimation doubleOpacityAnimation = new DoubleAnimation(this.perviewImg.Opacity, 0, new Duration(TimeSpan.FromSeconds(1)));
            Storyboard.SetTargetName(doubleOpacityAnimation, "OpacityImage");
            Storyboard.SetTargetProperty(doubleOpacityAnimation, new PropertyPath(OpacityProperty));
            
            this.storyboard = new Storyboard();
            this.storyboard.Children.Add(doubleOpacityAnimation);
            this.storyboard.Completed += new EventHandler(this.OpacityAnimation_Completed);

            this.storyboard.Begin(this.perviewImg, true);

            this.perviewImg.UnregisterName("OpacityImage");
        }

        private void OpacityAnimation_Completed(object sender, EventArgs e)
        {  
            // If no prefetched image is ready, the photo stays faded out and the loop does not
            // continue from here.
            if (this._nextLoadFinish && this._nextImage != null)
            {  
                if (this.storyboard != null)
                {
                    this.storyboard.Pause(this.perviewImg);
                    this.storyboard.Remove(this.perviewImg);
                    this.storyboard = new Storyboard();
                    ClockGroup clock = sender as ClockGroup;
                    if (clock.CurrentState == ClockState.Stopped)
                    { 
                        // _nextImage keeps referring to this image until the next prefetch
                        // replaces it.
                        this.perviewImg.Source = this._nextImage;
                        // Photos shorter than the screen height keep their own size; larger ones
                        // get the square screen-height box.
                        if (this._nextImage.Height < this.workAreaHeight)
                        {
                            this.perviewImg.Width = this._nextImage.Width;
                            this.perviewImg.Height = this._nextImage.Height;
                        }
                        else
                        {
                            this.perviewImg.Height = this.workAreaHeight;
                            this.perviewImg.Width = this.workAreaHeight;
                        } 
                        //开始恢复图片
                        this.StartRecoverAnimation();   
                        GC.Collect(); 
                    }                    
                }                
            }           
        }

        /// <summary>
        /// 开始恢复动画
        /// </summary>
        private void StartRecoverAnimation()
        {
            // Uses the same register, Begin, unregister pattern as the other animations, so the
            // name is free for the next cycle.
            this.perviewImg.RegisterName("RecoverAnimation", this.perviewImg);
            double cuTimeSecond = 0;
            // The first fade-in lasts 0.4 s and also clears _isInitLoad, which switches
            // LoadPhotoOrgImg and BeginViewAnimation_Completed to their later-photo behaviour.
            // Every later fade-in lasts 0.6 s.
            if (this._isInitLoad)
            {
                //初始化
                this._isInitLoad = false;
                cuTimeSecond = 0.4;
            }
            else
            {
                cuTimeSecond = 0.6;
            }
            // Starts from 0 rather than the current opacity, so the photo always fades in from
            // fully transparent.
            DoubleAnimation doubleOpacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(cuTimeSecond)));
            Storyboard.SetTargetName(doubleOpacityAnimation, "RecoverAnimation");
            Storyboard.SetTargetProperty(doubleOpacityAnimation, new PropertyPath(OpacityProperty));

            this.storyboard = new Storyboard();
            this.storyboard.Children.Add(doubleOpacityAnimation);
            this.storyboard.Completed += new EventHandler(this.RecoverAnimation_Completed);

            this.storyboard.Begin(this.perviewImg, true);

            this.perviewImg.UnregisterName("RecoverAnimation");
        }

        private void RecoverAnimation_Completed(object sender, EventArgs e)
        {
            if (this._playPhotos != null
                 && this._playPhotos.Count > 0)
            {
                // Wraps after the last photo. With three photos, once index 2 has been prefetched
                // the index is 3, so the next call resets it to 0 and the first photo is
                // prefetched again.
                if (this._playIndex == this._playPhotos.Count)
                {
                    //序列从头开始播放
                    this._playIndex = 0;
                }
                // If the next photo cannot be decoded, no timer starts and the slideshow stays on
                // the current photo.
                if (this.LoadNextPhotoOrgImg(this._playPhotos[this._playIndex]))
                {
                    this._playIndex++;
                    this._nextLoadFinish = true; 
                    // A new timer is created each cycle to keep the photo fully shown for two
                    // seconds before the fade-out; ListenerTwoTick stops it after one tick.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Tick += new EventHandler(this.ListenerTwoTick);
                    timer.Interval = TimeSpan.FromSeconds(2);
                    timer.Start();
                }
            }
        }

        private void ListenerTwoTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // Stopping first makes the timer fire only once; without this, the fade-out would
            // restart every two seconds.
            timer.Stop(); 
            this.StartPlayAnimation();
        }
        #endregion

        /// <summary>
        /// 按Esc键关闭窗口
        /// </summary>
        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape goes through the close button handler, so the storyboards are stopped and the
            // list is cleared before the window closes.
            if (e.Key == Key.Escape)
            {
                this.CloseBtn_Click(sender, e);
            }
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A double-click closes the window the same way as the close button; a single click
            // does nothing.
            if (e.ClickCount == 2)
            {
                this.CloseBtn_Click(sender, e);
            }
        }

    }
}
