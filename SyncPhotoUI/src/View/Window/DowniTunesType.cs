namespace SyncPhotoUI.View.Window
{
    /// <summary>
    /// Why the iTunes download window is shown; the names are matched in DownloadiTunesView.
    /// </summary>
    public enum DowniTunesType
    {
        None,
        NoInstall,
        Phishing,
        NeedUpdate,
        UpgradeSoftWare
    }
}
