/*
 * Backs an image import preview window: it takes a set of file paths, builds one preview entry per
 * readable file with its size, resolution and a small square thumbnail, counts how many entries
 * are selected, and leaves the chosen paths in ImportPath when the window closes.
 * CreatePerviewList is the entry point: it opens each path to read its length, adds the entries
 * through the application dispatcher, then calls UpdatePerviewImage. UpdatePerviewImage crops a
 * centred square from each image, scales it down and turns it into a WPF source. A PropertyChanged
 * handler hooked on every entry keeps SelectTotal and SelectTips current, and the OK and Cancel
 * commands set ImportPath and close the window given to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using SyncPhotoUI.Command;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.View.Window;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Win32;
using SyncPhotoUI.ViewModel.Window;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.Utilities;
using ImobiePodLib.Transfer.Util.Photo;
using ToolsHelper.SysLog;
using IPhoneConnector;
using System.Windows.Threading;
using System.Drawing;
using System.Drawing.Imaging;
using SyncPhotoUI.ViewModel;
using System.Media;
namespace SyncPhotoUI.ViewModel.Window
{
    public class ImagePreViewViewModel : ViewModelBase
    {
        #region 私有
        /// <summary>
        /// Result read after the window closes: the selected paths in collection order after OK,
        /// null after Cancel, or the initial empty list if neither wrote it.
        /// </summary>
        public List<string> ImportPath = new List<string>();
        /// <summary>
        /// Paths to preview, stored as passed; when null or empty, CreatePerviewList adds nothing.
        /// </summary>
        private string[] _imagesPath = null;
        /// <summary>
        /// Window that the commands close and that owns the no-selection message; it may be null,
        /// and then nothing is closed.
        /// </summary>
        ImagePreView _imagePerView;
        #endregion


        #region 属性

        /// <summary>
        /// 图片集合
        /// </summary>
        public ObservableCollection<PerviewImageInfo> PhotoCollection
        {
            get { return _photoCollection; }
            set
            {
                _photoCollection = value;
                OnPropertyChanged("PhotoCollection");
            }
        }

        /// <summary>
        /// 选择状态
        /// </summary>        
        public bool AllSelect
        {
            get { return _allSelect; }
            set
            {
                _allSelect = value;
                OnPropertyChanged("AllSelect");
            }
        }

        /// <summary>
        /// 选择文件列提示
        /// </summary>
        public string SelectTips
        {
            get { return _selectTips; }
            set
            {
                _selectTips = value;
                OnPropertyChanged("SelectTips");
            }
        }

        /// <summary>
        /// OK图片导入
        /// </summary>
        public ICommand OKCommand
        {
            get
            {
                return new RelayCommand(param => OkCommandMethod());
            }
            set { _oKCommand = value; }
        }

        /// <summary>
        /// 取消
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand(param => CancelCommandMethod());
            }
            set { _cancelCommand = value; }
        }

        #endregion

        ICommand _oKCommand;
        ICommand _cancelCommand;


        #region 方法

        private ObservableCollection<PerviewImageInfo> _photoCollection = new ObservableCollection<PerviewImageInfo>();

        /// <summary>
        /// Running count of entries whose IsSelected is true, changed only by
        /// perviewItem_PropertyChanged.
        /// </summary>
        public int SelectTotal = 0;

        bool _allSelect = true;
        string _selectTips = "";

        /// <summary>
        /// 构造
        /// </summary>
        public ImagePreViewViewModel()
        {

        }

        /// <summary>
        /// Keeps references to the path array and the window; nothing is loaded until
        /// CreatePerviewList runs.
        /// </summary>
        public ImagePreViewViewModel(string[] ImagesPath, ImagePreView imagePerView)
        {
            _imagesPath = ImagesPath;
            _imagePerView = imagePerView;
        }

        /// <summary>
        /// 创建图片列表
        /// </summary>
        /// <param name="messageviewmodel">进度条</param>
        public void CreatePerviewList(MessageViewModel messageviewmodel)
        {
            if (_imagesPath != null && _imagesPath.Count() > 0)
            {
                #region 读取图片
                foreach (string path in _imagesPath)
                {
                    if (!String.IsNullOrEmpty(path))
                    {
                        PerviewImageInfo perviewItem = new PerviewImageInfo();
                        // The handler is attached before IsSelected is set, so setting the default
                        // to true below already adds one to SelectTotal.
                        perviewItem.PropertyChanged += new PropertyChangedEventHandler(perviewItem_PropertyChanged);

                        perviewItem.ImgPath = path;
                        //设置默认选择状态
                        perviewItem.IsSelected = true;
                        perviewItem.Resolution = "loading...";
                        string file = Path.GetFileName(path);
                        perviewItem.FileName = file;
                        try
                        {
                            // The file is opened only to read its length; if it cannot be opened,
                            // the entry is logged and never added to PhotoCollection.
                            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            perviewItem.FileSize = fs.Length;
                            //释放文件流
                            fs.Close();
                            //添加图片
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                PhotoCollection.Add(perviewItem);
                            });
                        }
                        catch (Exception exp)
                        {
                            LogMessager.WriteInfo(exp.Message);
                            // The dropped item no longer counts in SelectTotal.
                            perviewItem.IsSelected = false;
                        }
                    }
                }
                #endregion
                // Thumbnails are built only after every readable entry has been added, so the list
                // shows all names first with "loading..." as the resolution.
                UpdatePerviewImage(messageviewmodel);
            }
        }

        /// <summary>
        /// 更新图片列表
        /// </summary>
        public void UpdatePerviewImage(MessageViewModel messageviewmodel)
        {
            // Walks PhotoCollection in order, and index counts from 1 for the progress text, so
            // the third file shows "(3)".
            if (PhotoCollection != null && PhotoCollection.Count > 0)
            {
                int index = 1;
                foreach (var item in PhotoCollection)
                {
                    string tips = String.Format(LanguageResManager.GetResourceValue("MSG_Loading_PreViewPhoto"), item.FileName) + " (" + index + ")";
                    // Invoke blocks until the message has been set on the dispatcher thread, so
                    // the progress text stays in step with the file being decoded.
                    Application.Current.Dispatcher.Invoke((Action)delegate
                    {
                        messageviewmodel.Message = tips;
                    });
                    // When no image can be read, the entry keeps its "loading..." resolution and
                    // gets no thumbnail.
                    Image image = ImageReadHelper.GetOriginalImageObject(item.ImgPath);
                    if (image != null)
                    {
                        item.Resolution = image.Width + " X " + image.Height;
                        //源图片裁剪
                        Image tempimage = null;
                        // A landscape image is cut to a Height-sided square ("H"). Portrait and
                        // square images are cut to a Width-sided square ("W"). For example, 4000 x
                        // 3000 gives a 3000 x 3000 cut and 3000 x 4000 also gives 3000 x 3000.
                        if (image.Width > image.Height)
                        {
                            // GenerateResizedImage disposes image in both its success and failure
                            // paths, so image must not be used after this call.
                            tempimage = GenerateResizedImage(image, image.Height, image.Height, PixelFormat.Format16bppRgb555,"H");
                        }
                        else
                        {
                            tempimage = GenerateResizedImage(image, image.Width, image.Width, PixelFormat.Format16bppRgb555,"W");
                        }
                        if (tempimage != null)
                        {
                            //图片缩小60*60
                            Bitmap ScalBitmap = this.SuchAsScalingImage(tempimage, 60, 60);
                            //释放内存
                            tempimage.Dispose();
                            // The Bitmap is converted on the dispatcher thread, and
                            // TransferBitmapToSource disposes ScalBitmap after the conversion.
                            Application.Current.Dispatcher.Invoke((Action)delegate
                            {
                                //图片更新
                                item.ThumbPhoto = TransferBitmapToSource(ScalBitmap);
                            });
                        }
                    }
                    index++;
                }
            }
        }


        /// <summary>
        /// 按照最短边来裁剪图片
        /// </summary>
        /// <param name="originalImage">原始图片</param>
        /// <param name="formatWidth">宽度</param>
        /// <param name="formatHeigth">高度</param>
        /// <param name="pixelformat">像素格式</param>
        /// <param name="cuttype">H:宽度大于高度，按高度居中裁剪  W:其余情况，按宽度居中裁剪</param>
        public Image GenerateResizedImage(Image originalImage, int formatWidth, int formatHeigth, PixelFormat pixelformat, string cuttype)//裁剪图片
        {
            Bitmap bitmap = null;
            try
            {
                // Draws a centred square cut of originalImage into a new bitmap of the given size.
                // It always disposes originalImage, and it returns null on any exception.
                int newWidth = formatWidth;
                int newHeigth = formatHeigth;
                bitmap = new Bitmap(newWidth, newHeigth, pixelformat);
                Graphics g = Graphics.FromImage(bitmap);
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The black outline and fill paint the whole square before the copy, so any part
                // the source rectangle does not cover stays black.
                using (Pen pen = new Pen(Color.Black)) g.DrawRectangle(pen, 0, 0, bitmap.Width, bitmap.Height);
                int saveWidth = newWidth;
                int saveHeigth = newHeigth;
                Rectangle Rect = new Rectangle(0, 0, saveWidth, saveHeigth);
                g.FillRectangle(Brushes.Black, 0, 0, newWidth, newWidth);

                int copyAreaWidth;
                int copyAreaX;
                int copyAreaHeigth;
                int copyAreaY;
                int copyCutSize = 0;
                // For "H" the cut starts halfway along the extra width. For 4000 x 3000 the square
                // is 3000, so copyAreaX = (4000 - 3000) / 2 = 500 and the source rectangle is
                // (500, 0, 3000, 3000).
                if (cuttype == "H")
                {
                    copyAreaX = (originalImage.Width - saveHeigth) / 2;
                    copyAreaY = 0;
                    copyCutSize = originalImage.Height;
                    // With a square target, saveHeigth / saveWidth is 1, so copyAreaHeigth equals
                    // originalImage.Height.
                    copyAreaHeigth = originalImage.Height * saveHeigth / saveWidth;
                }
                else
                {
                    copyAreaX = 0;
                    // For "W" the cut starts halfway down the extra height. For 3000 x 4000,
                    // copyAreaY = (4000 - 3000) / 2 = 500, giving the source rectangle (0, 500,
                    // 3000, 3000).
                    copyAreaY = (originalImage.Height - saveWidth) / 2;
                    copyCutSize = originalImage.Width;
                    copyAreaHeigth = originalImage.Width * saveHeigth / saveWidth;
                }
                // The source rectangle is stretched to fill Rect, the full new bitmap.
                g.DrawImage(originalImage, Rect, new Rectangle(copyAreaX, copyAreaY, copyCutSize, copyAreaHeigth), GraphicsUnit.Pixel);
                g.Dispose();
                originalImage.Dispose();
                return bitmap;
            }
            catch (Exception)
            {
                if (bitmap != null) bitmap.Dispose();
                originalImage.Dispose();
                return null;
            }
        }

        /// <summary>
        /// 图片缩放
        /// </summary>
        private Bitmap SuchAsScalingImage(Image originalImage, int scalwidth, int scalheight)//图片缩放
        {
            // Stretches the whole source image into a scalwidth x scalheight bitmap in 16-bit
            // RGB555, so only a square input keeps its aspect ratio. It disposes originalImage and
            // ignores any error from that disposal.
            Bitmap bitmap = new Bitmap(scalwidth, scalheight, PixelFormat.Format16bppRgb555);
            Graphics g = Graphics.FromImage(bitmap);
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
            using (Pen pen = new Pen(Color.White)) g.DrawRectangle(pen, 0, 0, scalwidth, scalheight);
            Rectangle source = new Rectangle(0, 0, scalwidth, scalheight);
            // The destination rectangle is the full target size and the source rectangle is the
            // full original image, so the entire image is resampled into the target.
            g.DrawImage(originalImage, source, new Rectangle(0, 0, originalImage.Width, originalImage.Height), GraphicsUnit.Pixel);
            g.Dispose();
            try
            {
                originalImage.Dispose();
            }
            catch (Exception)
            {
            }

            return bitmap;
        }


        /// <summary>
        /// Returns null for a null input. Otherwise it copies the pixels into a WPF BitmapSource
        /// and then disposes bitMap, so the caller must not use that Bitmap afterwards.
        /// </summary>
        private BitmapSource TransferBitmapToSource(Bitmap bitMap)
        {
            BitmapSource bmpSource = null;
            if (bitMap != null)
            {
                IntPtr hBitmap = bitMap.GetHbitmap();
                bmpSource = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                IntPtr.Zero, Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
                // The GDI handle from GetHbitmap is handed to ImageHelper.DeleteObject once the
                // WPF source has been built from it.
                ImageHelper.DeleteObject(hBitmap);
                bitMap.Dispose();
                bitMap = null;
            }
            return bmpSource;
        }

        /// <summary>
        /// Round-trips bitmap through an in-memory PNG and loads the result with Image.FromStream.
        /// The input bitmap is disposed before returning.
        /// </summary>
        private Image BitmapFromatImage(Bitmap bitmap)
        {
            MemoryStream ms = new MemoryStream();
            bitmap.Save(ms, ImageFormat.Png);
            Image img = Image.FromStream(ms);
            ms.Dispose();
            bitmap.Dispose();

            return img;
        }


        /// <summary>
        /// Relies on each entry raising PropertyChanged named "IsSelected" whenever its selection
        /// changes. For example, three files where one fails to open give +1 +1 +1 −1 = 2.
        /// </summary>
        void perviewItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                PerviewImageInfo info = (sender as PerviewImageInfo);
                if (info.IsSelected)
                {
                    SelectTotal++;
                }
                else
                {
                    SelectTotal--;
                }
                // The tip text is built here directly rather than read from LanguageResManager.
                SelectTips = string.Format("You will import {0} image", SelectTotal);
            }
        }

        /// <summary>
        /// 图片导入
        /// </summary>
        private void OkCommandMethod()
        {
            List<string> list = new List<string>();
            if (PhotoCollection != null)
            {
                // Where is lazy, so Count() and the foreach below each re-filter PhotoCollection.
                IEnumerable<PerviewImageInfo> selectedItems = PhotoCollection.Where(p => p.IsSelected == true);
                if (selectedItems != null && selectedItems.Count() > 0)
                {
                    foreach (PerviewImageInfo item in selectedItems)
                    {
                        list.Add(item.ImgPath);
                    }
                    // The window closes only when at least one entry is selected; with none
                    // selected, the message dialog below is shown and the preview stays open.
                    ImportPath = list;
                    if (_imagePerView != null)
                    {
                        _imagePerView.Close();
                    }
                }
                else
                {
                    string tips = LanguageResManager.GetResourceValue("MSG_COM_No_Item_Selected");
                    MessageViewModel msg = new MessageViewModel(tips, ButtonType.Ok);
                    MessageView msgview = new MessageView();
                    msgview.DataContext = msg;
                    if (_imagePerView != null)
                        msgview.Owner = _imagePerView;
                    // ShowDialog blocks until the message is dismissed, and ImportPath is left
                    // unchanged.
                    msgview.ShowDialog();
                }
            }
            else
            {
                // A null PhotoCollection closes the window without writing ImportPath.
                if (_imagePerView != null)
                {
                    _imagePerView.Close();
                }
            }

        }


        /// <summary>
        /// 取消图片
        /// </summary>
        private void CancelCommandMethod()
        {
            // Setting null here lets a reader of ImportPath tell Cancel apart from an OK import,
            // which always leaves a non-empty list.
            ImportPath = null;
            if (_imagePerView != null)
            {
                _imagePerView.Close();
            }

        }
        #endregion




    }
}
