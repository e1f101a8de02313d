/*
 * A frameless license-activation window takes a key from the user. Register_Click checks the key
 * and an activation library beside the executable. It then activates online, temporarily or
 * locally, depending on the key's state and on connectivity. On success it updates the main window
 * passed to the constructor and the shared SoftwareInfo instance, then shows a result dialog whose
 * closing also closes this window. Online activation runs on a worker thread and returns to the UI
 * thread through the dispatcher.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using SyncPhotoUI.Controls;
using SyncPhotoUI.Utilities;
using System.Media;
using SyncPhotoUI.View.Dialog;
using System.Threading;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;


namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// ±?¬¬∑¬QÕ•™?™¬? RegisterWindow.xaml
    /// </summary>
    public partial class RegisterWindow : System.Windows.Window
    {

        /// <summary>
        /// This is the main window to update after a successful activation. It may be null, and
        /// every success path checks it before touching it.
        /// </summary>
        private MainWindow _mainwindow = null;

        public RegisterWindow(MainWindow mainwindow)
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
            _mainwindow = mainwindow;
        }

        #region event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // The weaker shadow marks the window as inactive; Window_Activated restores the
            // stronger blur of 8.
            DropShadowEffect effect = new DropShadowEffect()
            {
                Color = System.Windows.Media.Colors.Black,
                BlurRadius = 5,
                ShadowDepth = 0

            };
            MainPanel.Effect = effect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect effect = new DropShadowEffect()
            {
                Color = System.Windows.Media.Colors.Black,
                BlurRadius = 8,
                ShadowDepth = 0

            };
            MainPanel.Effect = effect;
        }

        private void CloseBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // This minimizes the owner, so Owner must be set before this window is shown.
            Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // TipsPopup is its own popup window and does not move with this window, so it is
            // closed before DragMove. DragMove is only valid while the left button is pressed,
            // which holds inside this handler.
            if (TipsPopup.IsOpen)
            {
                TipsPopup.IsOpen = false;
            }
            this.DragMove();
        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn.MinWidth == 0.0)
            {
                btn.Width = 0;
            }
        }
        #endregion

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window becomes 116 units taller than the reported new height; for example, 200
            // gives 316.
            this.Height = e.NewSize.Height + 116;
            // The window is centered over the window held by MainWindowManager, not over
            // _mainwindow. For example, with Left 100, width 800 and this window's width 400, Left
            // becomes 400 - 200 + 100 = 300.
            MainWindowManager main = MainWindowManager.CreateInstence();
            if (main != null)
            {
                //¬?¬??∑V±?¬¬∑…¢¬?≤„•Æ≠???±Æ
                MainWindow mainWindow = main.MainWindowObject;
                double top = mainWindow.Top;
                double left = mainWindow.Left;

                this.Left = (mainWindow.ActualWidth / 2) - (this.ActualWidth / 2) + left;
                this.Top = (mainWindow.ActualHeight / 2) - (this.ActualHeight / 2) + top;
            }
        }

        /// <summary>
        /// An invalid key returns early. An online attempt starts a worker thread and finishes
        /// after this method has returned. Every other outcome is decided synchronously here.
        /// </summary>
        private void Register_Click(object sender, RoutedEventArgs e)
        {
            //∆Ó·¬¡ÊôËÕ¥÷π”Æ
            string key = txtRegisterKey.Text.Trim();

            // Each failed precondition sets this flag to true, and that shows the single generic
            // error alert at the end of the method.
            bool isLocalLicenseLocationRight = false;

            // A key that is empty after trimming goes straight to the generic error.
            if (!string.IsNullOrEmpty(key))
            {
                //iActivateùËÕºüÀÕ“π¬∑Õ≥¬?÷£¬Q£¨…µ¬DÕ≤°¬Ò¡≤“π¬∑Õ≥í¬· iActivateùË£¨≤”‘ö∆Ó·¬¡∆?£¨≤¬I°ê¡Ú?
                string path = System.AppDomain.CurrentDomain.BaseDirectory;

                // Activation needs iActivate.dll in the application base directory, and the signer
                // check on it must return true; otherwise the generic error is shown.
                if (!string.IsNullOrEmpty(path))
                {
                    path = System.IO.Path.Combine(path, "iActivate.dll");
                    if (System.IO.File.Exists(path))
                    {
                        bool right = ToolsHelper.Tool.CommonTools.GetNameOfSigner(path, "calriVio Co., Ltd");
                        if (right)
                        {
                            // An invalid key gets its own alert and a log entry, then returns so
                            // that the generic alert below is not shown as well.
                            KeyState keyState = RegisterManage.CheckRegKey(key);
                            if (!keyState.valid)
                            {
                                string errStr = LanguageResManager.GetResourceValue("activate_error_code_1");
                                ActivateResultView alert = new ActivateResultView(false, errStr);
                                alert.Owner = this;
                                alert.ShowDialog();
                                LogMessager.WriteInfo("Licence Location Checking Error.");
                                return;
                            }
                            else
                            {
                                bool result = false;
                                string promptString = "";
                                // An activiate value of 0 takes the online or temporary path; any
                                // other value registers locally.
                                if (keyState.activiate == 0)
                                {
                                    // Connectivity chooses online activation; without it, the key
                                    // is registered temporarily.
                                    bool isValidNetWork = RegisterManage.VerifyInternetConnected();
                                    if (isValidNetWork)
                                    {
                                        // This status text stays visible until the dispatcher
                                        // callback clears it.
                                        networkActivate.Text = LanguageResManager.GetResourceValue("activating_id");
                                        // The web call runs on a new thread so the UI stays
                                        // responsive. The lambda captures result and promptString.
                                        // Every UI update goes back through the dispatcher because
                                        // WPF controls may only be touched on the thread that owns
                                        // them.
                                        ThreadStart ts = () =>
                                        {
                                            result = RegisterManage.WebRegisterProduct(keyState, key);
                                            Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                                {
                                                    networkActivate.Text = "";
                                                    if (result)
                                                    {
                                                        //make the actived licence point to main windows's licence, so that it will sync.
                                                        if (_mainwindow != null)
                                                        {
                                                            // On success, the main window's register button is
                                                            // hidden, its title is reset from the Window_Title
                                                            // resource, and SoftwareInfo is marked as
                                                            // registered.
                                                            _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                                                            string title = LanguageResManager.GetResourceValue("Window_Title");
                                                            _mainwindow.Title = title;
                                                            _mainwindow.labTitle.Content = title;
                                                            SoftwareInfo info = SoftwareInfo.getInstence();
                                                            info.IsRegister = true;
                                                        }
                                                        // promptString is still empty on this path, so the
                                                        // success dialog receives an empty message.
                                                        ActivateResultView alert = new ActivateResultView(true, promptString);
                                                        // Only success dialogs are wired to this handler, so
                                                        // when one closes this window closes too. The
                                                        // handler is removed after the modal ShowDialog
                                                        // returns.
                                                        alert.childWinClosingEvent += new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                                        alert.Owner = this;
                                                        alert.ShowDialog();
                                                        alert.childWinClosingEvent -= new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                                    }
                                                    else
                                                    {
                                                        // The failure text comes from
                                                        // RegisterManage.ResultMessage, read on the UI
                                                        // thread after the web call has finished.
                                                        promptString = RegisterManage.ResultMessage;

                                                        ActivateResultView alert = new ActivateResultView(false, promptString);
                                                        alert.Owner = this;
                                                        alert.ShowDialog();
                                                    }
                                                }));
                                        };
                                        // The thread is not marked as background, so it keeps the
                                        // process alive until the web call ends. Register_Click
                                        // returns at once with the flag still false, so no generic
                                        // alert follows.
                                        Thread a = new Thread(ts);
                                        a.Start();
                                    }
                                    else
                                    {
                                        result = RegisterManage.TemporaryRegisterProduct(keyState, key);
                                        if (result)
                                        {
                                            // Temporary registration shows a localized
                                            // temporary-success message.
                                            promptString = LanguageResManager.GetResourceValue("activate_temporary_success");
                                            //make the actived licence point to main windows's licence, so that it will sync.
                                            if (_mainwindow != null)
                                            {
                                                _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                                                string title = LanguageResManager.GetResourceValue("Window_Title");
                                                _mainwindow.Title = title;
                                                _mainwindow.labTitle.Content = title;
                                                SoftwareInfo info = SoftwareInfo.getInstence();
                                                info.IsRegister = true;
                                            }
                                            ActivateResultView alert = new ActivateResultView(true, promptString);
                                            alert.childWinClosingEvent += new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                            alert.Owner = this;
                                            alert.ShowDialog();
                                            alert.childWinClosingEvent -= new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                        }
                                    }
                                }
                                else
                                {
                                    // Only local registration uppercases the key; the online and
                                    // temporary calls receive it as trimmed.
                                    key = key.ToUpper();
                                    result = RegisterManage.LocalRegisterProduct(keyState, key);

                                    if (result)
                                    {
                                        //make the actived licence point to main windows's licence, so that it will sync.
                                        if (_mainwindow != null)
                                        {
                                            _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                                            string title = LanguageResManager.GetResourceValue("Window_Title");
                                            _mainwindow.Title = title;
                                            _mainwindow.labTitle.Content = title;
                                            SoftwareInfo info = SoftwareInfo.getInstence();
                                            info.IsRegister = true;
                                        }
                                        ActivateResultView alert = new ActivateResultView(true, promptString);
                                        alert.childWinClosingEvent += new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                        alert.Owner = this;
                                        alert.ShowDialog();
                                        alert.childWinClosingEvent -= new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
                                    }
                                    else
                                    {
                                        // A failed local registration falls through to the generic
                                        // error.
                                        isLocalLicenseLocationRight = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            isLocalLicenseLocationRight = true;
                        }
                    }
                    else
                    {
                        isLocalLicenseLocationRight = true;
                    }
                }
                else
                {
                    isLocalLicenseLocationRight = true;
                }
            }
            else
            {
                isLocalLicenseLocationRight = true;
            }

            // This is reached for an empty key, an empty base directory, a missing library, a
            // failed signer check or a failed local registration. All of them show the same
            // activate_error_code_1 message as an invalid key.
            if (isLocalLicenseLocationRight)
            {
                string errStr = LanguageResManager.GetResourceValue("activate_error_code_1");
                ActivateResultView alert = new ActivateResultView(false, errStr);
                alert.Owner = this;
                alert.ShowDialog();
                return;
            }

        }

        /// <summary>
        /// This repeats the success steps of Register_Click for a given prompt, but its result
        /// dialog has no Owner set.
        /// </summary>
        private void RegisterThrough(string promptString)
        {
            if (_mainwindow != null)
            {
                _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                string title = LanguageResManager.GetResourceValue("Window_Title");
                _mainwindow.Title = title;
                _mainwindow.labTitle.Content = title;
                SoftwareInfo info = SoftwareInfo.getInstence();
                info.IsRegister = true;
            }
            ActivateResultView alert = new ActivateResultView(true, promptString);
            alert.childWinClosingEvent += new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
            alert.ShowDialog();
            alert.childWinClosingEvent -= new ActivateResultView.ChildWindowClosingHandler(resultView_childWinClosingEvent);
        }


        /// <summary>
        /// Closing a success dialog closes this window. Failure dialogs are not wired to this
        /// handler, so the window stays open for another attempt.
        /// </summary>
        void resultView_childWinClosingEvent()
        {
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A click anywhere in the window dismisses TipsPopup; focusing the key box and
            // clicking the license button do the same.
            if (TipsPopup.IsOpen)
            {
                TipsPopup.IsOpen = false;
            }
        }

        private void txtRegisterKey_GotFocus(object sender, RoutedEventArgs e)
        {
            if (TipsPopup.IsOpen)
            {
                TipsPopup.IsOpen = false;
            }
        }

        private void licenseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (TipsPopup.IsOpen)
            {
                TipsPopup.IsOpen = false;
            }

            // MycommerceManage is checked last, so its URL overrides the affiliate URL when both
            // apply. An empty result falls back to the Buy_Url resource.
            string url = "";
            if (AffiliateManage.IsAffiliate)
            {
                url = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
            }
            if (MycommerceManage.IsMycommerce)
            {
                url = MycommerceManage.GetProductBuyUrl();
            }

            if (string.IsNullOrEmpty(url))
            {
                url = LanguageResManager.GetResourceValue("Buy_Url");
            }

            if (!string.IsNullOrEmpty(url))
            {
                // A {0} placeholder in the URL is filled with the application version; a URL
                // without one opens unchanged.
                if (url.Contains("{0}"))
                {
                    SoftwareInfo info = SoftwareInfo.getInstence();
                    url = string.Format(url, info.ProgramBaseInfo.AppVersion);
                }
                CommonTools.OpenWebPage(url);
            }
        }

    }
}
