using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// Shows the result of an update check in txtTips, which CheckUpdateViewModel fills, and
    /// offers the download page.
    /// </summary>
    public partial class UpdateView : System.Windows.Window
    {
        /// <summary>
        /// isManualCheck: the user asked for the check, so the window opens before the answer is
        /// known; otherwise CheckUpdateViewModel opens it only when a newer version exists.
        /// </summary>
        public UpdateView(bool isManualCheck)
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            string url = LanguageResManager.GetResourceValue("Download_Url");
            if (!string.IsNullOrEmpty(url))
            {
                CommonTools.OpenWebPage(url);
            }
            Close();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            MainPanel.Effect = new DropShadowEffect() { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 0 };
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            MainPanel.Effect = new DropShadowEffect() { Color = Colors.Black, BlurRadius = 8, ShadowDepth = 0 };
        }
    }
}
