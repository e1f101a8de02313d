namespace SyncPhotoUI.View.Dialog
{
    /// <summary>
    /// Wait dialog of the AirSync delete and rename: the WaitView, driven by a SyncWaitViewModel.
    /// </summary>
    public class SyncWaitView : WaitView
    {
    }
}
