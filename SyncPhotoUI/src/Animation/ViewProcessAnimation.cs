/*
 * Switches the main window between its device, photos and not-connected panels with WPF
 * storyboards, either by a fade or by a slide. In the fade path the current panel fades out over
 * one second; its Completed handler collapses it and starts a 0.1 s timer, whose tick fades the
 * target panel in and raises AnimationCompleteEvent. In the slide path the target slides in from
 * the right while the current panel moves and half-fades, all in one storyboard. One shared
 * instance keeps the outgoing and incoming panels and the storyboards in fields that the Completed
 * handlers read back, so a new call replaces what a pending handler will act on. Each
 * StartAnimation reads the window and view model from MainWindowManager first, because the panel
 * lookups return null without a window.
 */
using System;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View;

namespace SyncPhotoUI.Animation
{
    /// <summary>
    /// control view animation
    /// </summary>
    public class ViewProcessAnimation
    {        
        public delegate void AnimationCompleteHandler();        

        /// <summary>
        /// 动画执行完成后触发
        /// </summary>
        public event AnimationCompleteHandler AnimationCompleteEvent;

        /// <summary>
        /// Creates the shared instance on the first call and returns that same instance afterwards,
        /// so every caller shares its panel and storyboard state.
        /// </summary>
        public static ViewProcessAnimation CreateInstence()
        {
            if (_instence == null)
            {
                _instence = new ViewProcessAnimation();
                return _instence;
            }
            else
            {
                return _instence;
            }
        }

        /// <summary>
        /// Window and view model are refreshed by each StartAnimation call; while the window is
        /// null, every animation method returns without doing anything.
        /// </summary>
        private MainWindow _mainwindow = null;
        private SyncPhotoUI.ViewModel.MainWindowViewModel _mainwindowvm = null;

        /// <summary>
        /// 开始执行动画
        /// </summary>
        /// <param name="sliderToView"></param>
        public void StartAnimation(AnimationType animationType,     // 动画类型
            SliderToView sliderToView,                              // 需要展现的视图
            SliderToView currShowView)                              // 当前展现的视图
        {
            // Read before the animation runs because GetAnimationObject maps views to panels of
            // this window.
            _mainwindow = MainWindowManager.CreateInstence().MainWindowObject;
            _mainwindowvm = MainWindowManager.CreateInstence().MainWindowVm;
            // Any AnimationType other than fade takes the slide path.
            if (animationType == AnimationType.fade)
            {
                ViewPanelFadeAnimation(sliderToView, currShowView);
            }
            else
            {
                ViewPanelSlideAnimation(sliderToView, currShowView);
            }
        }

        /// <summary>
        /// Takes the current view from MainWindowManager.CurrShowView and runs the fade path
        /// whatever animationType is passed.
        /// </summary>
        public void StartAnimation(AnimationType animationType,         // 动画类型
                                    SliderToView ToShowView)            // 需要展现的视图
        {
            _mainwindow = MainWindowManager.CreateInstence().MainWindowObject;
            _mainwindowvm = MainWindowManager.CreateInstence().MainWindowVm;
            SliderToView currShowView = MainWindowManager.CreateInstence().CurrShowView;
            ViewPanelFadeAnimation(ToShowView, currShowView);
        }

        /// <summary>
        /// 动画类型-fade
        /// </summary>
        /// <param name="sliderToView"></param>
        /// <param name="currShowView"></param>
        private void ViewPanelFadeAnimation(SliderToView sliderToView, SliderToView currShowView)
        {
            // Only this method takes locker; the Completed handlers, the timer tick and the slide
            // path run without it.
            lock (locker)
            {
                if (_mainwindow == null) return;
                // Holds the panel the previous fade-out was begun on, so that storyboard can be
                // stopped on the same element below.
                Border hideBorder = ShowBorder;
                ShowBorder = GetAnimationObject(currShowView);
                // CurrShowView is set to the target before the lookups are null-checked, so it
                // changes even when a view has no panel.
                MainWindowManager.CreateInstence().CurrShowView = sliderToView;
                SoonShowBorder = GetAnimationObject(sliderToView);
                if (ShowBorder == null || SoonShowBorder == null)return;

                // The target is made visible at opacity 0 so that it stays unseen through the
                // fade-out and its later fade-in starts from 0.
                SoonShowBorder.Opacity = 0;
                SoonShowBorder.Visibility = Visibility.Visible;

                // The name is registered so SetTargetName can resolve when Begin runs, then
                // unregistered right after Begin, because registering a name that is already
                // registered throws on the next call.
                ShowBorder.RegisterName("HidePanel", ShowBorder);
                // Starts from the panel's present opacity, so a panel caught mid-fade continues
                // from its current value to 0.
                DoubleAnimation fadeOutAnimation = new DoubleAnimation(ShowBorder.Opacity, 0, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTargetName(fadeOutAnimation, "HidePanel");
                Storyboard.SetTargetProperty(fadeOutAnimation, new PropertyPath(Border.OpacityProperty));
                // The previous fade-out is stopped on the view it was begun on before it is replaced,
                // so two fade-outs never drive the same opacity and its completion never fires. That
                // view is collapsed as its completion would have done, unless it takes part again.
                if (f_storyboard != null)
                {
                    f_storyboard.Stop(hideBorder);
                    if (hideBorder != null && hideBorder != ShowBorder && hideBorder != SoonShowBorder) hideBorder.Visibility = Visibility.Collapsed;
                    f_storyboard = null;
                }
                f_storyboard = new Storyboard();
                f_storyboard .Children.Add(fadeOutAnimation);

                f_storyboard.Completed+=new EventHandler(FadeAnimation_Completed);
                // Begun as controllable so that Stop, Pause and Remove can act on this element
                // later.
                f_storyboard.Begin(ShowBorder, true);
                ShowBorder.UnregisterName("HidePanel");

                // The background image fades from 0 to 1 over 0.8 s during the fade-out;
                // AnimationOpacityTick later runs it back from 1 to 0.
                _mainwindow.BgImage.RegisterName("Images", _mainwindow.BgImage);
                DoubleAnimation backgroundAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(0.8)));
                Storyboard.SetTargetName(backgroundAnimation, "Images");
                Storyboard.SetTargetProperty(backgroundAnimation, new PropertyPath(Image.OpacityProperty));
                Storyboard backgroundStoryboard = new Storyboard()
                {
                    Children=
                    {
                       backgroundAnimation
                    }
                };
                backgroundStoryboard.Begin(_mainwindow.BgImage, true);
                _mainwindow.BgImage.UnregisterName("Images");
            }
        }

        /// <summary>
        /// Pause and Remove take the animation off the outgoing panel, so the local Opacity and
        /// Visibility set below become its shown values.
        /// </summary>
        private void FadeAnimation_Completed(object sender, EventArgs e)
        {
            f_storyboard.Pause(ShowBorder);
            f_storyboard.Remove(ShowBorder);
            f_storyboard = new Storyboard();
            ClockGroup clock = sender as ClockGroup;
            // The collapse and the delayed fade-in run only when the sending clock reports
            // Stopped.
            if (clock.CurrentState==ClockState.Stopped)
            {
                f_storyboard = null;
                GC.Collect();
                ShowBorder.Visibility = Visibility.Collapsed;
                ShowBorder.Opacity = 0;
                if (SoonShowBorder == null)return;

                // The fade-in waits 0.1 s on a DispatcherTimer; AnimationOpacityTick stops the
                // timer at once, so it fires a single time.
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Tick += new EventHandler(AnimationOpacityTick);
                timer.Interval = TimeSpan.FromSeconds(0.1);
                timer.Start();               
            }
        }

        /// <summary>
        /// 动画执行异常后立即显示
        /// </summary>
        private void OnceAgainOpen()
        {
            // Runs when building the fade-in in AnimationOpacityTick throws, and repeats the same
            // 1 s fade from 0 to 1; it registers a different name because the failed attempt may
            // have left "ShowPanel" registered.
            if (SoonShowBorder != null)
            {
                SoonShowBorder.Opacity = 0;
                SoonShowBorder.Visibility = Visibility.Visible;

                SoonShowBorder.RegisterName("ShowPhotoPanel", SoonShowBorder);
                DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTargetName(fadeInAnimation, "ShowPhotoPanel");
                Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Border.OpacityProperty));
                fs_storyboard = new Storyboard();
                fs_storyboard.Children.Add(fadeInAnimation);
                fs_storyboard.Completed += new EventHandler(FadeShowAnimation_Completed);
                fs_storyboard.Begin(SoonShowBorder, true);
                SoonShowBorder.UnregisterName("ShowPhotoPanel");
            }
        }

        /// <summary>
        /// Stopping the timer first makes this tick a one-shot.
        /// </summary>
        private void AnimationOpacityTick(object sender, EventArgs e)
        {           
            System.Windows.Threading.DispatcherTimer timer = sender as System.Windows.Threading.DispatcherTimer;
            timer.Stop();

            try
            {
                SoonShowBorder.Opacity = 0;
                SoonShowBorder.Visibility = Visibility.Visible;

                SoonShowBorder.RegisterName("ShowPanel", SoonShowBorder);
                DoubleAnimation fadeInAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1)));
                Storyboard.SetTargetName(fadeInAnimation, "ShowPanel");
                Storyboard.SetTargetProperty(fadeInAnimation, new PropertyPath(Border.OpacityProperty));
                fs_storyboard = new Storyboard();
                fs_storyboard.Children.Add(fadeInAnimation);
                fs_storyboard.Completed += new EventHandler(FadeShowAnimation_Completed);
                fs_storyboard.Begin(SoonShowBorder, true);
                SoonShowBorder.UnregisterName("ShowPanel");
            }
            catch (Exception ex)
            {
                // After logging, the fade-in is retried by OnceAgainOpen; an exception thrown
                // there is not caught here.
                ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.ERROR);
                OnceAgainOpen();
            }
            _mainwindow.BgImage.RegisterName("Images", _mainwindow.BgImage);
            // Reverses the fade-out's background animation, from 1 to 0 over 0.8 s.
            DoubleAnimation backgroundAnimation = new DoubleAnimation(1, 0, new Duration(TimeSpan.FromSeconds(0.8)));
            Storyboard.SetTargetName(backgroundAnimation, "Images");
            Storyboard.SetTargetProperty(backgroundAnimation, new PropertyPath(Image.OpacityProperty));
            Storyboard backgroundStoryboard = new Storyboard()
            {
                Children =
                {
                   backgroundAnimation
                }
            };
            backgroundStoryboard.Begin(_mainwindow.BgImage, true);
            _mainwindow.BgImage.UnregisterName("Images");
            // Raised as soon as the fade-in has been started, about 0.1 s after the fade-out ends
            // and before the 1 s fade-in finishes; only the fade path raises it.
            if (AnimationCompleteEvent != null)
            {
                AnimationCompleteEvent();
            }
        }

        /// <summary>
        /// After the animation is removed, Opacity 1 is set as a local value so the panel stays
        /// fully shown without a clock holding it.
        /// </summary>
        private void FadeShowAnimation_Completed(object sender, EventArgs e)
        {
            fs_storyboard.Pause(SoonShowBorder);
            fs_storyboard.Remove(SoonShowBorder);
            fs_storyboard = new Storyboard();
            ClockGroup clock = sender as ClockGroup;
            if (clock.CurrentState == ClockState.Stopped)
            {
                fs_storyboard = null;
                GC.Collect();
                SoonShowBorder.Opacity = 1;
                SoonShowBorder.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 动画类型-slide
        /// </summary>
        /// <param name="sliderToView"></param>
        /// <param name="currShowView"></param>
        private void ViewPanelSlideAnimation(SliderToView sliderToView, SliderToView currShowView)
        {
            // Unlike the fade path, this neither takes the lock nor updates
            // MainWindowManager.CurrShowView.
            if (_mainwindow == null)return;

            ShowBorder = GetAnimationObject(currShowView);
             SoonShowBorder = GetAnimationObject(sliderToView);
            if (ShowBorder == null || SoonShowBorder == null)return;

            //将待展示的视图放在最前端
            Panel.SetZIndex(ShowBorder, 0);            
            Panel.SetZIndex(SoonShowBorder, 1);
            // The incoming panel starts at 0.4 opacity and is animated to 1 with the slide.
            SoonShowBorder.Opacity = 0.4;
            SoonShowBorder.Visibility = Visibility.Visible;
            // A view that was collapsed has no ActualWidth until it is laid out again.
            SoonShowBorder.UpdateLayout();
            // A left margin equal to the panel's own width puts it one width to the right: at
            // width 800 the margin runs from (800,0,0,0) to 0 over 0.7 s.
            SoonShowBorder.Margin = new Thickness(SoonShowBorder.ActualWidth, 0, 0, 0);
            //给视图画面设置动画
            SoonShowBorder.RegisterName("SlidePanel", SoonShowBorder);
            ThicknessAnimation thickAnimation = new ThicknessAnimation(SoonShowBorder.Margin, new Thickness(0, 0, 0, 0), new Duration(TimeSpan.FromSeconds(0.7)));
            Storyboard.SetTargetName(thickAnimation, "SlidePanel");
            Storyboard.SetTargetProperty(thickAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            //给视图画面所在区域设置动画
            SoonShowBorder.RegisterName("SOpacityPanel", SoonShowBorder);
            DoubleAnimation opacityAnimation = new DoubleAnimation(SoonShowBorder.Opacity, 1, new Duration(TimeSpan.FromSeconds(0.7)));
            Storyboard.SetTargetName(opacityAnimation, "SOpacityPanel");
            Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(Image.OpacityProperty));
            //将当前展示的视图的其实坐标设为初始坐标（x，y代表其中心坐标系，方便缩放动画）
            ShowBorder.RegisterName("HidePanel", ShowBorder);
            Thickness hideStartMargin = ShowBorder.Margin;
            // Moves the outgoing panel's left and top edges to its centre: at 800×600 the margin
            // goes to (400,300,0,0) over 0.9 s, while its opacity goes to 0.5.
            Thickness hideEndMargin = new Thickness(ShowBorder.ActualWidth/2,ShowBorder.ActualHeight/2,0,0);
            ThicknessAnimation hideMarginAnimation = new ThicknessAnimation(hideStartMargin, hideEndMargin, new Duration(TimeSpan.FromSeconds(0.9)));
            Storyboard.SetTargetName(hideMarginAnimation, "HidePanel");
            Storyboard.SetTargetProperty(hideMarginAnimation, new PropertyPath(FrameworkElement.MarginProperty));

            ShowBorder.RegisterName("OpacityPanel", ShowBorder);
            DoubleAnimation hideOpacityAnimation = new DoubleAnimation(ShowBorder.Opacity,0.5 , new Duration(TimeSpan.FromSeconds(0.9)));
            Storyboard.SetTargetName(hideOpacityAnimation, "OpacityPanel");
            Storyboard.SetTargetProperty(hideOpacityAnimation, new PropertyPath(Image.OpacityProperty));

            // A single storyboard drives both panels and is begun on SoonShowBorder, so the names
            // registered on ShowBorder must resolve from there; its Completed fires after 0.9 s,
            // when the longest child ends.
            s_storyboard = new Storyboard();
            s_storyboard.Children.Add(thickAnimation);
            s_storyboard.Children.Add(opacityAnimation);
            s_storyboard.Children.Add(hideMarginAnimation);
            s_storyboard.Children.Add(hideOpacityAnimation);
            s_storyboard.Completed += new EventHandler(sliderAnimation_Completed);
            s_storyboard.Begin(SoonShowBorder, true);
            SoonShowBorder.UnregisterName("SlidePanel");
            SoonShowBorder.UnregisterName("SOpacityPanel");
            ShowBorder.UnregisterName("HidePanel");
            ShowBorder.UnregisterName("OpacityPanel");
        }

        /// <summary>
        /// 当动画结束后将动画对象设为新对象展开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void sliderAnimation_Completed(object sender, EventArgs e)
        {
            // Removes the animated values, then pins both panels: the incoming one at margin 0 and
            // opacity 1, the outgoing one reset to margin 0 and opacity 1 but Hidden, ready at
            // full size for a later transition.
            s_storyboard.Pause(SoonShowBorder);
            s_storyboard.Remove(SoonShowBorder);
            s_storyboard = new Storyboard();
            ClockGroup clock = sender as ClockGroup;
            if (clock.CurrentState == ClockState.Stopped)
            {             
                SoonShowBorder.Visibility = Visibility.Visible;
                SoonShowBorder.Opacity = 1;              
                SoonShowBorder.Margin = new Thickness(0);

                ShowBorder.Margin = new Thickness(0);
                ShowBorder.Opacity = 1;
                ShowBorder.Visibility = Visibility.Hidden;
                s_storyboard = null;
                GC.Collect();
            }
        }

        /// <summary>
        /// 根据当前要展示的视图设置展示布局
        /// </summary>
        /// <param name="sliderToView"></param>
        private void SetShowHideView(SliderToView sliderToView)
        {
            // Maps the target view to the view model's visibility flags; NotConnView has no case,
            // so for it nothing changes.
            if (_mainwindowvm == null) return;
            switch (sliderToView)
            {
                case SliderToView.DeviceView:
                    _mainwindowvm.DevicesOptionVisiblity = System.Windows.Visibility.Visible;
                    _mainwindowvm.NotConnectionVisiblity = System.Windows.Visibility.Hidden;
                    _mainwindowvm.PhotosVisiblity = System.Windows.Visibility.Hidden;
                    break;
                case SliderToView.PhotosView:
                    _mainwindowvm.PhotosVisiblity = System.Windows.Visibility.Visible;
                    _mainwindowvm.DevicesOptionVisiblity = System.Windows.Visibility.Hidden;
                    _mainwindowvm.NotConnectionVisiblity = System.Windows.Visibility.Hidden;
                    break;
            }
        }

        /// <summary>
        /// The incoming and outgoing panels, shared by both paths and read back by the Completed
        /// handlers; each call overwrites them.
        /// </summary>
        private Border SoonShowBorder = null;
        private Border ShowBorder=null;        
        /// <summary>
        /// Storyboards for the slide, the fade-out and the fade-in, in that order; each handler
        /// works on the field rather than on the sender, then clears it.
        /// </summary>
        private Storyboard s_storyboard = null;
        private Storyboard f_storyboard = null;
        private Storyboard fs_storyboard = null;

        /// <summary>
        /// 根据参数值获取视图对象
        /// </summary>
        /// <param name="AnimationObj">view</param>
        /// <returns>role view</returns>
        private Border GetAnimationObject(SliderToView AnimationObj)
        {
            // Returns null when there is no window or when the value has no mapped panel; every
            // caller returns early on null.
            Border result = null;
            if (_mainwindow == null)
            {
                return null;
            }
            switch (AnimationObj)
            {
                case SliderToView.DeviceView:
                    result = _mainwindow.DeviceOptionsBorder;
                    break;
                case SliderToView.PhotosView:
                    result = _mainwindow.PhotosBorder;
                    break;
                case SliderToView.NotConnView:
                    result = _mainwindow.NotConnectionBorder;
                    break;
            }
            return result;
        }

        private object locker = new object();
        private static ViewProcessAnimation _instence = null;
    }
}
