/*
 * A frameless wait dialog shows the application title, sizes its height to fit its text and
 * centers itself vertically on the screen's working area. Its shadow strength follows activation,
 * its header drags the window, and its minimize button acts on the owner window rather than on the
 * dialog itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyncPhotoUI.Controls;
using System.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;


namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// ?™—æ∑¬QÕ•™?™¬? WaitView.xaml
    /// </summary>
    public partial class WaitView : System.Windows.Window
    {


        public WaitView()
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        #region event
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // A zero ShadowDepth spreads the shadow evenly around MainPanel; the softer 5-unit
            // blur marks the window as inactive, against 8 in Window_Activated.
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
            // This minimizes the owner, not the dialog, so Owner must be set before the dialog is
            // shown.
            Owner.WindowState = WindowState.Minimized;
        }

        

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Button btn = sender as Button;
            // Any button whose MinWidth is 0 is collapsed to zero width whenever its size changes.
            if (btn.MinWidth == 0.0)
            {
                btn.Width = 0;
            }
        }

        #endregion

        //ƛˆ?°ùÀ∑?üÀ£©
        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The window is 116 units taller than the text. Top is then set so the window sits
            // mid-height on the primary screen's working area. For example, text 84 gives a height
            // of 200, and a working area of 1040 gives Top = 520 - 100 = 420. Left is not changed.
            this.Height = e.NewSize.Height + 116;
            //show in the center of screen
            double height = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            this.Top = height / 2 - this.Height / 2;
        }
    }

        
    
}
