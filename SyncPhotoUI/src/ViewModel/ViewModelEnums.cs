namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// Device connection state; each value selects a NotConnectionView_Connection_* tip.
    /// </summary>
    public enum ConnectionState
    {
        Not,
        Connecting,
        LoadData,
        PreparingView,
        ConnectedError
    }

    /// <summary>
    /// Where the photos view was opened from: the device view or the album view.
    /// </summary>
    public enum FrameShowControl
    {
        Photos,
        AlbumPhotos
    }

    /// <summary>
    /// What a refresh follows.
    /// </summary>
    public enum RefreshType
    {
        Import,
        Delete,
        All
    }
}
