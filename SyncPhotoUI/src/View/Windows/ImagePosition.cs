namespace SyncPhotoUI.View.Windows
{
    /// <summary>
    /// Position of an image in the viewer.
    /// </summary>
    public enum ImagePosition
    {
        Top,
        Bottom
    }
}
