/*
 * Shows a borderless dialog whose message and button depend on a DowniTunesType key, and opens a
 * web page when the button is clicked. The keyed constructor stores the key before the handlers
 * run. Window_Loaded picks a localized message by the key's name and fills in the product name,
 * and DownloadiTunes_Click picks the URL by the same key. When the message text changes size, the
 * window is resized and recentred vertically.
 */
namespace SyncPhotoUI.View.Window
{
    using System;
    using System.Drawing;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using SyncPhotoUI.Controls;
    using SyncPhotoUI.Utilities;
    using ToolsHelper.RegisterInfo;

    /// <summary>
    /// DownloadiTunesView.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadiTunesView : System.Windows.Window
    {
        /// <summary>
        /// Only the second constructor sets this; the parameterless one leaves it at the enum's
        /// default, whose name then decides which case, if any, Window_Loaded and the click handler
        /// take.
        /// </summary>
        private DowniTunesType ResourceKey;

        public DownloadiTunesView()
        {
            InitializeComponent();
            // Unlike the keyed constructor, this takes the title from CommonTools rather than the
            // localized Window_Title resource.
            var title = CommonTools.GetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
        }

        public DownloadiTunesView(DowniTunesType KeyName)
        {
            ResourceKey = KeyName;    
            InitializeComponent();
            var title = LanguageResManager.GetResourceValue("Window_Title");
            this.lblTitle.Content = title;
            this.Title = title;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ToolsHelper.RegisterInfo.SoftwareInfo softInfo = SoftwareInfo.getInstence();
            string productName = softInfo.ProductName;

            this.btnDownLoad.Content = LanguageResManager.GetResourceValue("DownloadiTunesView_Button_DownloadiTunes");
            // Cases match enum member names as strings; any other name leaves the tip text unset
            // and keeps the localized download caption.
            switch (ResourceKey.ToString())
            {
                case "NeedUpdate":
                    string needUpdate = LanguageResManager.GetResourceValue("MSG_DowniTunes_NeedUpdate");
                    this.txtTips.Text = string.Format(needUpdate, productName);
                    break;
                case "UpgradeSoftWare":
                    string UpgradeSoftWare = LanguageResManager.GetResourceValue("MSG_DowniTunes_UpgradeSoftWare");
                    // The product name is passed twice, so the resource may use both {0} and {1}.
                    this.txtTips.Text = string.Format(UpgradeSoftWare, productName, productName);
                    // The button reads Ok for this key, but clicking it still opens Download_Url
                    // rather than closing the window.
                    this.btnDownLoad.Width = 75;
                    this.btnDownLoad.Content = "Ok";
                    break;
                case "NoInstall":
                    string noInstall = LanguageResManager.GetResourceValue("MSG_DowniTunes_NoInstall");
                    this.txtTips.Text = string.Format(noInstall, productName);
                    break;
                case "Phishing":
                    string phishingMsg = LanguageResManager.GetResourceValue("MSG_DowniTunes_Phishing");
                    this.txtTips.Text = string.Format(phishingMsg, productName);
                    break;
                default:
                    break;
            }
        }

        private void DownloadiTunes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string url = "";
                if (ResourceKey.ToString() == "UpgradeSoftWare")
                {
                    url = LanguageResManager.GetResourceValue("Download_Url");
                }
                else
                {
                    url = LanguageResManager.GetResourceValue("DownLoadiTunes_Url");
                }

                // An empty or missing URL resource opens nothing.
                if (!string.IsNullOrEmpty(url))
                {
                    CommonTools.OpenWebPage(url);
                }
            }
            catch (Exception)
            {

            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A 5-pixel blur while inactive, against 8 in Window_Activated, signals focus; zero
            // depth keeps the shadow even on all sides.
            System.Windows.Media.Effects.DropShadowEffect dropShadow = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 5;
            dropShadow.ShadowDepth = 0;
            this.MainPanel.Effect = dropShadow;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadow = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadow.Color = Colors.Black;
            dropShadow.BlurRadius = 8;
            dropShadow.ShadowDepth = 0;
            this.MainPanel.Effect = dropShadow;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void txtTips_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The height is the wrapped text height plus each fixed part around it plus 8; e.g. 60
            // text + 20 margins + 30 button + 10 bottom margin + 40 header + 4 border + 20 panel
            // margins + 8 = 192.
            this.Height = e.NewSize.Height
                + txtTips.Margin.Top
                + txtTips.Margin.Bottom
                + btnDownLoad.ActualHeight
                + btnDownLoad.Margin.Bottom
                + this.HeadPanel.ActualHeight
                + this.BottomBorder.ActualHeight
                + this.MainPanel.Margin.Top
                + this.MainPanel.Margin.Bottom
                + 8;
            
            double screenHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            // Only the vertical position is recentred, using the working area height; e.g. a
            // height of 1040 and a window of 192 give Top 424.
            this.Top = screenHeight / 2 - this.Height / 2;
        }
    }
}
