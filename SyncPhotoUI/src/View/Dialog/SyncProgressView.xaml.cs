/*
 * Code-behind for the sync progress window: it sets the title, swaps the panel shadow between blur
 * 5 and 8 on deactivate and activate, minimizes the owner, lets the header drag the window, and
 * recenters it vertically when its size changes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Controls;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// Interaction logic for SyncProgressView.xaml
    /// </summary>
    public partial class SyncProgressView : System.Windows.Window
    {      
        public SyncProgressView()
        {
            this.InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            this.lblTitle.Content=title;
            this.Title = title;
        }

      
        private void Window_Deactivated(object sender, System.EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 5.0;
            dse.ShadowDepth = 0.0;
            this.MainPanel.Effect = dse;
        }

        private void Window_Activated(object sender, System.EventArgs e)
        {
            DropShadowEffect dse = new DropShadowEffect();
            dse.Color = Colors.Black;
            dse.BlurRadius = 8.0;
            dse.ShadowDepth = 0.0;
            this.MainPanel.Effect = dse;
        }

        /// <summary>
        /// Minimizes the owning window, so Owner must be set before this button is used.
        /// </summary>
        private void MinBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Only Top changes: the window is centered in the working-area height. For example, a
        /// height of 1040 and a 200-high window give Top = 520 - 100 = 420. The main window serves
        /// only as a null check.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            double fHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            MainWindow mw = MainWindowManager.CreateInstence().MainWindowObject;
            if (null != mw)
            {
                this.Top = fHeight / 2 - e.NewSize.Height / 2;
            }
        }



    }
}
