/*
 * Code-behind for the main window: it sets the localized title, gives the view model the native
 * window handle, and on load runs the license check before showing any startup warnings the view
 * model has flagged. License state comes from an INI file in the roaming folder.
 * JudgeOlderRegister either migrates an old key through the validation web service or passes
 * control to StartVerification, which branches on the Activate, TemporaryRegister and StartCount
 * keys. Both paths end in RegisterSoftware or UpdateViewRegState. Those set the shared
 * SoftwareInfo.IsRegister flag and switch registerBtn and the title together. The remaining
 * handlers open dialogs and web pages, drive the taskbar progress from any thread, and end
 * matching processes when the window closes.
 */
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.View.Window;
using SyncPhotoUI.ViewModel;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Windows.Interop;
using ToolsHelper.RegisterInfo;
using SyncPhotoUI.verifyonline;
using AESManager = SyncPhotoUI.Utilities.AESManager;
using SyncPhotoUI.Controls;


namespace SyncPhotoUI.View
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Becomes true once Window_Loaded runs; nothing in this class sets it back to false.
        /// </summary>
        public bool IsLoadWindow = false;
        public DowniTunesType downiTunes = DowniTunesType.None;
        /// <summary>
        /// Read once, in Window_Loaded: if it is true at that moment, the passcode-required message
        /// is shown through the view model after the license check.
        /// </summary>
        public bool IsInputError = false;

        public MainWindow()
        {
            // Builds the XAML tree; labTitle, MainPanel, registerBtn and any DataContext the
            // markup assigns exist only after this call, so everything below depends on it running
            // first.
            InitializeComponent();

            // The normal title set here stays unless a failed license check later replaces it with
            // the unregistered title through UpdateViewRegState.
            string titleCaption = LanguageResManager.GetResourceValue("Window_Title");
            this.Title = titleCaption;
            labTitle.Content = titleCaption;

            //为MainWindowViewModel属性赋值
            MainWindowViewModel mainWindowVM = this.DataContext as MainWindowViewModel;

            // The cast yields null when no DataContext is set or it is another type; the window
            // then works without a native handle on the view model.
            if (mainWindowVM != null)
            {
                // EnsureHandle creates the Win32 window handle without showing the window, so the
                // view model has a valid handle already during construction, before Show or
                // Loaded.
                IntPtr windowPtr = new WindowInteropHelper(this).EnsureHandle();
                mainWindowVM.WindowIntPtr = windowPtr;
            }
        }
        #region  一些事件

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Set first, before the view-model checks, so the flag is already true while the modal
            // dialogs below are open.
            IsLoadWindow = true;
            // Every startup step below is skipped when the DataContext is not a
            // MainWindowViewModel, including the license check.
            MainWindowViewModel mainWindowVM = this.DataContext as MainWindowViewModel;
            if (mainWindowVM != null)
            {
                // ActualHeight has a real value only after layout, which is why it is read here
                // and not in the constructor; the value is stored on the MainWindowManager
                // singleton.
                MainWindowManager.CreateInstence().PanelHeigth = DeviceOptionsBorder.ActualHeight;
                mainWindowVM.NotConnectionVM.SetNotConnectionView(IndicatorRectangle);
                // Runs first among the startup steps; it can open modal dialogs, and each one
                // blocks the messages and update check below until it is closed.
                JudgeOlderRegister();
                if (IsInputError)
                {
                    // The passcode error is shown only after the license dialogs, because
                    // ShowDialog in JudgeOlderRegister blocks until the user closes it.
                    string messageField = LanguageResManager.GetResourceValue("Message_Ex_NeedInputPasscode");
                    mainWindowVM.OpenFailMessageError(messageField);
                }
                // The service tip and the damaged-database window are independent checks, so both
                // can appear on the same start.
                if (mainWindowVM.IsFailedService)
                {
                    mainWindowVM.ShowServiceTips();
                }
                if (mainWindowVM.PhotoDBDamage)
                {
                    mainWindowVM.OpenNotDataBaseWindow();
                }

                // The automatic update check is the last startup step and starts only after every
                // dialog above has been dismissed.
                mainWindowVM.AutoCheckUpdateInfo();
            }
        }

        #region 拖拽
        /// <summary>
        /// HeadPanel_MouseLeftButtonDown  顶部状态栏
        /// </summary>

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //判断不为图片和用户信息 按钮,然后窗体 Drag
            object mousePoint = e.OriginalSource;
            // e.OriginalSource is the innermost element that was hit, so a press on any Image or
            // Grid does not drag the window, while a press on any other element does. DragMove
            // needs the left button held down, which is always the case in this handler.
            if (!(mousePoint is Image) && !(mousePoint is Grid))
            {
                this.DragMove();
            }
        }
        #endregion


        /// <summary>
        /// 最小化
        /// </summary>

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only minimizes the window; the process keeps running.
            WindowState = WindowState.Minimized;
        }
        /// <summary>
        /// 关闭
        /// </summary>

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Close raises Window_Closing, which then ends the matching processes and shuts down
            // the application.
            this.Close();
        }


        #endregion

        /// <summary>
        /// 窗体失去焦点
        /// </summary>

        private void Window_Deactivated(object sender, EventArgs e)
        {
            //设置窗体失去焦点  阴影  消失
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            // The inactive window gets a tighter shadow (blur 8) than the active one (blur 13),
            // which makes focus visible. A new effect object is assigned on each change.
            effect.Color = Colors.Black;
            effect.BlurRadius = 8;
            effect.ShadowDepth = 0;
            MainPanel.Effect = effect;
        }
        /// <summary>
        ///  窗体获得焦点
        /// </summary>

        private void Window_Activated(object sender, EventArgs e)
        {
            // Mirrors Window_Deactivated with a wider blur radius; the two handlers must keep the
            // same color and depth so that only the blur changes.
            System.Windows.Media.Effects.DropShadowEffect effect = new System.Windows.Media.Effects.DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 13;
            effect.ShadowDepth = 0;
            MainPanel.Effect = effect;
        }

        #region 关闭窗体清理释放资源
        /// <summary>
        /// 窗体关闭前
        /// </summary>

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Any exception while enumerating or killing processes is swallowed, so the window
            // still closes.
            try
            {   //以下代码为查找并结束本程序进程
                Process curProcess;
                // Every process on the machine is listed, the current one included. Names are
                // lowercased before comparison, so the match ignores case, and the ".vshost"
                // variant is covered too.
                Process[] AllProcess = Process.GetProcesses();
                for (int i = 0; i < AllProcess.Length; i++)
                {
                    curProcess = AllProcess[i];
                    if (curProcess.ProcessName.ToLower() == "phototrans" || curProcess.ProcessName.ToLower() == "phototrans.vshost")
                    {
                        // If the current process matches, Kill ends it here and the loop and the
                        // Shutdown call below do not run; other matching instances are ended as
                        // well.
                        curProcess.Kill();
                    }
                }
                // Application.Current can be null when no Application object exists for this
                // window; the check keeps Shutdown from being called on null.
                if (Application.Current != null)
                {
                    Application.Current.Shutdown();
                }
            }
            catch (Exception)
            {
            }

        }
        #endregion

        #region 个人账户

        /// <summary>
        /// 按钮鼠标左键
        /// </summary>

        private void MenuImg_Click(object sender, RoutedEventArgs e)
        {
            // Opens the dropdown below the menu image at a width of 170;
            // MenuImg_MouseRightButtonDown closes it and sets the width back to 0.
            MenuItmes.IsOpen = true;
            MenuItmes.PlacementTarget = MenuImg;
            MenuItmes.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            MenuItmes.Width = 170;
        }
        /// <summary>
        /// 按钮右键
        /// </summary>

        private void MenuImg_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            MenuItmes.IsOpen = false;
            // A width of 0 makes the popup take no space until the left-click handler sets 170
            // again.
            MenuItmes.Width = 0;
        }

        /// <summary>
        /// 下拉菜单-点击关于
        /// </summary>

        private void menu_about_Click(object sender, RoutedEventArgs e)
        {
            // Owner keeps the About dialog centered over and above this window; ShowDialog blocks
            // until it is closed.
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.ShowDialog();
        }
        /// <summary>
        /// 下拉菜单-退出
        /// </summary>

        private void menu_Exit_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the same path as the close button, so Window_Closing runs its process
            // cleanup here too.
            this.Close();
        }
        /// <summary>
        /// 下拉菜单-home页
        /// </summary>

        private void menu_home_Click(object sender, RoutedEventArgs e)
        {
            string url = "";
            // Affiliate builds use their replacement product URL. The localized Home_Url is used
            // when the build is not an affiliate or when the replacement is null or empty.
            if (AffiliateManage.IsAffiliate)
            {
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.ProductPageU);
                if (string.IsNullOrEmpty(url))
                {
                    url = LanguageResManager.GetResourceValue("Home_Url");
                }
            }
            else
            {
                url = LanguageResManager.GetResourceValue("Home_Url");
            }
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// 下拉菜单-support
        /// </summary>

        private void menu_support_Click(object sender, RoutedEventArgs e)
        {
            string url = "";
            if (AffiliateManage.IsAffiliate)
            {
                // Same fallback rule as the home link, but with the SupportU replacement and the
                // Guid_Url resource.
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                if (string.IsNullOrEmpty(url))
                {
                    url = LanguageResManager.GetResourceValue("Guid_Url");
                }
            }
            else
            {
                url = LanguageResManager.GetResourceValue("Guid_Url");
            }
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// 下玩菜单-连接facebook
        /// </summary>

        private void menu_facebook_Click(object sender, RoutedEventArgs e)
        {
            // No affiliate replacement is checked here; the Facebook link always comes from the
            // language resources.
            string url = LanguageResManager.GetResourceValue("Facebook_Url");
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// 下拉菜单-email
        /// </summary>

        private void menu_Email_Click(object sender, RoutedEventArgs e)
        {
            // Without a MainWindowViewModel the email window is not opened, because its view model
            // needs one.
            MainWindowViewModel mainWindowVM = this.DataContext as MainWindowViewModel;
            if (mainWindowVM != null)
            {
                SendEmailWindow window = new SendEmailWindow();
                // The handle is created before the view model is built, so SendEmailViewModel gets
                // a valid native handle even though the window has not been shown.
                IntPtr windowPtr = new WindowInteropHelper(window).EnsureHandle();
                // The view model receives the handle, the main view model, the window's
                // DevicePanel and the window itself, so it can drive that dialog directly.
                ViewModel.Window.SendEmailViewModel sendEmailVM = new ViewModel.Window.SendEmailViewModel(windowPtr, mainWindowVM, window.DevicePanel, window);
                window.DataContext = sendEmailVM;
                window.Owner = this;
                window.ShowDialog();
            }
        }
        /// <summary>
        /// 下拉菜单-软件更新
        /// </summary>

        private void menu_update_Click(object sender, RoutedEventArgs e)
        {
            MainWindowViewModel mainWindowVM = this.DataContext as MainWindowViewModel;
            if (mainWindowVM != null)
            {
                // Manual check, as opposed to the automatic one started from Window_Loaded.
                mainWindowVM.ManualCheckUpdateInfo();
            }
        }

        #region Task bar progress

        public void SetTaskBarProgress(System.Windows.Shell.TaskbarItemProgressState progressState)
        {
            // Dispatcher.Invoke runs the update on the UI thread and blocks the caller until it
            // finishes, so worker threads can call this. It does nothing when no TaskbarItemInfo
            // is set on the window.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (this.TaskbarItemInfo != null)
                {
                    this.TaskbarItemInfo.ProgressState = progressState;
                    // Error and Paused fill the bar to 1.0 so their color shows across the whole
                    // taskbar button. None resets the value to 0.0. Normal and Indeterminate keep
                    // the current value.
                    if (progressState == System.Windows.Shell.TaskbarItemProgressState.Error
                        || progressState == System.Windows.Shell.TaskbarItemProgressState.Paused)
                    {
                        this.TaskbarItemInfo.ProgressValue = 1.0;
                    }
                    else if (progressState == System.Windows.Shell.TaskbarItemProgressState.None)
                    {
                        this.TaskbarItemInfo.ProgressValue = 0.0;
                    }
                }
            }));
        }

        public void SetTaskBarProgressValues(double progressVal)
        {
            // Uses the same synchronous UI-thread marshalling as SetTaskBarProgress, so the two
            // calls take effect in the order they are made.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (this.TaskbarItemInfo != null)
                {
                    // Values are applied only in the Normal state, so updates sent while the bar
                    // shows Error, Paused, None or Indeterminate are ignored and the fill set by
                    // SetTaskBarProgress stays.
                    if (this.TaskbarItemInfo.ProgressState == System.Windows.Shell.TaskbarItemProgressState.Normal)
                    {
                        // Values above 1.0 are capped: for example, 1.25 becomes 1.0, while 0.4 is
                        // applied as is.
                        if (progressVal > 1.0)
                        {
                            progressVal = 1.0;
                        }
                        this.TaskbarItemInfo.ProgressValue = progressVal;
                    }
                }
            }));
        }
        #endregion

        #endregion
        #region 验证状态
        /// <summary>
        /// 验证软件注册状态
        /// </summary>

        private void VerifyRegisterInfo()
        {
            //获取注册信息
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            //验证操作系统版本
            bool IsRegOSVersion = CommonTools.VerifySoftwareRegister();

            if (IsRegOSVersion)
            {
                softwareInfo.IsRegister = true;
                registerBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                softwareInfo.IsRegister = false;
                registerBtn.Visibility = System.Windows.Visibility.Visible;
                string titleCaption = LanguageResManager.GetResourceValue("Window_Title_unregister");
                labTitle.Content = titleCaption;
                this.Title = titleCaption;
            }
        }
        /// <summary>
        /// 判断是否是老版本注册
        /// </summary>

        private void JudgeOlderRegister()
        {
            // The application name is the INI section under which every license key below is read
            // and written.
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string ApplicationName = softwareInfo.ProgramBaseInfo.AppName.ToString();
            if (!string.IsNullOrEmpty(ApplicationName))
            {
                // Only an existing config file leads to a check; with no file, no dialogs appear
                // and the registration state stays as it is.
                string oldRegPath = Path.Combine(RegisterManage.GetRoamingCatalogue(), @"calriVioConfig\ConfigReg.ini");
                if (File.Exists(oldRegPath))
                {
                    // The capacity of 500 matches the size passed to GetPrivateProfileString, so
                    // the API writes at most that many characters into the buffer.
                    StringBuilder builder = new StringBuilder(500);
                    // Any exception during the check is swallowed; the window then keeps whatever
                    // registration state it had.
                    try
                    {
                        string registerKey = "";
                        // A null default makes a missing key come back as an empty string, which
                        // the emptiness checks below treat as absent.
                        ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "RegisterKey", null, builder, 500, oldRegPath);
                        // An AES-encrypted RegisterKey takes priority. Without it, the key is
                        // built from the plain S_N_1 and S_N_2 values joined in that order: for
                        // example, "AB" and "CD" give "ABCD".
                        if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                        {
                            string keyStr = builder.ToString().Trim();
                            if (!string.IsNullOrEmpty(keyStr))
                            {
                                // The stored value is decrypted through the shared BaseAES
                                // instance before the comparison at the end.
                                registerKey = AESManager.BaseAES.DecryptData(keyStr);
                            }
                            else
                            {
                                registerKey = "";
                            }
                        }
                        else
                        {
                            ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "S_N_1", null, builder, 500, oldRegPath);
                            if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                            {
                                registerKey = builder.ToString().Trim();
                            }
                            // The buffer must be cleared between reads; otherwise the next value
                            // would be appended to the previous one.
                            builder.Clear();
                            ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "S_N_2", null, builder, 500, oldRegPath);
                            if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                            {
                                registerKey += builder.ToString().Trim();
                            }
                        }
                        // Only an exact match with this literal leads to the migration path. Any
                        // other key, an empty one included, goes to StartVerification.
                        if (registerKey.Equals("XXXX-XXXX-XXXX-XXXX-XXXX"))
                        {
                            // Migration needs a network connection; offline starts fall back to
                            // StartVerification.
                            if (RegisterManage.VerifyInternetConnected())
                            {
                                builder.Clear();
                                string sOldRegister = "";
                                string sConsumerInfo = "";
                                ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "isOldRegisterCode", null, builder, 500, oldRegPath);
                                if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                                {
                                    sOldRegister = builder.ToString().Trim();
                                }
                                builder.Clear();
                                ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "consumerInfo", null, builder, 500, oldRegPath);
                                if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                                {
                                    sConsumerInfo = builder.ToString().Trim();
                                }
                                // Migration takes place only when isOldRegisterCode reads exactly
                                // "true"; otherwise the software is marked registered and the
                                // update-license view is shown.
                                if (sOldRegister == "true" && sConsumerInfo != null)
                                {
                                    string resultXml = "";
                                    imobie_validationPortClient client = new imobie_validationPortClient();
                                    // Sends the stored consumer info and a fixed product
                                    // identifier to the validation web service and keeps the raw
                                    // XML reply.
                                    resultXml = client.relevance_licence(sConsumerInfo, "phototrans");
                                    // MatchReplaceResult decides whether the reply can be used to
                                    // register online. On a match, WebRegister is attempted; on a
                                    // mismatch, the software is still marked registered locally.
                                    bool isTrueResultXML = RegisterManage.MatchReplaceResult(resultXml, sConsumerInfo);
                                    if (isTrueResultXML)
                                    {
                                        bool webRegisterResult = RegisterManage.WebRegister(resultXml);
                                        if (webRegisterResult)
                                        {
                                            // The title and the button are switched to the
                                            // registered state before the success dialog opens, so
                                            // the window behind the modal already shows it.
                                            RegisterSoftware();
                                            StringBuilder strBuilder = new StringBuilder();
                                            strBuilder.AppendLine(LanguageResManager.GetResourceValue("server_success"));
                                            // The success dialog shows the localized success line
                                            // followed by the full service reply.
                                            strBuilder.Append(resultXml.ToString());
                                            ReplaceRegisterDialog suc = new ReplaceRegisterDialog(strBuilder.ToString());
                                            suc.Owner = this;
                                            suc.ShowDialog();
                                        }
                                        else
                                        {
                                            string errorTips = "";
                                            // On a failed web registration the state is left
                                            // unchanged, and RegisterManage.ResultMessage supplies
                                            // the error text for the dialog.
                                            errorTips = RegisterManage.ResultMessage;
                                            ActivateResultView arView = new ActivateResultView(false, errorTips);
                                            arView.Owner = this;
                                            arView.ShowDialog();
                                        }
                                    }
                                    else
                                    {
                                        RegisterSoftware();
                                        string tipsMsg = "";
                                        tipsMsg = RegisterManage.ResultMessage;
                                        // After a mismatch, a dialog appears only when
                                        // RegisterManage has left a non-empty message.
                                        if (!string.IsNullOrEmpty(tipsMsg))
                                        {
                                            ReplaceRegisterDialog suc = new ReplaceRegisterDialog(tipsMsg);
                                            suc.Owner = this;
                                            suc.ShowDialog();
                                        }

                                    }

                                }
                                else
                                {
                                    RegisterSoftware();
                                    // The update-license view receives this window as a
                                    // constructor argument and as its Owner.
                                    UpdateLicenseView upd = new UpdateLicenseView(this);
                                    upd.Owner = this;
                                    upd.ShowDialog();
                                }
                            }
                            else
                            {
                                StartVerification();
                            }

                        }
                        else
                        {
                            StartVerification();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 激活公共方法
        /// </summary>

        private void RegisterSoftware()
        {
            // Marks the software as registered without any check: it hides the register button,
            // sets the normal title and sets the shared IsRegister flag. Callers must verify the
            // license before calling it.
            registerBtn.Visibility = System.Windows.Visibility.Collapsed;
            string titleCaption = LanguageResManager.GetResourceValue("Window_Title");
            this.Title = titleCaption;
            labTitle.Content = titleCaption;
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            softwareInfo.IsRegister = true;
        }

        /// <summary>
        /// 验证是否被激活
        /// </summary>

        private void StartVerification()
        {
            //获取注册信息
            SoftwareInfo softwareInfo = SoftwareInfo.getInstence();
            string ApplicationName = softwareInfo.ProgramBaseInfo.AppName.ToString();
            if (!string.IsNullOrEmpty(ApplicationName))
            {
                // Reads the same INI file as JudgeOlderRegister; without it, no check runs and the
                // state stays as it is.
                string path = Path.Combine(RegisterManage.GetRoamingCatalogue(), @"calriVioConfig\ConfigReg.ini");
                if (File.Exists(path))
                {
                    StringBuilder builder = new StringBuilder(500);
                    try
                    {
                        //获取本次激活
                        string sActivate = "";
                        // An empty or missing Activate value skips every branch below, so no
                        // dialog appears and the registration state stays as it is.
                        ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "Activate", null, builder, 500, path);
                        if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                        {
                            sActivate = builder.ToString().Trim();
                            //本次激活验证到期时间 失败-后期改推荐版
                            bool regResult;
                            // Any non-empty value other than "0" counts as activated, and only a
                            // local verification runs.
                            if (sActivate != "0")//表示本次为激活状态
                            {
                                regResult = RegisterManage.VerifyLocalSoftwareRegister();
                                UpdateViewRegState(regResult, softwareInfo);
                            }
                            else//表示本次为非激活状态
                            {
                                string sTemRegValue = "";
                                string sRegTime = "";
                                //有无临时注册,有网，网络注册，临时注册，验证激活码；无网临时注册，验证激活码；临时注册到到期，验证激活码
                                builder.Clear();
                                // TemporaryRegister selects the branch. "1" is an active temporary
                                // registration, "2" an expired one, and any other non-empty value
                                // leads to the start-count path. An empty value again changes
                                // nothing.
                                ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "TemporaryRegister", null, builder, 500, path);
                                if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                                {
                                    sTemRegValue = builder.ToString().Trim();
                                    builder.Clear();
                                    if (sTemRegValue == "1")//表示存在临时注册
                                    {
                                        if (RegisterManage.VerifyInternetConnected())//有网
                                        {
                                            // Online, the temporary registration is turned into a
                                            // web registration. Success or failure is written to
                                            // the view first, then shown in a result dialog that
                                            // has no Owner.
                                            regResult = RegisterManage.WebTempSoftwareRegister();
                                            UpdateViewRegState(regResult, softwareInfo);
                                            if (!regResult)
                                            {
                                                //此处有一个网络临时注册失败有一个提示框
                                                string msgField = LanguageResManager.GetResourceValue("activate_error_code_4");
                                                ActivateResultView result = new ActivateResultView(false, msgField);
                                                result.ShowDialog();
                                            }
                                            else
                                            {
                                                ActivateResultView result = new ActivateResultView(true, "");
                                                result.ShowDialog();
                                            }
                                        }
                                        else//无网注册时间大于24小时，验证临时注册结束，反之则注册，此处不进行网络验证
                                        {
                                            // Offline, the temporary registration stays valid only
                                            // while the saved registration time is less than one
                                            // whole day away from now.
                                            DateTime time = DateTime.Now;
                                            ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "regTimes", null, builder, 800, path);
                                            if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                                            {
                                                sRegTime = builder.ToString().Trim();
                                                if (!string.IsNullOrEmpty(sRegTime))
                                                {
                                                    sRegTime = AESManager.BaseAES.DecryptData(sRegTime);
                                                }
                                                else
                                                {
                                                    // The value is "-1" only when the stored regTimes is
                                                    // whitespace; "-1" means no usable time, and the
                                                    // registration is treated as not overdue.
                                                    sRegTime = "-1";
                                                }
                                            }
                                            bool isOverdueTime = false;
                                            if (sRegTime != "-1")
                                            {
                                                // The decrypted text is parsed with the current
                                                // culture's date rules; a parse failure is caught by
                                                // the outer handler and logged.
                                                DateTime ssTime = DateTime.Parse(sRegTime);
                                                isOverdueTime = this.ComparisonTime(ssTime, time);
                                            }
                                            else
                                            {
                                                isOverdueTime = false;
                                            }
                                            if (isOverdueTime)
                                            {
                                                UpdateViewRegState(false, softwareInfo);
                                                // Writing "2" makes the next start take the expired
                                                // branch, which requires a network connection to
                                                // re-register.
                                                ToolsHelper.WindowAPI.Win32API.WritePrivateProfileString(ApplicationName, "TemporaryRegister", "2", path); //临时注册失效
                                                string msgField = LanguageResManager.GetResourceValue("activate_temporary_failure");
                                                ActivateResultView result = new ActivateResultView(false, msgField);
                                                result.ShowDialog();
                                            }
                                            else
                                            {
                                                // Inside the one-day window, the software counts as
                                                // registered without any check.
                                                regResult = true;
                                                UpdateViewRegState(regResult, softwareInfo);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (sTemRegValue == "2")
                                        {
                                            if (RegisterManage.VerifyInternetConnected())//有网
                                            {
                                                // Expired temporary registration, online. The
                                                // encrypted RegisterKey is decrypted and checked
                                                // with CheckRegKey, and web registration is tried
                                                // only when activiate is 0. Every other outcome
                                                // counts as a failure.
                                                builder.Clear();
                                                string registerKey = "";
                                                string key = "";
                                                regResult = false;
                                                ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "RegisterKey", null, builder, 500, path);
                                                if (builder != null && !string.IsNullOrEmpty(builder.ToString()))
                                                {
                                                    registerKey = builder.ToString().Trim();
                                                }
                                                if (!string.IsNullOrEmpty(registerKey))
                                                {
                                                    key = AESManager.BaseAES.DecryptData(registerKey);
                                                }
                                                else
                                                {
                                                    key = "";
                                                }
                                                if (!string.IsNullOrEmpty(key))
                                                {
                                                    KeyState state = RegisterManage.CheckRegKey(key);
                                                    if (state.activiate == 0)
                                                    {
                                                        //验证成功
                                                        regResult = RegisterManage.WebRegisterProduct(state, key);
                                                    }
                                                }
                                                UpdateViewRegState(regResult, softwareInfo);
                                                if (!regResult)
                                                {
                                                    string msgField = LanguageResManager.GetResourceValue("activate_error_code_4");
                                                    ActivateResultView result = new ActivateResultView(false, msgField);
                                                    result.ShowDialog();
                                                }
                                                else
                                                {
                                                    ActivateResultView result = new ActivateResultView(true, "");
                                                    result.ShowDialog();
                                                }
                                            }
                                            else
                                            {
                                                // An expired temporary registration with no network
                                                // always fails, with message code 6.
                                                UpdateViewRegState(false, softwareInfo);
                                                string msgField = LanguageResManager.GetResourceValue("activate_error_code_6");
                                                ActivateResultView result = new ActivateResultView(false, msgField);
                                                result.ShowDialog();
                                            }
                                        }
                                        else//需读取等级码
                                        {
                                            builder.Clear();
                                            // StartCount is an encrypted count of starts. It
                                            // decides whether this start checks the license online
                                            // or only locally.
                                            ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "StartCount", null, builder, 500, path);
                                            string strCun = builder.ToString().Trim();
                                            if (!string.IsNullOrEmpty(strCun))
                                            {
                                                strCun = AESManager.BaseAES.DecryptData(strCun);
                                            }
                                            else
                                            {
                                                // A missing count is treated as 10, so the first
                                                // counted start goes straight to the online check
                                                // (10 + 1 = 11, which is more than 9).
                                                strCun = "10";
                                            }

                                            // Decrypted text that is not a number makes
                                            // Convert.ToInt32 throw; the outer catch logs it, and
                                            // the count and the state stay unchanged.
                                            int iApastCun = Convert.ToInt32(strCun);
                                            iApastCun = iApastCun + 1;
                                            string appCount = AESManager.BaseAES.EncryptData(iApastCun.ToString());
                                            // The incremented count is saved before any
                                            // verification, so it advances whether the check below
                                            // succeeds or fails.
                                            ToolsHelper.WindowAPI.Win32API.WritePrivateProfileString(ApplicationName, "StartCount", appCount, path);//软件启动计数
                                            string resultMessage = "";
                                            // The online check runs only above 9. A stored 8
                                            // becomes 9 and is checked locally; a stored 9 becomes
                                            // 10 and is checked online.
                                            if (iApastCun > 9)
                                            {
                                                if (RegisterManage.VerifyInternetConnected())
                                                {
                                                    if (!RegisterManage.VerifyWebSoftwareRegister())
                                                    {
                                                        UpdateViewRegState(false, softwareInfo);
                                                        resultMessage = RegisterManage.ResultMessage;
                                                        ActivateResultView result = new ActivateResultView(false, resultMessage);
                                                        result.ShowDialog();
                                                    }
                                                    else
                                                    {
                                                        // A successful online check resets the stored count
                                                        // to encrypted "0". The next nine starts (1 to 9)
                                                        // then use the local check, and the tenth goes
                                                        // online again.
                                                        string spastCun = "0";
                                                        spastCun = AESManager.BaseAES.EncryptData(spastCun);
                                                        ToolsHelper.WindowAPI.Win32API.WritePrivateProfileString(ApplicationName, "StartCount", spastCun, path);//软件启动计数
                                                        UpdateViewRegState(true, softwareInfo);
                                                    }
                                                }
                                                else
                                                {
                                                    builder.Clear();
                                                    // Offline, the local ActivationCode is checked
                                                    // instead of failing outright; an empty code counts
                                                    // as unregistered.
                                                    ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "ActivationCode", null, builder, 500, path);
                                                    string registerKey = builder.ToString().Trim();
                                                    regResult = false;
                                                    if (!string.IsNullOrEmpty(registerKey))
                                                    {
                                                        regResult = RegisterManage.VerifyAESLocalSoftwareRegister(registerKey);
                                                    }
                                                    else
                                                    {
                                                        regResult = false;
                                                    }
                                                    UpdateViewRegState(regResult, softwareInfo);
                                                    if (!regResult)
                                                    {
                                                        string msgField = LanguageResManager.GetResourceValue("activate_error_code_9");
                                                        ActivateResultView result = new ActivateResultView(false, msgField);
                                                        result.ShowDialog();
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                builder.Clear();
                                                // Same local ActivationCode check as the offline
                                                // branch above, used for starts that have not yet
                                                // reached the online threshold.
                                                ToolsHelper.WindowAPI.Win32API.GetPrivateProfileString(ApplicationName, "ActivationCode", null, builder, 500, path);
                                                string registerKey = builder.ToString().Trim();
                                                regResult = false;
                                                if (!string.IsNullOrEmpty(registerKey))
                                                {
                                                    regResult = RegisterManage.VerifyAESLocalSoftwareRegister(registerKey);
                                                }
                                                else
                                                {
                                                    regResult = false;
                                                }
                                                UpdateViewRegState(regResult, softwareInfo);
                                                if (!regResult)
                                                {
                                                    string msgField = LanguageResManager.GetResourceValue("activate_error_code_9");
                                                    ActivateResultView result = new ActivateResultView(false, msgField);
                                                    result.ShowDialog();
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // The exception is only logged, with its stack trace and message; any
                        // state already set before the throw stays in place.
                        ToolsHelper.SysLog.LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", exc.StackTrace, exc.Message), ToolsHelper.SysLog.LogMessager.LogMessageType.Error);
                    }
                }
            }
        }
        /// <summary>
        /// 验证时间到期
        /// </summary>
        private bool ComparisonTime(DateTime date1, DateTime date2)
        {
            // Both times become tick-based spans. Duration takes the absolute difference, so a
            // saved time in the future counts the same as one in the past.
            TimeSpan oldTime = new TimeSpan(date1.Ticks);
            TimeSpan nowTime = new TimeSpan(date2.Ticks);
            //天数
            TimeSpan oTime = oldTime.Subtract(nowTime).Duration();
            // Days counts only whole days: a gap of 23h59m gives 0 and returns false (not
            // overdue), while 25h gives 1 and returns true.
            if (oTime.Days < 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// 更新注册状态
        /// </summary>
        /// <param name="regResult"></param>
        /// <param name="software"></param>
        private void UpdateViewRegState(bool regResult, SoftwareInfo software)
        {
            // On success, only the button and the flag change, and the title stays as it is. On
            // failure, all three change to the unregistered state.
            if (regResult)
            {
                software.IsRegister = true;
                registerBtn.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                software.IsRegister = false;
                registerBtn.Visibility = System.Windows.Visibility.Visible;
                string titleCaption = LanguageResManager.GetResourceValue("Window_Title_unregister");
                labTitle.Content = titleCaption;
                this.Title = titleCaption;
            }
        }
        #endregion
        /// <summary>
        /// 关于按钮
        /// </summary>
        private void AboutBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same dialog as the dropdown's About item, owned by this window and modal.
            AboutWindow about = new AboutWindow();
            about.Owner = this;
            about.ShowDialog();
        }
        /// <summary>
        /// facebook按钮
        /// </summary>
        private void FackBookBtn_Click(object sender, RoutedEventArgs e)
        {
            // Same link as the dropdown's Facebook item, taken directly from the language
            // resources.
            string url = LanguageResManager.GetResourceValue("Facebook_Url");
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// 需要帮助按钮
        /// </summary>
        private void ContackBtn_Click(object sender, RoutedEventArgs e)
        {
            string url = "";
            if (AffiliateManage.IsAffiliate)
            {
                // Unlike the dropdown support item, which uses SupportU, this button uses the
                // GuideU affiliate replacement. Both fall back to Guid_Url.
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.GuideU);
                if (string.IsNullOrEmpty(url))
                {
                    url = LanguageResManager.GetResourceValue("Guid_Url");
                }
            }
            else
            {
                url = LanguageResManager.GetResourceValue("Guid_Url");
            }
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// help button
        /// </summary>
        private void HelpBtn_Click(object sender, RoutedEventArgs e)
        {
            // The help link has no affiliate replacement, only the localized Help_Url.
            string url = LanguageResManager.GetResourceValue("Help_Url");
            CommonTools.OpenWebPage(url);
        }
        /// <summary>
        /// 注册按钮
        /// </summary>
        private void registerBtn_Click(object sender, RoutedEventArgs e)
        {
            // The register window receives this window in its constructor and as Owner, and is
            // shown modally.
            new RegisterWindow(this) { Owner = this }.ShowDialog();
        }

    }
}
