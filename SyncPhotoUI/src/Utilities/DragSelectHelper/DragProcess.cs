namespace SyncPhotoUI.Utilities.DragSelectHelper
{
    /// <summary>
    /// State of the rubber-band selection; None when no drag-select is in progress.
    /// </summary>
    public enum DragProcess
    {
        None,
        Selecting
    }
}
