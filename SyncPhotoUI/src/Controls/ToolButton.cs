namespace SyncPhotoUI.Controls
{
    /// <summary>
    /// Tool bar button of the photos view. It is the SpecialImageButton under the name the XAML
    /// uses.
    /// </summary>
    public class ToolButton : SpecialImageButton
    {
    }
}
