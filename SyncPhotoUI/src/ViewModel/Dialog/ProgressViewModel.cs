using ImobiePodLib.Transfer.MediaTrans;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel.Dialog
{
    /// <summary>
    /// Drives the progress dialog of an import or export on a device without AirSync
    /// (PhotoImport, PhotoExport). The handlers are attached before startProgress, as in
    /// WaitViewModel, and removed on completion.
    /// </summary>
    public class ProgressViewModel : ProgressDialogViewModel
    {
        private PhotoProgress _progress = null;

        public ProgressViewModel(PhotoProgress progress, OperatingType operatingType, string serialNumber, ProgressView view)
            : base(operatingType, serialNumber, view)
        {
            _progress = progress;
            _progress.FileProgressMessageEvent += new PhotoProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            _progress.FileProgressCompleteEvent += new PhotoProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            progress.startProgress();
        }

        private void OnProgressMessageEvent(string messID, params object[] parms)
        {
            ShowProgress(messID, parms);
        }

        private void OnProgressCompleteEvent(string messID, params object[] parms)
        {
            _progress.FileProgressMessageEvent -= new PhotoProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            _progress.FileProgressCompleteEvent -= new PhotoProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            Complete(messID, parms);
        }
    }
}
