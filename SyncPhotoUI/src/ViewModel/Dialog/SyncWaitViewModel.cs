using ImobiePodLib.Transfer;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel.Dialog
{
    /// <summary>
    /// Wait dialog of an AirSync delete or rename: the same progress handling as
    /// SyncProgressViewModel, shown in the smaller SyncWaitView.
    /// </summary>
    public class SyncWaitViewModel : SyncProgressViewModel
    {
        public SyncWaitViewModel(AbstractProgress progress, OperatingType operatingType, string serialNumber, SyncWaitView view)
            : base(progress, operatingType, serialNumber, view)
        {
        }
    }
}
