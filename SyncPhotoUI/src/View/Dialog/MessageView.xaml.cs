using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.ViewModel.Dialog;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// The general message and wait dialog of a MessageViewModel. When loaded it hands itself to
    /// the view model, which closes it through MessageViewObject, and starts the view model's
    /// RefreshEvent work when IsRefreshDate is set.
    /// </summary>
    public partial class MessageView : System.Windows.Window
    {
        public MessageView()
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        /// <summary>
        /// isLoading marks a loading dialog: it has no close button and closes when its work ends.
        /// </summary>
        public MessageView(bool isLoading)
            : this()
        {
            if (isLoading)
            {
                CloseBtn.Visibility = Visibility.Collapsed;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MessageViewModel vm = this.DataContext as MessageViewModel;
            if (vm != null)
            {
                vm.MessageViewObject = this;
                if (vm.IsRefreshDate)
                {
                    vm.RefreshDate();
                }
            }
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            MainPanel.Effect = new DropShadowEffect() { Color = Colors.Black, BlurRadius = 5, ShadowDepth = 0 };
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            MainPanel.Effect = new DropShadowEffect() { Color = Colors.Black, BlurRadius = 8, ShadowDepth = 0 };
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            MessageViewModel vm = this.DataContext as MessageViewModel;
            if (vm != null && vm.IsStopThread)
            {
                vm.StopProgressThread();
            }
            Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owner, as the other dialogs do.
            if (Owner != null)
            {
                Owner.WindowState = WindowState.Minimized;
            }
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // A button whose MinWidth is bound to 0 is not part of the button type, so it is
            // squeezed to zero width.
            Button btn = sender as Button;
            if (btn.MinWidth == 0.0)
            {
                btn.Width = 0;
            }
        }
    }
}
