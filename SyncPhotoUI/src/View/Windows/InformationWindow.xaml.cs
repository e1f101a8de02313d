using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Windows
{
    /// <summary>
    /// The trial limit and upgrade notice of an InformationViewModel. It has no window frame; it
    /// closes through the view model's CloseCommand once the countdown allows it.
    /// </summary>
    public partial class InformationWindow : System.Windows.Window
    {
        public InformationWindow()
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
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
