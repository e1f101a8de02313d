namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// One photo of the slideshow: its path on the device, size and orientation.
    /// </summary>
    public class PlayPhotoModel
    {
        public string PlayPath { get; set; }

        public int PhotoWidth { get; set; }

        public int PhotoHeigth { get; set; }

        public int PhotoOrientation { get; set; }

        public int RotationOrientation { get; set; }
    }
}
