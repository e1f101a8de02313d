/*
 * Dialog window that shows the shared application title in its label and caption, and gives its
 * main panel a black drop shadow with blur radius 8 while focused and 5 while not. Dragging the
 * header moves the window, the close button closes it, and the minimize button minimizes the owner
 * window, so an owner must be assigned first. Whenever a text block resizes, the window's height
 * follows that block and it is re-centred vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// SelectAlbumView.xaml 的交互逻辑
    /// </summary>
    public partial class SelectAlbumView : System.Windows.Window
    {
        public SelectAlbumView()
        {
            InitializeComponent();

            string strTitle = CommonTools.GetWindowTitle();
            lblTitle.Content = strTitle;
            this.Title = strTitle; 
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A new effect object replaces the previous one on each focus change.
            DropShadowEffect myDropShadowEffect = new DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect myDropShadowEffect = new DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The 116 extra pixels are added to the text block height for the rest of the window;
            // e.g. a 200-high block gives a height of 316, and a 1040-high primary working area
            // gives Top = 520 - 158 = 362. Left is not changed.
            this.Height = e.NewSize.Height + 116;
            double screenheight = SystemInformation.WorkingArea.Height;
            this.Top = screenheight / 2 - this.Height / 2;
        }

    }
}
