namespace SyncPhotoUI.Animation
{
    /// <summary>
    /// The views of the main window that the animation switches between.
    /// </summary>
    public enum SliderToView
    {
        DeviceView,
        PhotosView,
        NotConnView
    }

    /// <summary>
    /// How the views are switched.
    /// </summary>
    public enum AnimationType
    {
        fade,
        slide
    }
}
