/*
 * Runs the startup splash screen. The constructor records a device log path under the app data
 * folder, runs affiliate or MyCommerce setup when their resource flags parse as true, and fades in
 * the splash border. When the fade completes, a one-second DispatcherTimer starts, and the main
 * window and its view model are created, which starts device monitoring. Each timer tick asks the
 * view model whether a device has connected. If none has by the fourth tick, the splash is hidden
 * and the main window is shown modally.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SyncPhotoUI.ViewModel;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using SyncPhotoUI.View;
using ToolsHelper.Tool;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Windows.Controls;
using ToolsHelper.SysLog;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.ViewModel
{
    public class SplashWindowViewModel : ViewModelBase
    {
        public SplashWindow _splashwindow = null;
        private MainWindowViewModel MainWindowVm = null;

        public MainWindow mainwindow = null;
        /// <summary>
        /// Timer interval in seconds, so each tick of the device check is one second apart.
        /// </summary>
        private int _timelength = 1;
        /// <summary>
        /// Counts timer ticks; ListenerTick gives up waiting for a device when this reaches 3.
        /// </summary>
        private int _timevalues = 0;
        Storyboard storyboard = null;
        private string _loadTips = "";
        public string LoadTips
        {
            get
            {
                return _loadTips;
            }
            set
            {
                _loadTips = value;
                OnPropertyChanged("LoadTips");
            }
        }

        /// <summary>
        /// With a null window nothing is set up: no animation, timer or main window.
        /// </summary>
        public SplashWindowViewModel(SplashWindow splashwindow)
        {
            if (splashwindow != null)
            {
				LogMessager.WriteInfo("Get Imobile Device Log Path");
                string appdatapath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
                if (!string.IsNullOrEmpty(appdatapath))
                {
                    string errorlogpathString = Path.Combine(appdatapath, "ErrorLog");

                    // For example, an app data path of C:\Data gives
                    // C:\Data\ErrorLog\imobiledevice.log.
                    ToolsHelper.RegisterInfo.SoftwareInfo.ImobieDevicePath = Path.Combine(errorlogpathString, "imobiledevice.log");
                }
                
                CheckIsAffiliate();
                CheckMycommerce();
                LoadTips = "Starting...";
                _splashwindow = splashwindow;
                StartSplashAnimation();
            }
        }
        void CheckMycommerce()
        {
            string IsMycommerce = LanguageResManager.GetResourceValue("IsMycommerce");
            bool bIsMycommerce = false;
            try
            {
                // Convert.ToBoolean accepts "True" or "false" in any letter case and returns false
                // for null. Any other text throws, which is caught here and treated as false.
                bIsMycommerce = Convert.ToBoolean(IsMycommerce);
            }
            catch (Exception ex)
            {
                bIsMycommerce = false;
            }
            if (bIsMycommerce)
            {
                MycommerceManage.ReadMyCommerceRegistry();
            }
        }
        void CheckIsAffiliate()
        {
            string IsAffiliate = LanguageResManager.GetResourceValue("IsAffiliate");
            bool bIsAffiliate = false;
            try
            {
                // Same parsing rule as CheckMycommerce: only a string that parses as true runs
                // AffiliateInit.
                bIsAffiliate = Convert.ToBoolean(IsAffiliate);
            }
            catch (Exception ex)
            {
                bIsAffiliate = false;
            }
            if (bIsAffiliate)
            {
                AffiliateManage.AffiliateInit();
            }
        }
        public void StartSplashAnimation()
        {

            // The name is registered only around the Begin call and is unregistered right after
            // it.
            _splashwindow.ShadeBorder.RegisterName("ShadeKs", _splashwindow.ShadeBorder);
            _splashwindow.ShadeBorder.VerticalAlignment = VerticalAlignment.Top;

            // Fades the border from fully transparent to fully opaque over 1.3 seconds.
            DoubleAnimation OpacityAnimation = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(1.3)));

            Storyboard.SetTargetProperty(OpacityAnimation, new PropertyPath(Border.OpacityProperty)); //动画应用的目标对象以及属性

            storyboard = new Storyboard();
            storyboard.Children.Add(OpacityAnimation);

            storyboard.Completed += OpacityAnimation_Completed;
            // The final true makes the storyboard controllable, which the Pause and Remove calls
            // in OpacityAnimation_Completed rely on.
            storyboard.Begin(_splashwindow.ShadeBorder, HandoffBehavior.SnapshotAndReplace, true);
            _splashwindow.ShadeBorder.UnregisterName("ShadeKs");

        }

        private void OpacityAnimation_Completed(object sender, EventArgs e)
        {
            storyboard.Pause(_splashwindow.ShadeBorder);
            // Remove clears the animated opacity from the border, which is why Opacity is set back
            // to 1 below.
            storyboard.Remove(_splashwindow.ShadeBorder);
            storyboard.Stop();
            storyboard = new Storyboard();

            ClockGroup group = sender as ClockGroup;

            // The splash only moves on to the timer and the main window when the completed clock
            // reports Stopped.
            if (group.CurrentState == ClockState.Stopped)
            {

                storyboard = null;
                //恢复元素可见度
                _splashwindow.ShadeBorder.Opacity = 1;
                // The timer starts before OpenDeviceListener, but its first tick comes a second
                // later on the same dispatcher. By then MainWindowVm has been assigned, so
                // ListenerTick can use it.
                OpenTimeNumberCheckListener();
                OpenDeviceListener();
            }

        }

        private void OpenDeviceListener()
        {
            mainwindow = new MainWindow();          
            MainWindowManager.CreateInstence().MainWindowObject = mainwindow;

            MainWindowVm = new MainWindowViewModel(mainwindow, this);
            MainWindowVm.MonitorMethod();
        }

        private void OpenTimeNumberCheckListener()
        {
            LoadTips = "Loading Connected Device...";
            DispatcherTimer TimeNumberDispatcherTimer = new DispatcherTimer();
            TimeNumberDispatcherTimer.Tick += ListenerTick;
            TimeNumberDispatcherTimer.Interval = TimeSpan.FromSeconds(_timelength);
            TimeNumberDispatcherTimer.Start();
        }

        private void ListenerTick(Object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // Ticks 0, 1 and 2 check for a connection; the fourth tick, about four seconds in,
            // ends the wait.
            if (_timevalues == 3)
            {
                LoadTips = "Not found Device...";
                timer.Stop();
                // Pauses half a second before switching windows.
                Thread.Sleep(500);
                HideSplashWindowOpenMainWindow();
            }
            else
            {
                if (MainWindowVm.IsDeviceConnMessage == true)
                {
                    // Once a device is reported, the timer stops and the splash stays up. The view
                    // model is told to wait for the device to load.
                    timer.Stop();
                    LoadTips = LanguageResManager.GetResourceValue("NotConnectionView_Connection_Connecting");
                    MainWindowVm.WaitLoadIpod = true;
                }
            }
            _timevalues++;
        }

        /// <summary>
        /// 关闭SplashWindow打开MainWindow
        /// </summary>
        public void HideSplashWindowOpenMainWindow()
        {
			
            // mainwindow is only set after the fade completes, so an earlier call does nothing.
            if (_splashwindow != null && mainwindow != null)
            {
                try
                {
                    //Animation
                    _splashwindow.IsStopAnimation = true;
                    _splashwindow.Hide();

                    if (MainWindowVm != null)
                    {
                        MainWindowVm.LoadConnectionView();
                        mainwindow.DataContext = MainWindowVm;
                        // EjectDownLoadiTunes runs on its own thread so the dialog can open
                        // without waiting for it.
                        Thread t = new Thread(() =>
                        {
                            MainWindowVm.EjectDownLoadiTunes();
                        });
                        t.Start();
                    }

                    Application.Current.Dispatcher.Invoke((Action)(() =>                {
                        // ShowDialog blocks until the main window closes, so the splash window is
                        // closed only afterwards.
                        mainwindow.ShowDialog();
                        _splashwindow.Close();
                    }));
                    
                }
                catch (Exception ex)
                {
                    // Failures are logged with stack trace and message and are not rethrown.
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
        }
    }
}
