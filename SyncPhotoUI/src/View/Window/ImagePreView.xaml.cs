using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.ViewModel.Window;

namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// Import preview: lists the picked pictures with a tick each, then OK or Cancel. On load a
    /// loading dialog runs ImagePreViewViewModel.CreatePerviewList on a worker thread and closes
    /// when the list and its thumbnails are built.
    /// </summary>
    public partial class ImagePreView : System.Windows.Window
    {
        public ImagePreView()
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ImagePreViewViewModel vm = this.DataContext as ImagePreViewViewModel;
            if (vm == null)
            {
                return;
            }
            MessageView messageView = new MessageView(true);
            messageView.Owner = this;
            MessageViewModel messageViewModel = new MessageViewModel(LanguageResManager.GetResourceValue("MSG_Loading"));
            messageViewModel.IsRefreshDate = true;
            messageViewModel.RefreshEvent += new MessageViewModel.RefreshEventHandler(delegate(object msgVm)
            {
                Thread thread = new Thread(delegate()
                {
                    vm.CreatePerviewList((MessageViewModel)msgVm);
                    Application.Current.Dispatcher.Invoke(new Action(delegate
                    {
                        ((MessageViewModel)msgVm).MessageViewObject.Close();
                    }));
                });
                thread.IsBackground = true;
                thread.Start();
            });
            messageView.DataContext = messageViewModel;
            messageView.ShowDialog();
        }

        /// <summary>
        /// The tick in the bottom bar ticks or clears every picture.
        /// </summary>
        private void ChkAll_Click(object sender, RoutedEventArgs e)
        {
            ImagePreViewViewModel vm = this.DataContext as ImagePreViewViewModel;
            if (vm != null)
            {
                bool isChecked = ChkAll.IsChecked == true;
                // Only changed items are set, because each set counts in SelectTotal.
                foreach (PerviewImageInfo item in vm.PhotoCollection)
                {
                    if (item.IsSelected != isChecked)
                    {
                        item.IsSelected = isChecked;
                    }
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

        private void HeadPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }
    }
}
