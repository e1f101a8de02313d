/*
 * The constructor of this dialog window sets its header label and title from a common title
 * string. Event handlers change the strength of the drop shadow around MainPanel as the window
 * gains or loses focus. Other handlers close the window, minimise the owner window, and let the
 * user drag the window by its header panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SyncPhotoUI.ViewModel;
using SyncPhotoUI.ViewModel.Window;
using SyncPhotoUI.Controls;
using System.Drawing;
using System.Windows.Threading;
using System.Resources;
using ToolsHelper;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// SendEmailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SendEmailWindow : System.Windows.Window
    {
        public SendEmailWindow()
        {
            InitializeComponent();
            // The same string fills both the visible header label and the Title property that the
            // system shows for the window.
            string windowTitle = CommonTools.GetWindowTitle();
            this.lblTitle.Content = windowTitle;
            this.Title = windowTitle;
        }


        private void Window_Deactivated(object sender, EventArgs e)
        {
            // When inactive, a softer 5-unit blur is used in place of the 8-unit blur used when
            // active, so the shadow shows focus. A ShadowDepth of 0 keeps the shadow centred on
            // every side.
            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadowEffect.Color = System.Windows.Media.Colors.Black;
            dropShadowEffect.BlurRadius = 5.0;
            dropShadowEffect.ShadowDepth = 0.0;
            MainPanel.Effect = dropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect dropShadowEffect = new System.Windows.Media.Effects.DropShadowEffect();
            dropShadowEffect.Color = System.Windows.Media.Colors.Black;
            dropShadowEffect.BlurRadius = 8.0;
            dropShadowEffect.ShadowDepth = 0.0;
            MainPanel.Effect = dropShadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimises the Owner window, not this dialog, so Owner must be set before the
            // button is used.
            Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button held down, which this event ensures.
            this.DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }  
    }
}
