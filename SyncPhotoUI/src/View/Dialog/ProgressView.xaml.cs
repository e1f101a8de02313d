/*
 * Code-behind for a progress dialog: the constructor shows one title in both the label and the
 * window caption, focus changes swap the main panel's shadow, the header drags the window, and
 * resizing re-centres it vertically on the screen's working area.
 */
using SyncPhotoUI.Utilities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// ProgressView.xaml 的交互逻辑
    /// </summary>
    public partial class ProgressView : System.Windows.Window
    {
        public ProgressView()
        {
            InitializeComponent();
            string currentTitle = CommonTools.GetWindowTitle();
            this.lblTitle.Content = currentTitle;
            this.Title = currentTitle;
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect dropshadow = new DropShadowEffect();
            dropshadow.Color = Colors.Black;
            dropshadow.BlurRadius = 5;
            dropshadow.ShadowDepth = 0;
            this.MainPanel.Effect = dropshadow;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect dropshadow = new DropShadowEffect();
            dropshadow.Color = Colors.Black;
            dropshadow.BlurRadius = 8;
            dropshadow.ShadowDepth = 0;
            // A new effect replaces the previous one each time, so the shadow blurs at 8 while the
            // window is active and at 5 while it is inactive.
            this.MainPanel.Effect = dropshadow;
        }

        // 最小化主窗口
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimises the owner window rather than this dialog.
            this.Owner.WindowState = WindowState.Minimized;
        }

        // 窗体拖动
        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //获取屏幕工作区的高度
            double screenHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            MainWindow mw = MainWindowManager.CreateInstence().MainWindowObject;
            if (mw != null)
            {
                // Centres the dialog vertically in the working area: a working-area height of 1040
                // and a new height of 400 give Top = 520 − 200 = 320. This only runs when the main
                // window object is set.
                Top = screenHeight / 2 - e.NewSize.Height / 2;
            }
        }

    }
}
