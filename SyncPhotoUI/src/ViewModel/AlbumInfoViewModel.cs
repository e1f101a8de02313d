using System.Windows;
using System.Windows.Media.Imaging;
using ImobiePodLib.Parsers.Photo;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// One album tile of the album view. The title, count, cover, its size, the device mark and
    /// the selection raise change notifications; the album data does not.
    /// </summary>
    public class AlbumInfoViewModel : ViewModelBase
    {
        private string _albumTitle = "";
        public string AlbumTitle
        {
            get { return _albumTitle; }
            set
            {
                _albumTitle = value;
                OnPropertyChanged("AlbumTitle");
            }
        }

        private int _photoCount = 0;
        public int PhotoCount
        {
            get { return _photoCount; }
            set
            {
                _photoCount = value;
                OnPropertyChanged("PhotoCount");
            }
        }

        private BitmapSource _albumCoverImg = null;
        public BitmapSource AlbumCoverImg
        {
            get { return _albumCoverImg; }
            set
            {
                _albumCoverImg = value;
                OnPropertyChanged("AlbumCoverImg");
            }
        }

        private double _albumCoverImgWidth = 138;
        public double AlbumCoverImgWidth
        {
            get { return _albumCoverImgWidth; }
            set
            {
                _albumCoverImgWidth = value;
                OnPropertyChanged("AlbumCoverImgWidth");
            }
        }

        private double _albumConverImgHeight = 138;
        public double AlbumConverImgHeight
        {
            get { return _albumConverImgHeight; }
            set
            {
                _albumConverImgHeight = value;
                OnPropertyChanged("AlbumConverImgHeight");
            }
        }

        /// <summary>
        /// Visible marks an album created on the device (AlbumKind 2).
        /// </summary>
        private Visibility _deviceImage = Visibility.Collapsed;
        public Visibility DeviceImage
        {
            get { return _deviceImage; }
            set
            {
                _deviceImage = value;
                OnPropertyChanged("DeviceImage");
            }
        }

        private bool _isSelected = false;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// 2 means an album created on the device: it cannot be renamed or deleted.
        /// </summary>
        private int _albumKind = 0;
        public int AlbumKind
        {
            get { return _albumKind; }
            set
            {
                _albumKind = value;
                DeviceImage = value == 2 ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public string AlbumRealName { get; set; }

        /// <summary>
        /// 0 or less for a null album.
        /// </summary>
        public int AlbumKey { get; set; }

        public PhotoAlbumType PhotAlbumType { get; set; }

        public PhotoAlbum PhotoAlbumItem { get; set; }

        public string PhotoZUUID { get; set; }

        public bool IsNullAlbum { get; set; }

        public string TempKey { get; set; }

        /// <summary>
        /// The photo whose thumbnail is the cover.
        /// </summary>
        public Photo CoverPhoto { get; set; }
    }
}
