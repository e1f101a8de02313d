/*
 * Runs the main window's device life cycle. MonitorMethod first runs a chain of environment
 * checks. When one fails, it records a DowniTunesType reason that EjectDownLoadiTunes later shows
 * as a dialog. When all pass, it subscribes to the connection events and starts listening. Connect
 * callbacks add serials to IpodList. OnIpodFinished, under IsLock, makes the first finished device
 * the active one (connstr, IsLoadView, _ipod), loads its photo albums, and then either fades from
 * the not-connected panel to the device view or hides the splash and shows the main window.
 * Disconnects eject and destroy the device, and when it was the active one they reset that state
 * and fade back to the not-connected view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SysLog = ToolsHelper.SysLog;
using ImobiePodLib.CPod;
using SyncPhotoUI.View;
using SyncPhotoUI.Command;
using SyncPhotoUI.Animation;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Window;
using ImobiePodLib.Parsers.Photo;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel
{
    public class MainWindowViewModel : ViewModelBase
    {

        #region DataMembers

        /// <summary>
        /// Event source for every device callback handled here; MonitorMethod subscribes to it and
        /// starts its listening.
        /// </summary>
        private CIPodConnect _conn = CIPodConnect.GetInstance();
        private CIPodManager _manager = CIPodManager.getInstence();

        /// <summary>
        /// Present window handle
        /// </summary>
        public IntPtr WindowIntPtr = IntPtr.Zero;

        private MainWindow _mainwindow = null;
        /// <summary>
        /// Stays None unless MonitorMethod finds a failing check; EjectDownLoadiTunes shows its
        /// dialog only for a value other than None.
        /// </summary>
        private DowniTunesType downiTunes = DowniTunesType.None;
        private SplashWindowViewModel _splashVm = null;
        /// <summary>
        /// Serial numbers of devices that raised a connect event, without duplicates. When the
        /// active device is removed, ClearValues empties it; when another device is removed, only
        /// that serial is dropped.
        /// </summary>
        public List<string> IpodList = new List<string>();
        /// <summary>
        /// Held by OnMonitorCloseConnected so that disconnects are handled one at a time. It is a
        /// different lock from IsLock, so a removal and OnIpodFinished are not serialized against
        /// each other.
        /// </summary>
        private object locker = new object();

        /// <summary>
        /// Device chosen as active by OnIpodFinished; OpenNotDataBaseWindow reads its serial number
        /// to eject it.
        /// </summary>
        public ImobiePodLib.IPod _ipod = null;
        /// <summary>
        /// Is Failed service
        /// </summary>
        public bool IsFailedService = false;

        /// <summary>
        /// Is photo database damaged
        /// </summary>
        public bool PhotoDBDamage = false;

        /// <summary>
        /// Is device conenctoion message 
        /// </summary>
        public bool IsDeviceConnMessage = false;

        /// <summary>
        /// Set true when any device starts connecting and reset only by ClearValues.
        /// </summary>
        public bool WaitLoadIpod = false;




        /// <summary>
        /// Filled by LoadPhotoData and handed to DeviceViewModel by LoadDeviceView. When
        /// Photos.sqlite is missing it is left as it was, which is null until a first successful
        /// load.
        /// </summary>
        private List<PhotoAlbum> PhotoAlbumList = null;
        private object IsLock = new object();
        /// <summary>
        /// Once true, later OnIpodFinished calls are ignored, so only the first finished device
        /// becomes active. Only ClearValues sets it back to false, when the active device is
        /// removed.
        /// </summary>
        private bool IsLoadView = false;
        /// <summary>
        /// Serial of the active device. RemoveDeviceConnection compares against it to decide
        /// between a full reset and a plain list removal.
        /// </summary>
        private string connstr = "";

        /// <summary>
        /// Each bound property below stores its value and raises PropertyChanged with its own name
        /// so the view refreshes.
        /// </summary>
        private Visibility _notConnectionVisiblity;
        public Visibility NotConnectionVisiblity
        {
            get { return _notConnectionVisiblity; }
            set { _notConnectionVisiblity = value; OnPropertyChanged("NotConnectionVisiblity"); }
        }

        private Visibility _devicesOptionVisiblity;
        public Visibility DevicesOptionVisiblity
        {
            get { return _devicesOptionVisiblity; }
            set { _devicesOptionVisiblity = value; OnPropertyChanged("DevicesOptionVisiblity"); }
        }

        private Visibility _photosVisiblity;
        public Visibility PhotosVisiblity
        {
            get { return _photosVisiblity; }
            set { _photosVisiblity = value; OnPropertyChanged("PhotosVisiblity"); }
        }

        private string _tipsText = "";
        public string TipsText
        {
            get { return _tipsText; }
            set { _tipsText = value; OnPropertyChanged("TipsText"); }
        }

        private NotConnectionViewModel _notConnectionVM;
        public NotConnectionViewModel NotConnectionVM
        {
            get { return _notConnectionVM; }
            set { _notConnectionVM = value; OnPropertyChanged("NotConnectionVM"); }
        }

        private DeviceView _deviceOptionsVM;

        public DeviceView DeviceOptionsVM
        {
            get { return _deviceOptionsVM; }
            set { _deviceOptionsVM = value; OnPropertyChanged("DeviceOptionsVM"); }
        }

        private UserControl _photosFrameView;

        public UserControl PhotosFrameView
        {
            get { return _photosFrameView; }
            set { _photosFrameView = value; OnPropertyChanged("PhotosFrameView"); }
        }

        private ICommand _checkUpdateCommand;

        public ICommand CheckUpdateCommand
        {
            get
            {
                // Each read builds a new RelayCommand that opens the manual update dialog.
                return new RelayCommand(o => ManualCheckUpdateInfo());
            }
            set
            {
                this._checkUpdateCommand = value;
            }
        }


        #endregion

        #region ConstructMethods

        public MainWindowViewModel(MainWindow mainwindow, SplashWindowViewModel splashwindowvm)
        {
            _mainwindow = mainwindow;
            _splashVm = splashwindowvm;
            // The not-connected panel starts collapsed. OnIpodFinished treats that state as the
            // startup case and shows the device through the splash path.
            this.NotConnectionVisiblity = Visibility.Collapsed;
            this.NotConnectionVM = new NotConnectionViewModel();
            // Registers this instance with the MainWindowManager singleton so it can be reached
            // from there.
            MainWindowManager.CreateInstence().MainWindowVm = this;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Load Connection View
        /// </summary>
        public void LoadConnectionView()
        {
            // Changes the value only when it is currently collapsed, so repeated calls raise no
            // extra change notification.
            if (this.NotConnectionVisiblity == Visibility.Collapsed)
            {
                this.NotConnectionVisiblity = Visibility.Visible;
            }

        }

        /// <summary>
        /// Quit Connection View
        /// </summary>
        public void QuitConnectionView()
        {

            if (this.NotConnectionVisiblity == Visibility.Visible)
            {
                this.NotConnectionVisiblity = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// Load Devices Properties View
        /// </summary>
        public void LoadDeviceView(ImobiePodLib.IPod ipod)
        {
            // The current view is recorded before the new view is built. PhotoAlbumList must
            // already have been filled by LoadPhotoData, or DeviceViewModel receives null or the
            // previous device's albums.
            MainWindowManager.CreateInstence().CurrShowView = SliderToView.DeviceView;
            DeviceView deviceView = new DeviceView();

            DeviceViewModel deviceViewModel = new DeviceViewModel(ipod, PhotoAlbumList, this, deviceView);
            this.DeviceOptionsVM = deviceView;
            // The view is published through DeviceOptionsVM first, and its DataContext is then set
            // to the new DeviceViewModel.
            deviceView.DataContext = deviceViewModel;



        }

        /// <summary>
        /// Eject Download iTunes
        /// </summary>
        public void EjectDownLoadiTunes()
        {
           
            // Blocks the calling thread for 800 ms. HideSplashOpenDevice runs this method on its
            // own thread, so the wait does not hold the UI thread.
            Thread.Sleep(800);
            if (this.downiTunes != DowniTunesType.None)
            {
                try
                {
                        Application.Current.Dispatcher.Invoke(new Action(delegate()
                        {
                            // Created inside the dispatcher call because a WPF window must be
                            // built and shown on the UI thread. ShowDialog blocks the dispatcher
                            // call until the user closes it.
                            DownloadiTunesView downloadView = new DownloadiTunesView(this.downiTunes);
                            // The dialog is owned by the main window only when that window is
                            // active; otherwise it is made topmost so it is not hidden behind
                            // other windows.
                            if (this._mainwindow != null && this._mainwindow.IsActive)
                            {
                                downloadView.Owner = this._mainwindow;
                            }
                            else
                            {
                                downloadView.Topmost = true;
                            }
                            downloadView.ShowDialog();

                        }));
               

                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                }
            }
        }

        /// <summary>
        /// Ceck current version is enabled
        /// </summary>
        /// <returns></returns>
        private bool CheckCurrVersionIsEnabled()
        {
            // Returns false only when ConfigReg.ini has a CleanMaxVersion entry for this
            // application and the running version is lower. A missing file or a missing key
            // returns true. For example, AppVersion 2.1.0 against CleanMaxVersion 2.3 gives false,
            // and MonitorMethod then skips all listening.
            bool result = true;
            string iMobieConfigPath = Path.Combine(CommonTools.GetRoamingCatalogue(),@"iMobieConfig\ConfigReg.ini");
            if (!string.IsNullOrEmpty(iMobieConfigPath))
            {
                if (File.Exists(iMobieConfigPath))
                {
                    StringBuilder version = new StringBuilder();
                    ToolsHelper.RegisterInfo.SoftwareInfo softwareinfo  = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                    string appName = ((object)softwareinfo.ProgramBaseInfo.AppName).ToString();
                    // The default is null and the buffer holds up to 300 characters. A missing
                    // section or key leaves the builder empty, which the else branch below
                    // handles.
                    ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(appName, "CleanMaxVersion", null, version, 300, iMobieConfigPath);

                    if (version != null && !string.IsNullOrEmpty(version.ToString()))
                    {

                        string upgradeVer = version.ToString();
                        // Both strings must parse as System.Version (two to four dot-separated
                        // integers), or the constructor throws.
                        Version upgradeVersion = new Version(upgradeVer);
                        string currentVer = softwareinfo.ProgramBaseInfo.AppVersion;
                        Version currentVersion = new Version(currentVer);
                        SysLog.LogMessager.WriteInfo(string.Format("Software AppVersion:,{0}", currentVer));
                        SysLog.LogMessager.WriteInfo(string.Format("Software Upgrade Version:,{0}", upgradeVer));
                        // Version compares numerically part by part, not as text. For example, 1.9
                        // < 1.10 because 9 < 10, and 2.0 equals 2.0.
                        if (currentVersion < upgradeVersion)
                        {
                            result = false;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                    else
                    {
                        SysLog.LogMessager.WriteInfo("Not found CleanMaxVersion");
                        result = true;
                    }
                }
                else
                {
                    SysLog.LogMessager.WriteInfo("Not found ConfigReg.ini");
                    result = true;
                }
            }
            else
            {
                SysLog.LogMessager.WriteInfo("Get ConfigReg.ini Path Null! Code Method Name: MainWindow.ViewModel.CheckCurrVersionIsEnabled");
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Monitor Method
        /// </summary>
        public void MonitorMethod()
        {
            SysLog.LogMessager.WriteInfo("------------------------------------------------");
            SysLog.LogMessager.WriteDebug("Start Load MonitorMethod");
            ToolsHelper.RegisterInfo.SoftwareInfo softwareInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
            // The checks run in a fixed order, and the first one that fails records its reason in
            // downiTunes. A failed version check records nothing and leaves None, so in that case
            // neither listening nor a dialog follows.
            if (ToolsHelper.Tool.CommonTools.CheckiTunesInstall())
            {
                if (CheckAnglingDLL())
                {
                    if (softwareInfo.CheckiTunesIsSupportedBySoftware())
                    {
                        if (!softwareInfo.CheckSoftwareIsNotSupportiTunes())
                        {
                            if(CheckCurrVersionIsEnabled())
                            {
                                //Deal with the connection
                                _conn.OnIPodConnected += new CIPodConnect.DeviceConnectedHandler(OnMonitorConnected);
                                _conn.OnIPodDisconnected += new CIPodConnect.DeviceDisconnectedHandlder(OnMonitorCloseConnected);
                                _conn.OnIPodCreatedFinished += new CIPodConnect.IPodCreatedFinishedEventHander(OnIpodFinished);
                                _conn.NeedCreateXMLEvent += new CIPodConnect.NeedCreateXMLExtentionHandler(OnNeedCreateXMLEvent);
                                IPhoneConnector.IPhoneConnectionListener.FailToConnect += new IPhoneConnector.IPhoneConnectionListener.FailToConnectHandler(OnFailToConnect);
                                IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildEvent += new IPhoneConnector.IPhoneConnectionListener.OpenServiceFaildHandler(OnOpenServiceFaild);

                                // The handlers are attached before listening starts, so events
                                // raised by ConnectedAllIPod for devices that are already plugged
                                // in reach them.
                                try
                                {
                                    // WindowIntPtr must already hold the window handle; its
                                    // default is IntPtr.Zero.
                                    _conn.ListenForDeviceChanges(this.WindowIntPtr);
                                    _conn.StartListen();
                                    // Connects devices that are already present; devices plugged
                                    // in later arrive through the subscribed events.
                                    _conn.ConnectedAllIPod(ImobiePodLib.IPodLoadAction.eAll);
                                }
                                catch (Exception ex)
                                {
                                    SysLog.LogMessager.WriteInfo("Connected Fail.");
                                    SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                                }
                            }

                        }
                        else
                        {
                            downiTunes = DowniTunesType.UpgradeSoftWare;
                            SysLog.LogMessager.WriteInfo("Software need to Upgrade.");
                        }
                    }
                    else
                    {
                        downiTunes = DowniTunesType.NeedUpdate;
                        SysLog.LogMessager.WriteInfo("iTunes need to update.");
                    }
                }
                else
                {
                    // A DLL with a missing path or the wrong signer selects the Phishing dialog;
                    // unlike the other branches, nothing is logged here.
                    downiTunes = DowniTunesType.Phishing;

                }
            }
            else
            {
                downiTunes = DowniTunesType.NoInstall;
                SysLog.LogMessager.WriteInfo("iTunes is not installed");
            }
        }

        /// <summary>
        /// Listen for ipod Connected EventHander
        /// </summary>
        private void OnMonitorConnected(object sender, EventArgs e)
        {
            // The direct cast requires sender to be a DeviceBaseInfo; the null check covers only a
            // null sender.
            DeviceBaseInfo baseInfo = (DeviceBaseInfo)sender;
            if (baseInfo != null)
            {
              // Find returns null when the serial is absent, so a device that reconnects is not
              // added twice.
              string findstr=  IpodList.Find(s => s == baseInfo.Serialnumber);
              SysLog.LogMessager.WriteDebug(baseInfo.Serialnumber);
                if(string.IsNullOrEmpty(findstr))
                {
                    IpodList.Add(baseInfo.Serialnumber);
                }
                IsDeviceConnMessage = true;
                WaitLoadIpod = true;
                SysLog.LogMessager.WriteInfo(string.Format("Begin to connect device: {0}", baseInfo.Serialnumber));
                try
                {
                    // Invoke blocks until the UI thread has updated the connection tip text.
                    Application.Current.Dispatcher.Invoke(new Action(() => { NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.Connecting); }));
                }
                catch (Exception ex)
                {
                    SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                }
            }
        }

        /// <summary>
        /// OnIpodClose connect
        /// </summary>
        private void OnMonitorCloseConnected(object sender, EventArgs e)
        {
            // The sender is expected to be the device serial. The as cast gives null for any other
            // type, and RemoveDeviceConnection then does nothing but log.
            if (sender != null)
            {
                // The lock is held across the whole removal, including its one-second wait, so a
                // second disconnect waits until the first finishes.
                lock (locker)
                {
                    string Identity = sender as string;
                    try
                    {
                        RemoveDeviceConnection(Identity);
                    }
                    catch (Exception ex)
                    {
                        SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Remove DevicesConntion
        /// </summary>
        /// <param name="Identity"></param>
        private void RemoveDeviceConnection(string Identity)
        {

            // A null or empty identity skips ejecting and UI work; only the completion message
            // below is still logged.
            if (!string.IsNullOrEmpty(Identity))
            {
                SysLog.LogMessager.WriteInfo(string.Format("Begin Remove Device: {0}", Identity));
                ImobiePodLib.IPod ipodTemp = CIPodManager.getInstence().GetCIPodByKey(Identity);
                if (ipodTemp != null)
                {
                    try
                    {
                        // A failed eject is only logged; the device is still destroyed in the
                        // manager on the next line.
                        ipodTemp.Eject();
                    }
                    catch (Exception ex)
                    {
                        SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                    }

                    CIPodManager.getInstence().DestoryCIPodByKey(Identity);

                }

                // Sleeps one second on the calling thread. When reached through
                // OpenNotDataBaseWindow this thread is the dispatcher, so the UI pauses for that
                // time.
                Thread.Sleep(1000);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {

                    // Yields an empty string for an empty list or an unknown serial, and the UI
                    // reset below is then skipped.
                    string findStr = this.IpodList.Count > 0 ? this.IpodList.Find(s => s == Identity) : "";
                    if (!string.IsNullOrEmpty(findStr))
                    {
                        // Removing the active device resets all state, shows the not-connected
                        // panel, drops the photo content and closes every owned window. Because
                        // ClearValues empties the whole IpodList, serials of other connected
                        // devices are dropped too. Removing any other device removes only its own
                        // serial.
                        if (findStr == this.connstr)
                        {
                            this.ClearValues();
                            System.Diagnostics.Debug.WriteLine("Slider To NotConnView");
                            this.NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.Not);
                            this.NotConnectionVisiblity = Visibility.Visible;
                            ViewProcessAnimation viewProcessAnimation = ViewProcessAnimation.CreateInstence();
                            viewProcessAnimation.StartAnimation(AnimationType.fade, SliderToView.NotConnView);
                            this.PhotosFrameView = null;
                            PhotoViewManager.CreateInstence().CleanContent();
                            CloseWindowView();
                        }
                        else
                        {
                            this.IpodList.Remove(findStr);
                        }

                    }

                    // The device counter is decremented but never below zero.
                    if (ImobiePodLib.Device.DeviceCount > 0)
                    {
                        ImobiePodLib.Device.DeviceCount--;
                    }
                    // Forces a garbage collection once the device and its views have been
                    // released.
                    GC.Collect();

                }));

            }
            SysLog.LogMessager.WriteInfo(string.Format("Complete remove device: {0}", Identity));
        }
        /// <summary>
        /// Close Window View
        /// </summary>
        private void CloseWindowView()
        {
            // Closes every window owned by the main window, such as open dialogs, because the
            // device they refer to is gone. Any failure is logged once and stops the loop.
            if (this._mainwindow != null)
            {
                WindowCollection ownWindows = this._mainwindow.OwnedWindows;
                if (ownWindows != null && ownWindows.Count > 0)
                {
                    try
                    {
                        foreach (var item in ownWindows)
                        {
                            if (item is System.Windows.Window)
                            {
                                System.Windows.Window ownedWindow = item as System.Windows.Window;
                                ownedWindow.Close();
                            }

                        }
                    }
                    catch (Exception)
                    {
                        SysLog.LogMessager.WriteInfo("Close Connected: Close Window Error!");
                    }


                }

            }
        }

        /// <summary>
        /// Clear All Value
        /// </summary>
        private void ClearValues()
        {
            // Resets the active-device state so that the next finished device can become active.
            // Fields not set here, such as _ipod, PhotoAlbumList, IsDeviceConnMessage and
            // IsFailedService, keep their values.
            this.connstr = "";
            this.TipsText = "";
            this.IpodList.Clear();
            this.IsLoadView = false;
            this.WaitLoadIpod = false;
            this.PhotoDBDamage = false;
        }


        /// <summary>
        /// ipod Finished
        /// </summary>
        /// <param name="serialnumber"></param>
        private void OnIpodFinished(string serialnumber)
        {
            try
            {
                // IsLock lets only one finished device at a time pass the IsLoadView test, so two
                // devices finishing together cannot both become active.
                lock (IsLock)
                {
                    if (!string.IsNullOrEmpty(serialnumber))
                    {
                        ImobiePodLib.IPod ipod = CIPodManager.getInstence().GetCIPodByKey(serialnumber);
                        if (ipod != null)
                        {
                            if (IsLoadView == false)
                            {
                                // connstr and IsLoadView are set before the photo data loads, so a
                                // removal of this serial during loading already counts as removing
                                // the active device.
                                connstr = serialnumber;
                                IsLoadView = true;
                                RegisterDevice(ipod);

                                _ipod = ipod;
                                // A visible not-connected panel means the main window is already
                                // showing and the device view fades in there. The collapsed state
                                // set by the constructor takes the splash path in the else branch.
                                if (this.NotConnectionVisiblity == Visibility.Visible)
                                {
                                    Application.Current.Dispatcher.Invoke(new Action(() => { this.NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.LoadData); }));
                                    // Loads the photos outside the dispatcher; only the tip
                                    // updates are sent to the UI thread.
                                    LoadPhotoData(ipod);

                                    // Succeeds only when the device's file system reports the root
                                    // directory; otherwise the tip returns to the not-connected
                                    // state.
                                    if (CheckConnDevices(ipod))
                                    {
                                        SysLog.LogMessager.WriteInfo("Prepare fade in deviceView");
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.PreparingView);
                                            LoadDeviceView(ipod);

                                            // Fades only while IpodList still has entries. If a
                                            // removal cleared the list during loading, the device
                                            // view is built but not faded in.
                                            if (this.IpodList != null && this.IpodList.Count > 0)
                                            {
                                                System.Diagnostics.Debug.WriteLine("Slider To DeviceView");
                                                ViewProcessAnimation viewProcessAnimation = ViewProcessAnimation.CreateInstence();
                                                viewProcessAnimation.StartAnimation(AnimationType.fade, SliderToView.DeviceView, SliderToView.NotConnView);
                                                SysLog.LogMessager.WriteInfo("fade in deviceView end");
                                                
                                            }

                                        }));

                                    }
                                    else
                                    {
                                      Application.Current.Dispatcher.Invoke(new Action(() => { this.NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.Not); }));
                                    }


                                }
                                else
                                {
                                    // On the startup path the loading tip appears on the splash
                                    // window, not on the not-connected panel.
                                    Application.Current.Dispatcher.Invoke(new Action(() => { _splashVm.LoadTips = LanguageResManager.GetResourceValue("NotConnectionView_Connection_LoadData"); }));
                                    LoadPhotoData(ipod);
                                    // Waits 500 ms on the calling thread before checking the
                                    // device and switching windows.
                                    Thread.Sleep(500);
                                    if (CheckConnDevices(ipod))
                                    {
                                        SysLog.LogMessager.WriteInfo("Prepare fade in notConnection");
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            // True tells HideSplashOpenDevice to build the device
                                            // view before showing the main window.
                                            this.HideSplashOpenDevice(ipod, true);

                                        }));
                                        SysLog.LogMessager.WriteInfo("Prepare fade in notConnection end");
                                    }
                                    else
                                    {
                                        Application.Current.Dispatcher.Invoke(new Action(() =>
                                        {
                                            this.NotConnectionVM.SetConnectionTipsTextContent(ConnectionState.Not);
                                            // False shows the main window without building a
                                            // device view.
                                            this.HideSplashOpenDevice(ipod, false);

                                        }));
                                    }


                                }





                            }

                        }
                        else
                        {
                            SysLog.LogMessager.WriteInfo("Create IPod Failded, IPod Object is Null");

                        }

                    }
                    else
                    {
                        SysLog.LogMessager.WriteInfo("Create IPod Failded, SerialNumber is Null");
                    }

                }

            }
            catch (Exception ex)
            {
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
            }
        }
        /// <summary>
        /// REgister Device
        /// </summary>
        /// <param name="ipod"></param>
        private void RegisterDevice(ImobiePodLib.IPod ipod)
        {
            // Reads the device's registration entry keyed by its serial number. A failure is
            // logged and does not stop OnIpodFinished from loading the device.
            string serialNumber = ipod.DeviceInfo.SerialNumber;
            ToolsHelper.RegisterInfo.DeviceRegInfo deviceregInfo = ToolsHelper.RegisterInfo.DeviceRegInfo.getInstence();
            try
            {
                    deviceregInfo.GetDeviceRegIniInfoByKey(serialNumber, true);
               
            }
            catch (Exception ex)
            {
                SysLog.LogMessager.WriteInfo("Register Device Is Failded.");
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
            }
        }

        /// <summary>
        /// Check connected devices
        /// </summary>
        /// <returns></returns>
        private bool CheckConnDevices(ImobiePodLib.IPod ipod)
        {
            // Returns true only for a non-null device whose file system reports the root directory
            // "/"; a null device gives false.
            bool result = false;
            if (ipod != null)
            {
                SysLog.LogMessager.WriteInfo("Checked Connect Device Name:"+ipod.DeviceInfo.DeviceName);
                string downloadTipsPath = "/";
                bool folderIsFind = ipod.FileSystem.DirectoryExists(downloadTipsPath);
                if (!folderIsFind)
                {
                    result = false;
                }
                else
                {
                    result = true;
                }

            }
            return result;
        }

        /// <summary>
        /// Only logs the request; RunHelperExe is returned to the raiser unchanged.
        /// </summary>
        private void OnNeedCreateXMLEvent(ref bool RunHelperExe)
        {
            SysLog.LogMessager.WriteInfo("Need Create XML.");
        }

        /// <summary>
        /// If the main window has finished loading, the message is shown at once; otherwise the
        /// failure is only recorded in IsFailedService.
        /// </summary>
        private void OnOpenServiceFaild()
        {
            if (this._mainwindow != null && this._mainwindow.IsLoadWindow)
            {
                this.ShowServiceTips();
            }
            else
            {
                this.IsFailedService = true;
            }
            SysLog.LogMessager.WriteInfo("Failed to Open Service.");
        }


        /// <summary>
        /// Show connection input error
        /// </summary>
        private void OnFailToConnect(string errorMsgKey)
        {
            // BeginInvoke queues the work and returns without waiting. An inactive main window
            // gets IsInputError set instead of a dialog. errorMsgKey is a resource key, not
            // display text.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (this._mainwindow != null && this._mainwindow.IsActive)
                {
           string   message = LanguageResManager.GetResourceValue(errorMsgKey);

                    OpenFailMessageError(message);
                }
                else
                {
                    this._mainwindow.IsInputError = true;
                }

            }));




        }

        /// <summary>
        /// open message window
        /// </summary>
        /// <param name="message"></param>
        public void OpenFailMessageError(string message)
        {
            // Queues a modal OK box owned by the main window and returns immediately, so callers
            // do not wait for the user.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageViewModel diaMesVm = new MessageViewModel(message, ButtonType.Ok);
                View.Dialog.MessageView failedConn = new View.Dialog.MessageView() { DataContext = diaMesVm, Owner = this._mainwindow };
                failedConn.ShowDialog();
            }));
        }

        /// <summary>
        /// Show Service tips
        /// </summary>
        public void ShowServiceTips()
        {
            // Chooses between two messages depending on whether iTunesMobileDevice.dll is in the
            // application's base directory. Only the missing-DLL message can open the download
            // address afterwards.
            bool? result = false;
            string itunesMobilePathDll = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "iTunesMobileDevice.dll");

            if (!File.Exists(itunesMobilePathDll))
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window");
                    View.Dialog.MessageView failedIphone = new View.Dialog.MessageView();

                    // The resource text contains a {0} placeholder that is filled with the product
                    // name.
                    string message = string.Format(LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_Failed"),ToolsHelper.RegisterInfo.SoftwareInfo.getInstence().ProductName);
                    MessageViewModel diaMesVm = new MessageViewModel(message, ButtonType.Ok);
                    failedIphone.DataContext = diaMesVm;
                    if (this._mainwindow != null)
                    {
                        try
                        {
                            // Setting Owner can throw in WPF, for example for a window that has
                            // never been shown. The failure is logged and the dialog opens without
                            // an owner.
                            failedIphone.Owner = this._mainwindow;
                        }
                        catch (Exception)
                        {
                            SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window Failed!");

                        }

                    }
                    else
                    {
                        failedIphone.Topmost = true;
                    }
                    failedIphone.ShowDialog();
                    SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window Success!");

                    // DiaResult is nullable, and only an explicit true opens the address; null or
                    // false does nothing.
                    result = diaMesVm.DiaResult;
                    if (result == true)
                    {
                        string url = LanguageResManager.GetResourceValue("FullPack_Url");
                        try
                        {
                            // Process.Start opens the address with the system's default handler; a
                            // failure is logged only.
                            System.Diagnostics.Process.Start(url);
                        }
                        catch (Exception ex)
                        {
                            SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
                        } 
                    }

                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window");
                    View.Dialog.MessageView failedIphone = new View.Dialog.MessageView();

                    string message = LanguageResManager.GetResourceValue("Message_Listen_IPhone_Sevice_FailedA");
                    MessageViewModel diaMesVm = new MessageViewModel(message, ButtonType.Ok);
                    failedIphone.DataContext = diaMesVm;
                    // Unlike the branch above, this branch also requires the main window to be
                    // loaded before it is used as owner.
                    if (this._mainwindow != null && this._mainwindow.IsLoaded)
                    {
                        try
                        {
                            failedIphone.Owner = this._mainwindow;
                        }
                        catch (Exception)
                        {
                            SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window Failed!");

                        }

                    }
                    else
                    {
                        failedIphone.Topmost = true;
                    }
                    failedIphone.ShowDialog();
                    SysLog.LogMessager.WriteInfo("Failed to Open Service. -- Open Message Window Success!");

                }));
            }


        }

        /// <summary>
        /// Check anglingdll
        /// </summary>
        /// <returns></returns>
        private bool CheckAnglingDLL()
        {
            // Returns true only when all three DLL paths are found and each file is signed by the
            // expected signer name. Any empty path, signer mismatch or exception gives false, and
            // MonitorMethod then records the Phishing reason.
            bool result = false;
            try
            {
                string iTunes_AppleMobileDevice_dllPath = "";
                string iTunes_iTunesMobileDevice_dllPath = "", iTunes_CoreFoundation_dllPath = "";
                string appleName = "Apple Inc.";
                ToolsHelper.Tool.CommonTools.GetDigitalSignatureDllPath(out iTunes_AppleMobileDevice_dllPath, out iTunes_iTunesMobileDevice_dllPath, out iTunes_CoreFoundation_dllPath);
                if (string.IsNullOrEmpty(iTunes_AppleMobileDevice_dllPath))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(iTunes_iTunesMobileDevice_dllPath))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(iTunes_CoreFoundation_dllPath))
                {
                    return false;
                }
                if(!ToolsHelper.Tool.CommonTools.GetNameOfSigner(iTunes_AppleMobileDevice_dllPath,appleName))
                {
                    return false;
                }

                if (!ToolsHelper.Tool.CommonTools.GetNameOfSigner(iTunes_iTunesMobileDevice_dllPath,appleName))
                {
                    return false;
                }

                if (!ToolsHelper.Tool.CommonTools.GetNameOfSigner(iTunes_CoreFoundation_dllPath, appleName))
                {
                    return false;
                }
                result = true;

            }
            catch (Exception ex)
            {
                result = false;
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
            }
            return result;
            
        }
        /// <summary>
        /// Hide splashScreen start MainWindow
        /// </summary>
        private void HideSplashOpenDevice(ImobiePodLib.IPod ipod,bool IsDeviceView)
        {
            // Does nothing unless the splash view model and its main window reference both exist.
            // Must run on the UI thread, and callers reach it through Dispatcher.Invoke. The order
            // is: hide the splash, build the device view, bind the main window, start the dialog
            // thread, show the main window, then close the splash.
            if (this._splashVm != null && this._splashVm.mainwindow != null)
            {
                this._splashVm._splashwindow.Hide();
                this._splashVm.LoadTips = LanguageResManager.GetResourceValue("NotConnectionView_Connection_PreparingView");
                if (IsDeviceView)
                {
                    // Re-checks the device root before building the view, so a device that stopped
                    // answering still opens the main window, but without the device view.
                    if (CheckConnDevices(ipod))
                    {
          
                           LoadDeviceView(ipod);
                    }
                        
                }
                this._splashVm.mainwindow.DataContext = this;
                // EjectDownLoadiTunes sleeps and then waits on a modal dialog, so it runs on its
                // own thread; the dialog itself is sent back to the dispatcher.
                Thread thread = new Thread(new ThreadStart(() =>
                {
                    this.EjectDownLoadiTunes();
                }));
                thread.Start();

                this._splashVm.mainwindow.Show();
                this._splashVm._splashwindow.Close();
                
            }

        }
        /// <summary>
        /// Load Photo Data
        /// </summary>
        public void LoadPhotoData(ImobiePodLib.IPod ipod)
        {
            // A null device does nothing. A missing Photos.sqlite leaves PhotoAlbumList untouched
            // and either shows the database dialog, when the main window is loaded, or records
            // PhotoDBDamage.
            if (ipod != null)
            {
                string photoPathThumbs = "/PhotoData/Photos.sqlite";
                if (!ipod.FileSystem.FileExists(photoPathThumbs))
                {
                    SysLog.LogMessager.WriteInfo("Photos.sqlite not Exists!");
                    if (this._mainwindow != null && this._mainwindow.IsLoadWindow)
                    {

                        // Invoke waits until the modal dialog is closed and OpenNotDataBaseWindow
                        // has ejected the device.
                        Application.Current.Dispatcher.Invoke(new Action(() => { OpenNotDataBaseWindow(); }));
                    }
                    else
                    {
                        this.PhotoDBDamage = true;
                    }
                    return;
                }
                SysLog.LogMessager.WriteInfo("Begin to Load Photo Album Data");
                this.PhotoAlbumList = ipod.GetPhotoAlbumList();
                SysLog.LogMessager.WriteInfo("Load Photo Album Data End");
           
                
            }
        }

        /// <summary>
        /// Open Database Error Message
        /// </summary>
        public void OpenNotDataBaseWindow()
        {
            // Shows a modal message, then clears PhotoDBDamage and ejects the active device by its
            // serial. Because connstr already holds that serial, the removal performs the full
            // reset back to the not-connected view.
            View.Dialog.MessageView dataBaseNotWin = new View.Dialog.MessageView();
            string message = LanguageResManager.GetResourceValue("Message_Not_DataBase");
            MessageViewModel diaMesVm = new MessageViewModel(message, ButtonType.Ok);
            dataBaseNotWin.DataContext = diaMesVm;
            if (this._mainwindow != null)
            {
                dataBaseNotWin.Owner = this._mainwindow;
            }
            dataBaseNotWin.ShowDialog();
            this.PhotoDBDamage = false;
            if (this._ipod != null)
            {
                string serialNumber = this._ipod.DeviceInfo.SerialNumber;
                EjectDevices(serialNumber);

            }

                



        }

        /// <summary>
        /// Eject Device
        /// </summary>
        public void EjectDevices(string identify)
        {
            // Removes the device outside the locker lock that OnMonitorCloseConnected holds; any
            // exception is logged and not rethrown.
            try
            {

                this.RemoveDeviceConnection(identify);


            }
            catch (Exception ex)
            {
                SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), SysLog.LogMessager.LogMessageType.FATAL);
            }
        }

        /// <summary>
        /// Manual Update Information
        /// </summary>
        public void ManualCheckUpdateInfo()
        {
            // Links view and view model both ways, and starts the manual check before ShowDialog,
            // so the check is already under way when the dialog appears. ShowDialog then blocks
            // until the dialog closes.
            CheckUpdateViewModel updateViewModel = new CheckUpdateViewModel();

            UpdateView updateFrm = new UpdateView(true);
            if (this._mainwindow != null)
            {
                updateFrm.Owner = this._mainwindow;
            }
            updateFrm.DataContext = updateViewModel;

            updateViewModel.updateFrm = updateFrm;
            updateViewModel.TxtTips = updateFrm.txtTips;
            updateViewModel.ManualGetSoftwareUpdateInfo();

            updateFrm.ShowDialog();

        }

        /// <summary>
        /// Auto ceck get update informatoin
        /// </summary>
        public void AutoCheckUpdateInfo()
        {
            // Returns at once; the automatic check runs on a new thread and receives this view
            // model.
            Thread thread = new Thread(new ThreadStart(() =>
                {
                    CheckUpdateViewModel updateViewModel = new CheckUpdateViewModel();
                    updateViewModel.AutoGetSoftwareUpdateInfo(this);

                }));
            thread.Start();
        }

        #endregion
    }
}
