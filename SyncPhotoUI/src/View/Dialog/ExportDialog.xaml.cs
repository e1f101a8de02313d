/*
 * Export options dialog: it fills the destination folder from saved settings or a Pictures-based
 * default and lets the user browse for another. On OK it turns the checked album boxes into
 * AlbumList, saves the path and sets its own DialogResult field before closing; callers read
 * AlbumList, ExportPath and DialogResult afterwards. The constructor flag decides whether the
 * photo-share box is shown and whether it counts. Other handlers swap the panel shadow on
 * activation, center the dialog over the main window and fill the count labels from the view
 * model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Microsoft.Win32;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.ViewModel.Dialog;
using ToolsHelper.RegisterInfo;
using System.Diagnostics;

namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// Interaction logic for ExportDialog.xaml
    /// </summary>
    public partial class ExportDialog : System.Windows.Window
    {
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
          
        }
       
        /// <summary>
        /// Leaves _isAirSync false and skips LoadExportPath, so the path box keeps its XAML content
        /// and OK uses the two-album rules.
        /// </summary>
        public ExportDialog()
        {
            this.InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;

        }


        private string _sectionName = "";
        private bool _isAirSync = false;
        /// <summary>
        /// This field hides Window.DialogResult, so it is seen only through a reference typed as
        /// ExportDialog; it stays false unless OK completes.
        /// </summary>
        public bool DialogResult = false;
        public List<ImobiePodLib.Parsers.Photo.PhotoAlbumType> AlbumList = new List<ImobiePodLib.Parsers.Photo.PhotoAlbumType>();
        public string ExportPath = "";
        public ExportDialog(bool IsAirSync)
        {
            this._isAirSync = IsAirSync;
            this.InitializeComponent();
            string title = CommonTools.GetWindowTitle();
            this.lblTitle.Content = title;
            this.Title = title;
           
            SoftwareInfo si = SoftwareInfo.getInstence();
            _sectionName = si.ProgramBaseInfo.AppName.ToString();

            LoadExportPath();

            if (IsAirSync)//出口对话框是同步出口
            {
                PsPanel.Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed keeps the share panel's layout space when it is not
                // shown.
                PsPanel.Visibility = Visibility.Hidden;
            }
        }


#region 响应用户操作

        /// <summary>
        /// The shadow blur is 5 while the window is inactive and 8 while it is active.
        /// </summary>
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

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Minimizes the owning window rather than this dialog, so Owner must have been set by
            // whoever shows it.
            this.Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        //防止XAML里的'Width="auto"'被弄变
        private void Button_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            Button button = sender as Button;
            if (button.MinWidth == 0)
            {
                button.Width = 0;
            }
        } 

        private void BorwseBtn_Click(object sender, RoutedEventArgs e)
        {
            string folderPath = "";
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            // The browser starts at the current text if that folder exists. For a missing folder
            // it creates the Pictures default and starts there. For an empty box it opens at its
            // own default.
            if (!string.IsNullOrEmpty(TxtExportPath.Text))
            {
                if (Directory.Exists(this.TxtExportPath.Text))
                {
                    dlg.SelectedPath = TxtExportPath.Text;
                }
                else
                {
                    string picturesPath = GetPicturesPath();
                    if (Directory.Exists(picturesPath))
                    {
                        string exportPath = Path.Combine(picturesPath, "PhotoTrans Output");
                        
                        Directory.CreateDirectory(exportPath);

                        dlg.SelectedPath = exportPath;
                    }
                }
            }

            // Whatever ShowDialog returns, a non-empty SelectedPath is copied to the box; after a
            // cancel that is the start folder, if one was set.
            dlg.ShowDialog();
            if (!string.IsNullOrEmpty(dlg.SelectedPath))
            {
                folderPath = dlg.SelectedPath;
            }
            if (!string.IsNullOrEmpty(folderPath))
            {
                TxtExportPath.Text = folderPath;
            }
        }


        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            string exportPath = TxtExportPath.Text;
            if (!string.IsNullOrEmpty(exportPath))
            {
                bool camerRoll = ChkCr.IsChecked.Value;
                bool photoLibray = ChkPl.IsChecked.Value;
                bool photoShare = ChkPs.IsChecked.Value;

                // AlbumList is rebuilt on each OK; an empty path or no applicable checked box
                // returns with the dialog still open.
                AlbumList.Clear();
                // Example: with the flag set and Camera Roll plus Photo Share checked, AlbumList
                // becomes A1CameroRoll, A3PhotoShare; without the flag the share box is ignored
                // and only A1CameroRoll is added.
                if (_isAirSync)
                {
                    if (!camerRoll && !photoLibray && !photoShare)
                    {
                        return;
                    }
                    if (camerRoll)
                    {
                        AlbumList.Add(ImobiePodLib.Parsers.Photo.PhotoAlbumType.A1CameroRoll);
                    }
                    if (photoLibray)
                    {
                        AlbumList.Add(ImobiePodLib.Parsers.Photo.PhotoAlbumType.A2PhotoLibrary);
                    }
                    if (photoShare)
                    {
                        AlbumList.Add(ImobiePodLib.Parsers.Photo.PhotoAlbumType.A3PhotoShare);
                    }
                }
                else //PhotosTrans 导出不存在图片分享
                {
                    if (!camerRoll && !photoLibray)
                    {
                        return;
                    }
                    if (camerRoll)
                    {
                        AlbumList.Add(ImobiePodLib.Parsers.Photo.PhotoAlbumType.A1CameroRoll);
                    }
                    if (photoLibray)
                    {
                        AlbumList.Add(ImobiePodLib.Parsers.Photo.PhotoAlbumType.A2PhotoLibrary);
                    }  
                    
                }

                // Saving before closing makes the next dialog open on this path through
                // LoadExportPath.
                WriteExportPath(exportPath);
                this.ExportPath = exportPath;
                this.DialogResult = true;
                this.Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }


        /// <summary>
        /// Uses the trimmed saved path when it is not empty. Otherwise it proposes 'PhotoTrans
        /// Output' under the Pictures folder, but only if Pictures exists, and it does not create
        /// that folder here.
        /// </summary>
        private void LoadExportPath()
        {
            string exportPath = SyncPhotoUI.Properties.Settings.Default.ExportPath.Trim();
            if (exportPath != null && !string.IsNullOrEmpty(exportPath))
            {

                this.TxtExportPath.Text = exportPath;
                System.Diagnostics.Debug.WriteLine("ExportDialog ExportPath:" + exportPath);
            }
            else
            {
                string pictruesPath = GetPicturesPath();
                if (Directory.Exists(pictruesPath))
                {
                    this.TxtExportPath.Text = Path.Combine(pictruesPath, "PhotoTrans Output");
                }
            }
        }

        /// <summary>
        /// Reads the Personal value from the current user's Shell Folders key and replaces every
        /// 'Documents' in it with 'Pictures', so a path ending in \Documents becomes one ending in
        /// \Pictures; a path without that word comes back unchanged.
        /// </summary>
        private string GetPicturesPath()
        {
            string pictruesPath = "";
            RegistryKey regKey = OpenRegistryPath(Registry.CurrentUser, "\\software\\microsoft\\windows\\currentversion\\explorer\\shell folders");
            string myDocumentPath = regKey.GetValue("Personal").ToString();
            regKey.Close();
            if (!string.IsNullOrEmpty(myDocumentPath))
            {
                pictruesPath = myDocumentPath.Replace("Documents", "Pictures");
            }
            return pictruesPath;
        }

        private RegistryKey OpenRegistryPath(RegistryKey root, string keyPath)
        {
            // Drops the leading character and splits on '/' only. For the backslash path from
            // GetPicturesPath the loop runs once, and OpenSubKey gets the whole
            // backslash-separated path in one call.
            keyPath = keyPath.Remove(0, 1) + "/";
            while (keyPath.IndexOf("/") != -1)
            {
                root = root.OpenSubKey(keyPath.Substring(0, keyPath.IndexOf("/")));
                keyPath = keyPath.Remove(0, keyPath.IndexOf("/") + 1);
            }

            return root;
        }

        private void WriteExportPath(string exportPath)
        {
            SyncPhotoUI.Properties.Settings.Default.ExportPath = exportPath.Trim();
            SyncPhotoUI.Properties.Settings.Default.Save();
        }

#endregion 响应用户操作

        /// <summary>
        /// Keeps the dialog centered on the main window whenever its size changes. Example: a main
        /// window at left 100 with width 800 and a 400-wide dialog give Left = 400 - 200 + 100 =
        /// 300.
        /// </summary>
        private void Window_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            MainWindowManager wm = MainWindowManager.CreateInstence();
            if (null != wm)
            {
                MainWindow mw = wm.MainWindowObject;
                double top = mw.Top;
                double left = mw.Left;
                this.Left = mw.ActualWidth / 2 - this.ActualWidth / 2 + left;
                this.Top = mw.ActualHeight / 2 - this.ActualHeight / 2 + top;
            }
        }



        /// <summary>
        /// Each count label picks its text by Tag: 'cr' gets the camera-roll count, 'pl' the
        /// photo-library count and any other tag the photo-share count.
        /// </summary>
        private void TextBlock_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            ExportDialogViewModel vm = this.DataContext as ExportDialogViewModel;
            if(null !=vm){
                if (tb.Tag.ToString() == "cr")
                {
                    tb.Text = vm.TxtCrCount;
                }else if (tb.Tag.ToString() == "pl")
                {
                    tb.Text = vm.TxtPlCount;
                }else{
                    tb.Text = vm.TxtPsCount;
                }
            }
        }
    }
}
