/*
 * Code-behind for a user control that, once loaded, sizes itself and its line border to the panel
 * height from MainWindowManager.
 */
using System.Windows;
using System.Windows.Controls;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// PhotoFrame.xaml 的交互逻辑
    /// </summary>
    public partial class PhotoFrame : UserControl
    {
        public PhotoFrame()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 设置窗口尺寸
            this.Height = MainWindowManager.CreateInstence().PanelHeigth;
            // Copies this.Height, so it must come after the line above.
            this.LineBorder.Height = this.Height;
        }
    }
}
