/*
 * Hosts the photo viewer window. Stepping between photos is delegated to the view model's
 * PreviousCommand and NextCommand.
 */
using System.Windows;
using System.Windows.Input;
using ImobiePodLib;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.ViewModel;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// The photo viewer window; its DataContext is a PerviewViewViewModel. Left and Right step
    /// through the photos, Escape closes.
    /// </summary>
    public partial class PreviewView : System.Windows.Window
    {
        public PreviewView(PhotosInfoViewModel current, IPod ipod)
        {
            InitializeComponent();
            this.Title = CommonTools.GetWindowTitle();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            // Escape works without a view model, but the arrow keys need one.
            PerviewViewViewModel vm = this.DataContext as PerviewViewViewModel;
            if (e.Key == Key.Escape)
            {
                Close();
            }
            else if (vm != null && e.Key == Key.Left)
            {
                vm.PreviousCommand.Execute(null);
            }
            else if (vm != null && e.Key == Key.Right)
            {
                vm.NextCommand.Execute(null);
            }
        }
    }
}
