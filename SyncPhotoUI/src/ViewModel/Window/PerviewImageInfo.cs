/*
 * Holds the bindable data for one image in a preview list: whether it is selected, its path, file
 * name, size and resolution, the full image and a thumbnail. Each setter stores the new value and
 * then raises a change notification through the base view model, so bound views refresh after
 * every assignment.
 */
using System.Windows.Media.Imaging;

namespace SyncPhotoUI.ViewModel.Window
{
    public class PerviewImageInfo : ViewModelBase
    {
        /// <summary>
        /// 是否选中
        /// </summary>
        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The value is stored and the event raised even when it equals the current one, so
                // repeated assignments still notify.
                _isSelected = value;
                // The name is passed as a string literal, so renaming a property also means
                // updating this string or bound views stop refreshing.
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 图片的绝对地址
        /// </summary>
        private string _imgPath = null;
        public string ImgPath
        {
            get { return _imgPath; }
            set
            {
                _imgPath = value;
                OnPropertyChanged("ImgPath");
            }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        private string _fileName = null;
        public string FileName
        {
            get { return _fileName; }
            set
            {
                _fileName = value;
                OnPropertyChanged("FileName");
            }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        private long _fileSize = 0;
        public long FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                OnPropertyChanged("FileSize");
            }
        }

        /// <summary>
        /// 文件分辨率
        /// </summary>
        private string _resolution = null;
        /// <summary>
        /// The resolution is kept as text rather than as separate width and height numbers.
        /// </summary>
        public string Resolution
        {
            get { return _resolution; }
            set
            {
                _resolution = value;
                OnPropertyChanged("Resolution");
            }
        }


        /// <summary>
        /// 原始图片
        /// </summary>
        private System.Drawing.Image _orgImg = null;
        /// <summary>
        /// Uses a System.Drawing image, while the thumbnail below is a WPF BitmapSource, and this
        /// class does not convert between them.
        /// </summary>
        public System.Drawing.Image OrgImg
        {
            get { return _orgImg; }
            set
            {
                _orgImg = value;
                OnPropertyChanged("OrgImg");
            }
        }

        /// <summary>
        /// 缩图
        /// </summary>
        private BitmapSource _thumbPhoto = null;
        public BitmapSource ThumbPhoto
        {
            get { return _thumbPhoto; }
            set
            {
                _thumbPhoto = value;
                OnPropertyChanged("ThumbPhoto");
            }
        }

    }
}
