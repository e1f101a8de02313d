/*
 * Dialog view model that exposes three counts as bindable strings. The constructor wraps each
 * count in parentheses, and every setter raises PropertyChanged with its own property name so
 * bound text refreshes.
 */
using System.Windows;
using System.Windows.Controls;
using SyncPhotoUI.ViewModel.Dialog;


namespace SyncPhotoUI.ViewModel.Dialog
{
    public class ExportDialogViewModel : ViewModelBase
    {
        string _txtCrCount = "0";
        string _txtPlCount = "0";
        string _txtPsCount = "0";

        /// <summary>
        /// Each count is formatted as "(n)"; for example, CrCount 5 gives "(5)". This overwrites
        /// the "0" field defaults, which never reach the view through this constructor.
        /// </summary>
        public ExportDialogViewModel(int CrCount, int PlCount, int PsCount)
        {
            TxtCrCount = string.Format("({0})", CrCount.ToString());
            TxtPlCount = string.Format("({0})", PlCount.ToString());
            TxtPsCount = string.Format("({0})", PsCount.ToString());
        }
        public string TxtCrCount
        {
            get { return _txtCrCount; }
            set
            {
                _txtCrCount = value;
                // The string passed must match the property name exactly, or bindings to
                // TxtCrCount will not update.
                OnPropertyChanged("TxtCrCount");
            }
        }

        public string TxtPlCount
        {
            get { return _txtPlCount; }
            set
            {
                _txtPlCount = value;
                OnPropertyChanged("TxtPlCount");
            }
        }
        public string TxtPsCount
        {
            get { return _txtPsCount; }
            set
            {
                _txtPsCount = value;
                OnPropertyChanged("TxtPsCount");
            }
        }
    }
}
