namespace SyncPhotoUI.ViewModel.Dialog
{
    /// <summary>
    /// The operation a progress or wait dialog shows.
    /// </summary>
    public enum OperatingType
    {
        Import,
        Export,
        Delete,
        NewAlbum
    }

    /// <summary>
    /// Buttons of the message dialog.
    /// </summary>
    public enum ButtonType
    {
        NoButton,
        Ok,
        OkCancel,
        Yes,
        YesNO
    }
}
