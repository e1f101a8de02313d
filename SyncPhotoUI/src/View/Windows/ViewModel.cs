/*
 * Plain data holders for image entries and focus buttons; each property reads and writes its own
 * backing field with no checks or change notification, so no call order is required.
 */
using System.Windows.Media;

namespace SyncPhotoUI.View.Windows
{
    public class ImageSourceModel
    {
        /// <summary>
        /// Stays 0 until a caller assigns an id; duplicates are not checked.
        /// </summary>
        private int _imageId = 0;

        public int ImageId
        {
            get { return _imageId; }
            set { _imageId = value; }
        }

        /// <summary>
        /// Null until set, and not kept in step with ImgSource.
        /// </summary>
        private string _imagePath;

        public string ImagePath
        {
            get { return _imagePath; }
            set { _imagePath = value; }
        }

        private ImageSource _imgSource;

        public ImageSource ImgSource
        {
            get { return _imgSource; }
            set { _imgSource = value; }
        }

        /// <summary>
        /// New entries default to Bottom unless a caller sets another position.
        /// </summary>
        private ImagePosition _imgPosition = ImagePosition.Bottom;
        public ImagePosition ImgPosition
        {
            get { return _imgPosition; }
            set { _imgPosition = value; }
        }

        private bool _isCheckRadio = false;

        public bool IsCheckRadio
        {
            get { return _isCheckRadio; }
            set { _isCheckRadio = value; }
        }
    }

    public class ImageFocus
    {
        private int _imgFocusBtnId = 0;

        public int ImgFocusBtnId
        {
            get { return _imgFocusBtnId; }
            set { _imgFocusBtnId = value; }
        }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        private string _focusBtnTips = "";

        public string FocusBtnTips
        {
            get { return _focusBtnTips; }
            set { _focusBtnTips = value; }
        }
    }
}
