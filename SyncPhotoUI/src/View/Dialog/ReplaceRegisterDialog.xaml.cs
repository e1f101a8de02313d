/*
 * Shows a dialog whose text is the prompt passed to the constructor and whose title comes from the
 * shared window-title helper. Its main panel's drop shadow is sharper when the window is active
 * and softer when it is not. Dragging the header moves the dialog, and the minimize button
 * minimizes the owner window. The dialog sizes its height to the prompt and recenters itself
 * vertically.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Input;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    public partial class ReplaceRegisterDialog : System.Windows.Window
    {
        public ReplaceRegisterDialog(string prompt)
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            this.Title = title;
            replacePrompt.Text = prompt;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            var myDropShadowEffect = new DropShadowEffect();
            // Set the color of the dropshadow.
            myDropShadowEffect.Color = Colors.Black;
            // Set the blur radius of the dropshadow.
            myDropShadowEffect.BlurRadius = 5;
            // Set the depth of the dropshadow.
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            // A blur radius of 8 when active, against 5 when inactive, makes the focused dialog
            // stand out.
            var myDropShadowEffect = new DropShadowEffect();
            // Set the color of the dropshadow.
            myDropShadowEffect.Color = Colors.Black;
            // Set the blur radius of the dropshadow.
            myDropShadowEffect.BlurRadius = 8;
            // Set the depth of the dropshadow.
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner window instead of this dialog, so an Owner must be set before
            // this button is used.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void TextBlock_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The 116 adds fixed room around the prompt text; for example, text 40 high gives a
            // window 156 high.
            this.Height = e.NewSize.Height + 116;

            double screenHeight = System.Windows.Forms.SystemInformation.WorkingArea.Height;
            // The dialog is centered on the working-area height only; for example, an area 1040
            // high and a window 156 high give a Top of 442.
            Top = screenHeight / 2- Height / 2;
        }
    }
}
