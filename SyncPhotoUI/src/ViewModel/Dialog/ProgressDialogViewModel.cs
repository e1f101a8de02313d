using System;
using System.Windows;
using System.Windows.Threading;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel.Dialog
{
    /// <summary>
    /// What the progress and wait dialogs share: the message of the last progress event, the
    /// progress bar, the taskbar state, and closing the dialog two seconds after completion, as
    /// WaitViewModel does.
    /// </summary>
    public abstract class ProgressDialogViewModel : ViewModelBase
    {
        private string _message = "";
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        /// <summary>
        /// Percent done, 0 to 100.
        /// </summary>
        private double _progressValue = 0;
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                OnPropertyChanged("ProgressValue");
            }
        }

        /// <summary>
        /// True until an event tells how far the transfer is.
        /// </summary>
        private bool _isIndeterminate = true;
        public bool IsIndeterminate
        {
            get { return _isIndeterminate; }
            set
            {
                _isIndeterminate = value;
                OnPropertyChanged("IsIndeterminate");
            }
        }

        private System.Windows.Window _view = null;
        private OperatingType _operatingType;
        private string _serialNumber = "";

        protected ProgressDialogViewModel(OperatingType operatingType, string serialNumber, System.Windows.Window view)
        {
            _operatingType = operatingType;
            _serialNumber = serialNumber;
            _view = view;
            SetTaskBar(System.Windows.Shell.TaskbarItemProgressState.Indeterminate);
        }

        /// <summary>
        /// messID is a resource key whose text is formatted with parms. When the last two
        /// parameters are whole numbers they are taken as the files done and the file total.
        /// </summary>
        protected void ShowProgress(string messID, object[] parms)
        {
            Message = GetMessage(messID, parms);
            if (parms != null && parms.Length >= 2 && parms[parms.Length - 2] is int && parms[parms.Length - 1] is int)
            {
                int done = (int)parms[parms.Length - 2];
                int total = (int)parms[parms.Length - 1];
                if (total > 0)
                {
                    IsIndeterminate = false;
                    ProgressValue = Math.Min(100.0, done * 100.0 / total);
                    MainWindow mainWindow = MainWindowManager.CreateInstence().MainWindowObject;
                    if (mainWindow != null)
                    {
                        mainWindow.SetTaskBarProgress(System.Windows.Shell.TaskbarItemProgressState.Normal);
                        mainWindow.SetTaskBarProgressValues(ProgressValue / 100.0);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the final message, then resets the taskbar and closes the dialog two seconds
        /// later on the UI thread.
        /// </summary>
        protected void Complete(string messID, object[] parms)
        {
            Message = GetMessage(messID, parms);
            if (!IsIndeterminate)
            {
                ProgressValue = 100;
            }
            LogMessager.WriteInfo(string.Format("{0} finished for device {1}", _operatingType, _serialNumber));
            SoftwareInfo info = SoftwareInfo.getInstence();
            if (info.IsNeedRegister && !info.IsRegister && _operatingType != OperatingType.NewAlbum
                && parms != null && parms.Length >= 2 && parms[parms.Length - 2] is int)
            {
                // The device's trial count grows by the photos that went through, as the delete count does.
                RegKeyEnum counter = _operatingType == OperatingType.Import ? RegKeyEnum.Count_Import_Enum
                    : _operatingType == OperatingType.Export ? RegKeyEnum.Count_Export_Enum : RegKeyEnum.Count_Delete_Enum;
                DeviceRegInfo.getInstence().WriteIniNumByKey(_serialNumber, counter, (int)parms[parms.Length - 2]);
            }
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(2);
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    SetTaskBar(System.Windows.Shell.TaskbarItemProgressState.None);
                    try
                    {
                        if (_view != null)
                        {
                            _view.Close();
                        }
                    }
                    catch { }
                    GC.Collect();
                };
                timer.Start();
            }));
        }

        protected static string GetMessage(string messID, object[] parms)
        {
            string text = LanguageResManager.GetResourceValue(messID);
            return (parms != null && parms.Length > 0) ? string.Format(text, parms) : text;
        }

        private static void SetTaskBar(System.Windows.Shell.TaskbarItemProgressState state)
        {
            MainWindow mainWindow = MainWindowManager.CreateInstence().MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.SetTaskBarProgress(state);
            }
        }
    }
}
