using System.Windows.Input;
using ImobiePodLib.Parsers.Photo;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// One entry of the photo frame's side menu. Key -1 with type None is My Albums.
    /// </summary>
    public class AlbumMenuViewModel : ViewModelBase
    {
        public int AlbumKey { get; set; }

        public string AlbumName { get; set; }

        /// <summary>
        /// Photo count as text; AlbumViewModel rewrites it while the menu is shown.
        /// </summary>
        private string _albumPhotoCount = "0";
        public string AlbumPhotoCount
        {
            get { return _albumPhotoCount; }
            set
            {
                _albumPhotoCount = value;
                OnPropertyChanged("AlbumPhotoCount");
            }
        }

        public PhotoAlbumType AlbumType { get; set; }

        public ICommand MenuCommand { get; set; }

        /// <summary>
        /// Resource key of the entry's style, picked by Converts.StyleConvert.
        /// </summary>
        public string MenuStyleName { get; set; }

        private bool _isAlbumEnabled = true;
        public bool IsAlbumEnabled
        {
            get { return _isAlbumEnabled; }
            set { _isAlbumEnabled = value; }
        }

        private bool _isCheck = false;
        public bool IsCheck
        {
            get { return _isCheck; }
            set
            {
                _isCheck = value;
                OnPropertyChanged("IsCheck");
            }
        }
    }
}
