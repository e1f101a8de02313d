/*
 * Row view model for one album in the select-album list, holding the album object, its display
 * name and its check state. Only AlbumName and IsCheck raise property-change notifications, so
 * bound labels and checkboxes follow them, while PhotoAlbum is plain data set once when the row is
 * built.
 */
using ImobiePodLib.Parsers.Photo;

namespace SyncPhotoUI.ViewModel.Dialog
{
    public class AddToAlbumViewModel : ViewModelBase
    {

        /**
      * 相簿
     */
        public PhotoAlbum PhotoAlbum
        {
            get
            {
                return this._photoAlbum;
            }
            set
            {
                this._photoAlbum = value;
            }
        }

        /// <summary>
        /// 相簿名称
        /// </summary>
        public string AlbumName
        {
            get
            {
                return this._albumName;
            }
            set
            {
                this._albumName = value;
                this.OnPropertyChanged("AlbumName");
            }
        }

        /// <summary>
        /// 是否被选中
        /// </summary>
        public bool IsCheck
        {
            get
            {
                return this._isCheck;
            }
            set
            {
                this._isCheck = value;
                this.OnPropertyChanged("IsCheck");
            }
        }

        /// <summary>
        /// Set by SelectAlbumViewModel to the album this row stands for; the row's name is copied
        /// from its Title separately.
        /// </summary>
        private PhotoAlbum _photoAlbum = null;

        private string _albumName = null;

        private bool _isCheck = false;
    }
}
