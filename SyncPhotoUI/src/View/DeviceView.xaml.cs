/*
 * Code-behind for the device photo list: it passes the page-value text box to the view model,
 * takes the panel height and device handle on Loaded, opens a preview on double-click and lets
 * selected photos be dragged out as files. A drag begins once the pointer moves more than 20 units
 * from the recorded mouse-down point. The selected photos are first copied from the device into
 * the session temp folder, and the copies found there become a file drop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using ImobiePodLib;
using SyncPhotoUI.Controls;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.ViewModel;
using SyncPhotoUI.ViewModel.Dialog;
using System.Windows.Input;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// Interaction logic for DeviceView.xaml
    /// </summary>
    public partial class DeviceView : UserControl
    {
        /// <summary>
        /// Set only on Loaded; while it is null nothing is copied, so no drag can start.
        /// </summary>
        private IPod ipod = null;

        public DeviceView()
        {
            this.InitializeComponent();

            // This is read right after InitializeComponent, so only a DataContext set in the XAML
            // gets PageVal here.
            DeviceViewModel vm = this.DataContext as DeviceViewModel;
            if (null != vm)
            {
                vm.PageVal = txtval;
            }
        }
        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {

            this.Height = Utilities.MainWindowManager.CreateInstence().PanelHeigth;

            DeviceViewModel vm = this.DataContext as DeviceViewModel;
            if (null != vm)
            {
                ipod = vm._ipod;
            }
        }

#region drag 
        Point _lastMouseDown;
        Point currentPosition;
        /// <summary>
        /// Stops further MouseMove events from starting a second drag while DoDragDrop runs;
        /// DoDragDrop blocks until the drop ends, and the flag is cleared after it.
        /// </summary>
        private bool _isStartDray = false;

        private void ContentBorder_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                DeviceViewModel vm = this.DataContext as DeviceViewModel;
                if (null != vm)
                {
                    vm.OpenPerviewPhotoWindow();
                }
            }
        }

        private void ImageListView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            object source = e.OriginalSource;
            //判断源事件触发的主体是否是Rectangle 
            if (!(source is Rectangle))
            {
                // A mouse down on a Rectangle, with nothing selected, or with another button keeps
                // the earlier start point.
                System.Collections.IList selectedItems = ImageItems.SelectedItems;
                if (null != selectedItems && selectedItems.Count > 0)
                {
                    if (e.ChangedButton == MouseButton.Left)
                    {
                        _lastMouseDown = e.GetPosition(this);
                    }
                }
            }
        }

        private void ImageListView_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                System.Collections.IList selectedItems = ImageItems.SelectedItems;
                if (null != selectedItems && selectedItems.Count > 0 && !_isStartDray)
                {
                    currentPosition = e.GetPosition(this);

                    // Example: down at (100,100) and now at (125,105) moves X by 25 > 20, so the
                    // drag starts; at (115,115) neither axis passes 20.
                    if ((Math.Abs(currentPosition.X - _lastMouseDown.X) > 20.0) ||
                        (Math.Abs(currentPosition.Y - _lastMouseDown.Y) > 20.0))
                    { 
                        _isStartDray = true;
                        // The selected photos are copied to the session temp folder and those
                        // copies are dragged out as files.
                        if (CopyFileToTempFolder(selectedItems) != "")
                        {
                            // ipod is non-null here because a non-empty copy result needs it. Only
                            // files present in the temp folder are offered, which leaves out
                            // photos that did not copy.
                            string[] files = selectedItems.OfType<PhotosInfoViewModel>()
                                .Select(p => System.IO.Path.Combine(ipod.Session.TempFilesPath, p.PhotoItem.Filename))
                                .Where(System.IO.File.Exists).ToArray();
                            DragDrop.DoDragDrop(ImageItems, new DataObject(DataFormats.FileDrop, files), DragDropEffects.Copy);
                        }
                        _isStartDray = false;
                    }
                }
            }
        }

        /// <summary>
        /// Copies each selected photo from its device directory into the session temp folder and
        /// returns the path of the last copy found on disk, or an empty string. Copying happens
        /// only when the device reports IsAirSync, so otherwise the result is empty and no drag
        /// starts. Items that are not PhotosInfoViewModel are skipped.
        /// </summary>
        private string CopyFileToTempFolder(System.Collections.IList selectItems)
        {
            string photoPath = "";
            if (null != ipod)
            {
                string tempPath = ipod.Session.TempFilesPath;
                foreach (var item in selectItems)
                {
                    PhotosInfoViewModel photo = item as PhotosInfoViewModel;
                    if (ipod.DeviceInfo.IsAirSync)
                    {
                        if (null != photo)
                        {
                            string filepathOnDevice = photo.PhotoItem.Directory;
                            string filename = photo.PhotoItem.Filename;

                            string filePath = System.IO.Path.Combine(filepathOnDevice, filename);
                            string outFullPathName = System.IO.Path.Combine(tempPath, filename);
                            if (ipod.FileSystem.FileExists(filePath))
                            {
                                ipod.FileSystem.CopyFileFromDevice(filePath, outFullPathName);
                                if (System.IO.File.Exists(outFullPathName))
                                {
                                    photoPath = outFullPathName;
                                }
                            }
                        }
                        

                    }
                }
            }
            return photoPath;
        }
#endregion 
    
    }
}
