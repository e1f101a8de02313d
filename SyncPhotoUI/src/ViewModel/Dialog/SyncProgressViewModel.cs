using ImobiePodLib.CommonEnum;
using ImobiePodLib.Transfer;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel.Dialog
{
    /// <summary>
    /// Drives the progress dialog of an AirSync transfer (PhotoSync). The handlers are attached
    /// before startProgress, as in MessageViewModel.RefreshSyncContent, and removed on completion.
    /// </summary>
    public class SyncProgressViewModel : ProgressDialogViewModel
    {
        private AbstractProgress _progress = null;

        public SyncProgressViewModel(AbstractProgress progress, OperatingType operatingType, string serialNumber, SyncProgressView view)
            : this(progress, operatingType, serialNumber, (System.Windows.Window)view)
        {
        }

        protected SyncProgressViewModel(AbstractProgress progress, OperatingType operatingType, string serialNumber, System.Windows.Window view)
            : base(operatingType, serialNumber, view)
        {
            _progress = progress;
            RegistMethod();
            progress.startProgress();
        }

        private void RegistMethod()
        {
            _progress.ProgressTextBoxEvent += new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            _progress.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            _progress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            _progress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
        }

        private void OnProgressTextBoxEvent(string messID, params object[] parms)
        {
            ShowProgress(messID, parms);
        }

        private void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            ShowProgress(messID, parms);
        }

        /// <summary>
        /// A warning or error is shown as the dialog's message; the transfer still ends with the
        /// completion event.
        /// </summary>
        private void OnProgressPopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            Message = GetMessage(messID, parms);
        }

        /// <summary>
        /// The dialog cannot be closed by the user, so it closes whatever closeflag says.
        /// </summary>
        private void OnProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            _progress.ProgressTextBoxEvent -= new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            _progress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            _progress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            _progress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            Complete(messID, parms);
        }
    }
}
