/*
 * Dialog that replaces a software license: the user's text is sent to an online validation client,
 * and the reply decides whether to re-register, how the main window's register button and title
 * look, and the shared SoftwareInfo registration flag. After any outcome it closes itself and may
 * show a modal result dialog. The MainPanel shadow changes with window activation, and size
 * changes re-center the dialog over the window held by MainWindowManager.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using SyncPhotoUI.Controls;
using SyncPhotoUI.Utilities;


namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// UpdateLicenseView.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateLicenseView : System.Windows.Window
    {

        /// <summary>
        /// Main window whose register button, title and label are updated after a license reply;
        /// when null, those updates are skipped and only the result dialogs appear.
        /// </summary>
        private MainWindow _mainwindow = null;
        public UpdateLicenseView(MainWindow mainwindow)
        {
            InitializeComponent();
            // The same title goes to the custom title label and the system title, so both always
            // match.
            string title = CommonTools.GetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
            _mainwindow = mainwindow;
        }


        /// <summary>
        /// 窗口失去激活
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive window gets a tighter shadow (blur 5) than an active one (blur 8), so
            // focus shows through the border glow alone.
            DropShadowEffect shadowEffect = new DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 5;
            shadowEffect.ShadowDepth = 0;
            MainPanel.Effect = shadowEffect;


        }

        /// <summary>
        /// 窗口激活
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect shadowEffect = new DropShadowEffect();
            shadowEffect.Color = Colors.Black;
            shadowEffect.BlurRadius = 8;
            shadowEffect.ShadowDepth = 0;
            MainPanel.Effect = shadowEffect;

        }


        /// <summary>
        /// 鼠标获得文本框的焦点，清除提示语
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            // A Tag of "userinfo" marks a box still holding its hint text; resetting the Tag means
            // only the first focus clears it, so later focus keeps what the user typed.
            if (txt.Tag.ToString() == "userinfo")
            {
                txt.Tag = "";
                txt.Text = "";
            }
        }


        /// <summary>
        /// 改变窗口大小
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Height follows the reported new height plus a fixed 116; for example, a new height
            // of 300 gives 416.
            this.Height = e.NewSize.Height + 116;
            MainWindowManager mwm = MainWindowManager.CreateInstence();
            if (mwm != null)
            {
                MainWindow mainWindow = mwm.MainWindowObject;

                double top = mainWindow.Top;
                double left = mainWindow.Left;
                // Centers on the main window: with the main window at left 100 and width 800, and
                // this dialog 400 wide, Left = 400 - 200 + 100 = 300; Top is computed the same
                // way.
                this.Left = ((mainWindow.ActualWidth) / 2) - (this.ActualWidth / 2) + left;
                this.Top = (mainWindow.ActualHeight) / 2 - (this.ActualHeight / 2) + top;
            }

        }


        /// <summary>
        /// 激活关闭按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window, not this dialog.
            this.Owner.WindowState = WindowState.Minimized;
        }


        /// <summary>
        /// 激活覆盖按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Replace_Click(object sender, RoutedEventArgs e)
        {
            string strInfo = userInfoTxt.Text.Trim();
            // Empty or all-whitespace input does nothing, and the dialog stays open.
            if (!string.IsNullOrEmpty(strInfo))
            {
                string result = "";

                verifyonline.imobie_validationPortClient vc = new SyncPhotoUI.verifyonline.imobie_validationPortClient();
                // The raw reply string is used both for matching and as text shown to the user.
                result = vc.relevance_licence(strInfo, "phototrans");

                // When the reply matches the replace rule, the license is registered again from
                // that reply; otherwise the reply code alone sets the main window state.
                bool isReplace = RegisterManage.MatchReplaceResult(result, strInfo);
                if (isReplace)
                {
                    //重新激活
                    bool success = RegisterManage.WebRegister(result);
                    if (success)
                    {
                        //更改主窗体注册按钮的显示
                        if (_mainwindow != null)
                        {
                            // A successful registration hides the register button and restores the
                            // plain title.
                            _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                            string str = LanguageResManager.GetResourceValue("Window_Title");
                            _mainwindow.Title = str;
                            _mainwindow.labTitle.Content = str;

                            ToolsHelper.RegisterInfo.SoftwareInfo regInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                            // Shared registration flag, read elsewhere through the same
                            // getInstence singleton.
                            regInfo.IsRegister = true;
                        }
                        StringBuilder info = new StringBuilder();
                        info.AppendLine(LanguageResManager.GetResourceValue("server_success"));
                        info.Append(result.ToString());
                        // Closing before ShowDialog keeps the modal result dialog from stacking
                        // over this one.
                        this.Close();
                        ReplaceRegisterDialog pa = new ReplaceRegisterDialog(info.ToString());
                        pa.ShowDialog();
                    }
                    else
                    {
                        string errorinfo = "";
                        // Failure text comes from RegisterManage.ResultMessage, which the
                        // WebRegister call just made.
                        errorinfo=RegisterManage.ResultMessage;
                        this.Close();
                        ActivateResultView isActivateView = new ActivateResultView(false,errorinfo);
                        isActivateView.ShowDialog();
                    }


                }
                else
                {
                    // Reply "015" counts as unregistered: the button is shown again and IsRegister
                    // is cleared. Any other non-replace reply marks the software as registered.
                    if (!result.Equals("015"))
                    {
                        //更改主窗体注册按钮的显示
                        if (_mainwindow != null)
                        {
                            _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Collapsed;
                            string str = LanguageResManager.GetResourceValue("Window_Title");
                            _mainwindow.Title = str;
                            _mainwindow.labTitle.Content = str;

                            ToolsHelper.RegisterInfo.SoftwareInfo regInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                            regInfo.IsRegister = true;
                        }
                    }
                    else
                    {
                        //更改主窗体注册按钮的显示
                        if (_mainwindow != null)
                        {
                            _mainwindow.registerBtn.Visibility = System.Windows.Visibility.Visible;
                            string str = LanguageResManager.GetResourceValue("Window_Title");
                            _mainwindow.Title = str;
                            _mainwindow.labTitle.Content = str;

                            ToolsHelper.RegisterInfo.SoftwareInfo regInfo = ToolsHelper.RegisterInfo.SoftwareInfo.getInstence();
                            regInfo.IsRegister = false;    
                        }
                    }
                    string errorinfo = "";
                    // Any message RegisterManage left behind is shown after closing, and only when
                    // it is non-empty; otherwise the dialog just closes.
                    errorinfo = RegisterManage.ResultMessage;
                    this.Close();
                    if (!string.IsNullOrEmpty(errorinfo))
                    {
                        ReplaceRegisterDialog pa = new ReplaceRegisterDialog(errorinfo);
                        pa.ShowDialog();
                    }           
                }
            }
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The header panel acts as the title bar, so pressing on it lets the user drag the
            // window.
            DragMove();
        }
    }
}
