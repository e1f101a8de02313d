namespace SyncPhotoUI.Controls
{
    /// <summary>
    /// Image button of the dialogs and the main window. It is the SpecialImageButton under the
    /// name the XAML uses.
    /// </summary>
    public class ImageButton : SpecialImageButton
    {
    }
}
