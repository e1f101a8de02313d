namespace SyncPhotoUI.ViewModel.Window
{
    /// <summary>
    /// Kind of transfer counted against the trial limits.
    /// </summary>
    public enum TransferType
    {
        Import,
        Export,
        Delete
    }

    /// <summary>
    /// harass: the trial limit notice; upgrade: the upgrade notice.
    /// </summary>
    public enum InformationType
    {
        upgrade,
        harass
    }
}
