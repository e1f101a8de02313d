/*
 * Holds the state of one photo entry in the photo list. It keeps the device objects the entry came
 * from (PhotoItem, IpodImage), a thumbnail, display strings for name, size and dates, selection
 * flags, cell size and margin, and grouping and visibility settings. Most setters raise
 * PropertyChanged through OnPropertyChanged, passing the property name as a string, so a bound
 * view refreshes. PhotoItem, IsVideo, FileSize, CaptureTimeStr, CreateDate, ExportPhotoPath,
 * IpodImage and IsIos4Photo only store their value. No property is derived from another, so
 * whoever fills the object must set each raw value and its display string separately.
 */
using System.Windows;
using System.Windows.Media;
using ImobiePodLib.Parsers.Photo;
using ImobiePodLib.Parsers.Artwork;

namespace SyncPhotoUI.ViewModel
{
    //Photos.xml中的每张图片都对应本类型
    public class PhotosInfoViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts at 0 until assigned. Nothing in this class checks keys for uniqueness.
        /// </summary>
        private int _photosKey = 0;
        public int PhotosKey
        {
            get
            {
                return _photosKey;
            }
            set
            {
                this._photosKey = value;
                this.OnPropertyChanged("PhotosKey");
            }
        }

        /// <summary>
        /// Replacing the Photo raises no notification, so a binding to PhotoItem keeps showing the
        /// earlier object.
        /// </summary>
        private Photo _photoItem = null;
        public Photo PhotoItem
        {
            get
            {
                return _photoItem;
            }
            set
            {
                _photoItem = value;
            }
        }

        /// <summary>
        /// Every assignment raises a notification, including one that repeats the current value.
        /// </summary>
        private bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Setting IsVideo does not show the video icon; VisibilityVideoIcon has to be set to
        /// Visible separately.
        /// </summary>
        private bool _isVideo = false;
        public bool IsVideo
        {
            get 
            {
                return _isVideo; 
            }
            set 
            {
                _isVideo = value;
            }
        }

        private Visibility _visibilityVideoIcon = Visibility.Collapsed;
        public Visibility VisibilityVideoIcon
        {
            get { return _visibilityVideoIcon; }
            set
            {
                _visibilityVideoIcon = value;
                this.OnPropertyChanged("VisibilityVideoIcon"); 
            }
        }

        /// <summary>
        /// Null until a thumbnail is assigned, so the bound image is empty at first.
        /// </summary>
        private ImageSource _thumbPhoto = null;
        public ImageSource ThumbPhoto
        {
            get 
            {
                return _thumbPhoto;
            }
            set 
            {
                _thumbPhoto = value;
                this.OnPropertyChanged("ThumbPhoto");
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, like the other display strings here.
        /// </summary>
        private string _photoName = "";
        public string PhotoName
        {
            get
            {
                return _photoName;
            }
            set
            {
                _photoName = value;
                this.OnPropertyChanged("PhotoName");
            }
        }

        /// <summary>
        /// Cells default to 98 by 98.
        /// </summary>
        private int _photoWidth = 98;
        public int PhotoWidth
        {
            get
            {
                return _photoWidth;
            }
            set
            {
                _photoWidth = value;
                this.OnPropertyChanged("PhotoWidth");
            }
        }

        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name exactly, so
        /// bindings, and any rename, must keep the spelling PhotoHeigth.
        /// </summary>
        private int _photoHeigth = 98;
        public int PhotoHeigth
        {
            get
            {
                return _photoHeigth;
            }
            set
            {
                _photoHeigth = value;
                this.OnPropertyChanged("PhotoHeigth");
            }
        }

        /// <summary>
        /// Thickness takes left, top, right and bottom in that order, so by default each cell gets
        /// 36 on the left, 16 above and below, and none on the right.
        /// </summary>
        Thickness _photoItemThick = new Thickness(36, 16, 0, 16);
        public Thickness PhotoItemThick
        {
            get
            {
                return _photoItemThick;
            }
            set
            {
                _photoItemThick = value;
                this.OnPropertyChanged("PhotoItemThick");
            }
        }

        /// <summary>
        /// FileSize and FileSizeStr are independent: changing the number does not reformat the
        /// string, and the number raises no notification.
        /// </summary>
        long _fileSize = 0;
        public long FileSize
        {
            get
            {
                return _fileSize;
            }
            set
            {
                _fileSize = value;
            }
        }
        string _captureTimeStr = "";
        public string CaptureTimeStr
        {
            get
            {
                return _captureTimeStr;
            }
            set
            {
                _captureTimeStr = value;
            }
        }
        /// <summary>
        /// CreateDate is a double with 0 as its unset value. CreateDateStr holds its display form
        /// separately, and neither updates the other.
        /// </summary>
        double _createDate = 0;
        public double CreateDate
        {
            get
            {
                return _createDate;
            }
            set
            {
                _createDate = value;
            }
        }
        string _fileSizeStr = "";
        public string FileSizeStr
        {
            get
            {
                return _fileSizeStr;
            }
            set
            {
                _fileSizeStr = value;
                this.OnPropertyChanged("FileSizeStr");
            }
        }

        /// <summary>
        /// The time, weekday and day strings are separate notifying properties. This class does not
        /// build any of them from CreateDate or CaptureTimeStr.
        /// </summary>
        string _fileTimeStr = "";
        public string FileTimeStr
        {
            get
            {
                return _fileTimeStr;
            }
            set
            {
                _fileTimeStr = value;
                this.OnPropertyChanged("FileTimeStr");
            }
        }
        string _fileWeekStr = "";
        public string FileWeekStr
        {
            get
            {
                return _fileWeekStr;
            }
            set
            {
                _fileWeekStr = value;
                this.OnPropertyChanged("FileWeekStr");
            }
        }
        string _fileTimeDayStr = "";
        public string FileTimeDayStr
        {
            get
            {
                return _fileTimeDayStr;
            }
            set
            {
                _fileTimeDayStr = value;
                this.OnPropertyChanged("FileTimeDayStr");
            }
        }

        private string _createDateStr = "";
        public string CreateDateStr
        {
            get
            {
                return _createDateStr;
            }
            set
            {
                _createDateStr = value;
                this.OnPropertyChanged("CreateDateStr");
            }
        }
        
        /// <summary>
        /// An empty string means no export path has been set.
        /// </summary>
        private string _exportPhotoPath = "";
        public string ExportPhotoPath
        {
            get
            {
                return _exportPhotoPath;
            }
            set
            {
                _exportPhotoPath = value;
            }
        }

        /// <summary>
        /// Stored alongside PhotoItem but independent of it; either one may be null.
        /// </summary>
        private IPodImage _ipodImage = null;
        public IPodImage IpodImage
        {
            get
            {
                return _ipodImage;
            }
            set
            {
                _ipodImage = value;
            }
        }

        /// <summary>
        /// Nothing in this class keeps only one entry with this flag true.
        /// </summary>
        private bool _currPreviewImg = false;
        public bool CurrPreviewImg
        {
            get
            {
                return _currPreviewImg;
            }
            set
            {
                _currPreviewImg = value;
                this.OnPropertyChanged("CurrPreviewImg");
            }
        }

        /// <summary>
        /// False unless set, and a change raises no notification.
        /// </summary>
        private bool _isIos4Photo = false;
        public bool IsIos4Photo
        {
            get
            {
                return _isIos4Photo;
            }
            set
            {
                _isIos4Photo = value;
            }
        }

        /// <summary>
        /// PhotoGroup and ChildGroupCount are plain integers. Nothing here keeps ChildGroupCount in
        /// step with how many entries share a PhotoGroup.
        /// </summary>
        private int _photoGroup = 0;
        public int PhotoGroup
        {
            get
            {
                return _photoGroup;
            }
            set
            {
                _photoGroup = value;
                this.OnPropertyChanged("PhotoGroup");
            }
        }

        /// <summary>
        /// Despite the Is prefix, this and IsPhotoLineWidth are int sizes, and both are 0 by
        /// default.
        /// </summary>
        private int _isPhotoLineHeigth = 0;
        public int IsPhotoLineHeigth
        {
            get
            {
                return _isPhotoLineHeigth;
            }
            set
            {
                _isPhotoLineHeigth = value;
                this.OnPropertyChanged("IsPhotoLineHeigth");
            }
        }

        private int _isPhotoLineWidth = 0;
        public int IsPhotoLineWidth
        {
            get
            {
                return _isPhotoLineWidth;
            }
            set
            {
                _isPhotoLineWidth = value;
                this.OnPropertyChanged("IsPhotoLineWidth");
            }
        }

        private int _childGroupCount = 0;
        public int ChildGroupCount
        {
            get
            {
                return _childGroupCount;
            }
            set
            {
                _childGroupCount = value;
                this.OnPropertyChanged("ChildGroupCount");
            }
        }

        /// <summary>
        /// The default visibilities give a plain photo cell: time area collapsed, content visible
        /// and background collapsed.
        /// </summary>
        private Visibility _photoTimeVis = Visibility.Collapsed;
        public Visibility PhotoTimeVis
        {
            get
            {
                return _photoTimeVis;
            }
            set
            {
                _photoTimeVis = value;
                this.OnPropertyChanged("PhotoTimeVis");
            }
        }

        private Visibility _photoContentVis = Visibility.Visible;
        public Visibility PhotoContentVis
        {
            get 
            {
                return _photoContentVis;
            }
            set
            {
                _photoContentVis = value; 
                this.OnPropertyChanged("PhotoContentVis");
            }
        }

        private Visibility _photoBgVis = Visibility.Collapsed;
        public Visibility PhotoBgVis
        {
            get
            {
                return _photoBgVis;
            }
            set
            {
                _photoBgVis = value;
                this.OnPropertyChanged("PhotoBgVis");
            }
        }

        /// <summary>
        /// True by default, so a new entry counts as shown until it is set otherwise.
        /// </summary>
        private bool _isShowPhoto = true;
        public bool IsShowPhoto
        {
            get
            {
                return _isShowPhoto;
            }
            set
            {
                _isShowPhoto = value;
                this.OnPropertyChanged("IsShowPhoto");
            }
        }

        /// <summary>
        /// Entries start enabled. Setting false raises a notification so a bound list item can
        /// follow.
        /// </summary>
        private bool _isEnabledListItem = true;
        public bool IsEnabledListItem
        {
            get
            {
                return _isEnabledListItem;
            }
            set
            {
                _isEnabledListItem = value;
                this.OnPropertyChanged("IsEnabledListItem");
            }
        }

        /// <summary>
        /// A style name held as a plain string that defaults to photo_openbtn. This class never
        /// resolves it to a resource.
        /// </summary>
        private string _timeAreaStyle = "photo_openbtn";
        public string TimeAreaStyle
        {
            get
            {
                return _timeAreaStyle;
            }
            set
            {
                _timeAreaStyle = value;
                this.OnPropertyChanged("TimeAreaStyle");
            }
        }

        /// <summary>
        /// IsCheckAll and IsSelected are independent: setting one never changes the other.
        /// </summary>
        private bool _isCheckAll = false;
        public bool IsCheckAll
        {
            get 
            {
                return _isCheckAll; 
            }
            set 
            { 
                _isCheckAll = value;
                this.OnPropertyChanged("IsCheckAll");
            }
        }
    }
}
