/*
 * Shows an import-options dialog where the user picks either individual images or a folder, and
 * for a folder whether to search it and whether to create albums from subfolders. The two mode
 * boxes are kept mutually exclusive by r_Click, which also enables, disables and ticks the
 * folder-only boxes. The choices are written into public fields, and the caller reads them after
 * the window closes. IsOptionResult tells the caller whether the user confirmed or cancelled. The
 * window recentres itself over the main window whenever its size changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// ImportOption.xaml 的交互逻辑
    /// </summary>
    public partial class ImportOption : System.Windows.Window
    {
        /// <summary>
        /// True only when the confirm button closed the dialog; the close and cancel buttons leave
        /// it false.
        /// </summary>
        public bool IsOptionResult = false;
        /// <summary>
        /// Holds "images" or "folder"; if neither box is ticked at confirm time, the default
        /// "images" stays.
        /// </summary>
        public string OptionValue = "images";
        public bool IsSearch = false;
        public bool IsCreateAlbum = false;
        /// <summary>
        /// When isSubFolder is false the subfolder box is unticked and hidden, so Button_Click's
        /// visibility check always yields IsCreateAlbum false.
        /// </summary>
        public ImportOption(bool isSubFolder)
        {
            InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            lblTitle.Content = title;
            this.Title = title;
            if (!isSubFolder)
            {
                cbsubfolder.IsChecked = false;
                cbsubfolder.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The thinner shadow (blur 5 against 8 when active) shows that the dialog has lost focus.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect effect = new DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 5;
            effect.ShadowDepth = 0;

            MainPanel.Effect = effect;
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect effect = new DropShadowEffect();
            effect.Color = Colors.Black;
            effect.BlurRadius = 8;
            effect.ShadowDepth = 0;
            MainPanel.Effect = effect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Lets the user move the borderless window by dragging its header.
            this.DragMove();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool, so .Value assumes both boxes hold true or false and
            // never null.
            bool isPictures = r_picture.IsChecked.Value;
            bool isFolder = r_folder.IsChecked.Value;
            if (isPictures)
            {
                OptionValue = "images";
            }
            else if (isFolder)
            {
                OptionValue = "folder";
                if (cbsearch.IsChecked.Value)
                {
                    IsSearch = cbsearch.IsChecked.Value;
                }
                // The box must be both ticked and visible, so a box hidden by the constructor
                // never turns album creation on.
                if (cbsubfolder.IsChecked.Value && cbsubfolder.Visibility == Visibility.Visible)
                {
                    IsCreateAlbum = cbsubfolder.IsChecked.Value;
                }
                else
                {
                    IsCreateAlbum = false;
                }
            }
            IsOptionResult = true;
            this.Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            IsOptionResult = false;
            this.Close();
        }

        /// <summary>
        /// Makes the two mode boxes act like radio buttons. Ticking one unticks the other, and
        /// unticking the only ticked one ticks it again. For example, ticking r_folder while
        /// r_picture is ticked clears r_picture and enables and ticks both folder options.
        /// </summary>
        private void r_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox.Name == "r_picture")
            {
                if (checkBox.IsChecked.Value)
                {
                    r_folder.IsChecked = false;
                    cbsearch.IsEnabled = false;
                    cbsearch.IsChecked = false;
                    cbsubfolder.IsEnabled = false;
                    cbsubfolder.IsChecked = false;
                }
                else
                {
                    // Stops the user from leaving both modes unticked.
                    if (!r_folder.IsChecked.Value)
                    {
                        r_picture.IsChecked = true;
                    }
                }
            }
            else
            {
                if (checkBox.IsChecked.Value)
                {
                    r_picture.IsChecked = false;
                    cbsearch.IsEnabled = true;
                    cbsearch.IsChecked = true;
                    cbsubfolder.IsEnabled = true;
                    cbsubfolder.IsChecked = true;
                }
                else
                {
                    if (!r_picture.IsChecked.Value)
                    {
                        r_folder.IsChecked = true;
                    }
                }
            }

        }

        /// <summary>
        /// Example: with parent Left 100 and ActualWidth 800 and a dialog 400 wide, Left = 800/2 -
        /// 400/2 + 100 = 300. Top is worked out the same way from the heights.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            MainWindowManager mw = MainWindowManager.CreateInstence();
            if (mw != null)
            {
                MainWindow parent = mw.MainWindowObject;
                double top = parent.Top;
                double left = parent.Left;
                this.Left = parent.ActualWidth / 2 - this.ActualWidth / 2 + left;
                this.Top = parent.ActualHeight / 2 - this.ActualHeight / 2 + top;
            }
        }
    }
}
