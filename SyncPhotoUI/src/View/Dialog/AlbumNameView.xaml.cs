/*
 * Provides a borderless dialog for entering an album name, with its header and window title taken
 * from CommonTools. Each time the dialog becomes active, any existing text in the name box is
 * selected and the box gets keyboard focus. The border shadow is stronger while the dialog is
 * active and softer while it is not. The header buttons close the dialog or minimize its owner,
 * and dragging the header moves the dialog.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// AlbumNameView.xaml 的交互逻辑
    /// </summary>
    public partial class AlbumNameView : System.Windows.Window
    {
        public AlbumNameView()
        {   
            InitializeComponent();
            //设置标题
            string titleName = CommonTools.GetWindowTitle();
            // The same title text goes to both the custom header label and the Window title, which
            // the system shows in places such as the taskbar.
            this.lblTitle.Content = titleName;
            this.Title = titleName;
        }
        
        //窗体加载事件
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        //窗体失去焦点事件
        private void Window_Deactivated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect bitmapEffect = new System.Windows.Media.Effects.DropShadowEffect();
            bitmapEffect.Color = Colors.Black;

            bitmapEffect.BlurRadius = 5;
            bitmapEffect.ShadowDepth = 0;
            MainPanel.Effect = bitmapEffect;
        }
        
        //窗体获得焦点事件
        private void Window_Activated(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(txtAlbumName.Text) == false)
            {
                // Selecting the whole name lets typed input replace it; an empty box is skipped
                // because there is nothing to select.
                txtAlbumName.Select(0, txtAlbumName.Text.Length);
            }
            // Focus is set after the selection so keyboard input goes straight into the name box.
            txtAlbumName.Focus();
            System.Windows.Media.Effects.DropShadowEffect bitmapEffect = new System.Windows.Media.Effects.DropShadowEffect();
            bitmapEffect.Color =Colors.Black;

            bitmapEffect.BlurRadius = 8;
            bitmapEffect.ShadowDepth = 0;
            MainPanel.Effect = bitmapEffect;
        }

        //关闭按钮事件
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        //最小化按钮事件
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner rather than this dialog, so it needs Owner to be set.
            Owner.WindowState = WindowState.Minimized;
        }

        //标题栏被按下
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }  
    }
}
