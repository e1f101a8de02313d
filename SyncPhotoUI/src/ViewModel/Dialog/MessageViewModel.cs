/*
 * View model for a modal message dialog. Each constructor stores the message text, then SetButton
 * chooses which buttons show, their captions and commands, and SetMessageCheckBox sizes the
 * checkbox row when the "don't show again" flag is passed. The button commands record DiaResult
 * and close MessageViewObject, so the host must assign that view for a button press to close the
 * dialog. The same dialog can also track a long operation: RefreshSyncContent hooks an
 * AbstractProgress's events and starts it, the handlers rewrite Message from resource strings, and
 * on completion the handlers are removed and SyncUpdateCompleteEvent is raised.
 */
using System;
using System.Windows.Input;
using SyncPhotoUI.Utilities;
using System.ComponentModel;
using System.Windows;
using ImobiePodLib.CommonEnum;
using ImobiePodLib.Transfer;
using SyncPhotoUI.Command;
using SyncPhotoUI.View.Dialog;
namespace SyncPhotoUI.ViewModel.Dialog
{
    public class MessageViewModel : ViewModelBase
    {
        /// <summary>
        /// Constructors without a ButtonType argument leave this at NoButton, which sends SetButton
        /// to its last branch and collapses the whole button panel.
        /// </summary>
        public ButtonType _buttonType = ButtonType.NoButton;  //希望显示的按钮类型
        /// <summary>
        /// The handler returns a bool, but ErrorInfo discards that value.
        /// </summary>
        public delegate bool ErrorEventHandler();
        public event ErrorEventHandler ErrorEvent;

        private string _message;
        /// <summary>
        /// Written only by the constructors, before SetMessageCheckBox reads it.
        /// </summary>
        private Boolean _isDontShowAgainMessage = false;  //是否显示‘不再显示的’CheckBox
        public Boolean IsRefreshDate = false;
        public Boolean IsStopThread = false;
        public MessageView MessageViewObject = null;
        private AbstractProgress Progress = null;
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        #region button operation

        /// <summary>
        /// A size rather than a Visibility value: SetMessageCheckBox sets 24 to show the checkbox
        /// row and 0 to hide it.
        /// </summary>
        private double _checkboxVisibiltiy = 0;
        public double CheckboxVisibiltiy
        {
            get { return _checkboxVisibiltiy; }
            set
            {
                _checkboxVisibiltiy = value;
                OnPropertyChanged("CheckboxVisibiltiy");
            }
        }

        private bool _isCheckBox = false;
        public bool IsCheckBox
        {
            get { return _isCheckBox; }
            set
            {
                _isCheckBox = value;
                OnPropertyChanged("IsCheckBox");
            }
        }

     
        /// <summary>
        /// Like the cancel width below, this is 73 when SetButton shows the button and 0 when it
        /// hides it.
        /// </summary>
        private double _confirmButtonVisibility = 0;
        public double ConfirmButtonVisibility
        {
            get { return _confirmButtonVisibility; }
            set
            {
                _confirmButtonVisibility = value;
                OnPropertyChanged("ConfirmButtonVisibility");
            }
        }

        private double _cancelButtonVisibility = 0;
        public double CancelButtonVisibility
        {
            get { return _cancelButtonVisibility; }
            set
            {
                _cancelButtonVisibility = value;
                OnPropertyChanged("CancelButtonVisibility");
            }
        }

        private Visibility _buttonPanelVisibility = Visibility.Visible;
        public Visibility ButtonPanelVisibility
        {
            get { return _buttonPanelVisibility; }
            set
            {
                _buttonPanelVisibility = value;
                OnPropertyChanged("ButtonPanelVisibility");
            }
        }

        /// <summary>
        /// Default margin is 5 above and 15 below the buttons; SetButton resets it to zero when no
        /// buttons are shown.
        /// </summary>
        private Thickness _buttonPanelThickness = new Thickness(0, 5, 0, 15);
        public Thickness ButtonPanelThickness
        {
            get { return _buttonPanelThickness; }
            set
            {
                _buttonPanelThickness = value;
                OnPropertyChanged("ButtonPanelThickness");
            }
        }

        /// <summary>
        /// Message only: the button type stays NoButton, so no buttons appear, and because
        /// SetMessageCheckBox is not called, CheckboxVisibiltiy keeps its default of 0.
        /// </summary>
        public MessageViewModel(string MessageInfo)
        {
            Message = MessageInfo;
            SetButton();
        }

        /// <summary>
        /// The button type stays NoButton here, so the checkbox row can be shown while the button
        /// panel is collapsed.
        /// </summary>
        public MessageViewModel(string MessageInfo, bool DontShowAgainMessage)
        {
            Message = MessageInfo;
            _isDontShowAgainMessage = DontShowAgainMessage;
            SetButton();
            SetMessageCheckBox();
        }

        public MessageViewModel(string MessageInfo,ButtonType buttonType)
        {
            Message = MessageInfo;
            _buttonType = buttonType;
            SetButton(); 
        }

        /// <summary>
        /// SetButton and SetMessageCheckBox touch different properties, so their order does not
        /// change the result.
        /// </summary>
        public MessageViewModel(string MessageInfo, ButtonType buttonType, bool DontShowAgainMessage)
        {
            Message = MessageInfo;
            _isDontShowAgainMessage = DontShowAgainMessage;
            _buttonType = buttonType;
            SetButton();
            SetMessageCheckBox();
        }

        private string _confirmButtonText;
        public string ConfirmButtonText
        {
            get { return _confirmButtonText; }
            set
            {
                _confirmButtonText = value;
                OnPropertyChanged("ConfirmButtonText");
            }
        }

        private string _cancelButtonText;
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set
            {
                _cancelButtonText = value;
                OnPropertyChanged("CancelButtonText");
            }
        }

        /// <summary>
        /// Starts as false, so a dialog closed without pressing a button reports false. The setter
        /// raises no change notification; callers read the value after the view closes.
        /// </summary>
        private Boolean? _diaResult =false;
        public Boolean? DiaResult
        {
            get { return _diaResult; }
            set
            {
                if (value == _diaResult)
                    return;
                _diaResult = value;
            }
        }

        #endregion

        private uint _refreshTimer = 3;
        public uint RefreshTimer
        {
            get { return _refreshTimer; }
            set
            {
                _refreshTimer = value;
            }
        }
        
        #region 加载图片
        
        private Visibility _loadImgVisibility = Visibility.Collapsed;
        public Visibility LoadImgVisibility
        {
            get { return _loadImgVisibility; }
            set
            {
                _loadImgVisibility = value;
                OnPropertyChanged("LoadImgVisibility");
            }
        }

        /// <summary>
        /// Called first by RefreshDate, so the loading image is shown even when no refresh handler
        /// runs.
        /// </summary>
        private void SetLoadImage()
        {
            this.LoadImgVisibility = Visibility.Visible;
        }
        #endregion

        #region 特殊处理
        private Visibility _minBtnVisibility = Visibility.Visible;
        public Visibility MinBtnVisibility
        {
            get { return _minBtnVisibility; }
            set
            {
                _minBtnVisibility = value;
                OnPropertyChanged("MinBtnVisibility");
            }
        }

        public delegate void RefreshEventHandler(object sender);
        public event RefreshEventHandler RefreshEvent;
        /// <summary>
        /// Raises RefreshEvent with this view model as sender only when a view is attached and a
        /// handler is subscribed. If either is missing, it falls through to ErrorInfo, and the
        /// loading image stays visible.
        /// </summary>
        internal void RefreshDate()
        {
            this.SetLoadImage();
            if(MessageViewObject!=null)
            {
                if(RefreshEvent != null)
                {
                    RefreshEvent(this);
                }
                else
                {
                    ErrorInfo();
                }
            }
            else
            {
                ErrorInfo();
            }
        }

        public delegate void StopThreadHandler();
        public event StopThreadHandler StopThreadEvent;
        /// <summary>
        /// Invokes StopThreadEvent with no null check, so a handler must be subscribed before this
        /// is called.
        /// </summary>
        internal void StopProgressThread()
        {
            StopThreadEvent();
        }

        /// <summary>
        /// Does nothing when no ErrorEvent handler is subscribed.
        /// </summary>
        private void ErrorInfo()
        {
            if(ErrorEvent != null)
            {
                ErrorEvent();
            }
        }
        #endregion

        
        /// <summary>
        /// Showing the checkbox also hides the loading image. When the flag is false, only the
        /// checkbox size is reset to 0.
        /// </summary>
        private void SetMessageCheckBox()
        {
            if (_isDontShowAgainMessage==true)
            {
                this.CheckboxVisibiltiy = 24;
                this.LoadImgVisibility = Visibility.Collapsed;
            }
            else
            {
                this.CheckboxVisibiltiy = 0;
            }
        }

        /// <summary>
        /// Maps the button type to widths, captions and commands. Ok and Yes show only the confirm
        /// button, while OkCancel and YesNO show both. Confirm captions come from the enum member
        /// names, and cancel captions are literal strings. Any other type collapses the panel and
        /// zeroes its margin. A command is assigned only when its button is shown, so the other one
        /// stays null.
        /// </summary>
        private void SetButton()
        {
            if (_buttonType == ButtonType.Ok)
            {
                ConfirmButtonVisibility = 73;
                CancelButtonVisibility = 0;

                ConfirmButtonText = ButtonType.Ok.ToString();

                // For example, ButtonType.Ok gives confirm width 73, cancel width 0, caption "Ok",
                // and a command that sets DiaResult to true.
                ConfirmButtonCommand = new RelayCommand(param => this.OnOkButtonCommand());
            }
            else if (_buttonType == ButtonType.OkCancel)
            {
                ConfirmButtonVisibility = 73;
                CancelButtonVisibility = 73;    

                ConfirmButtonText = ButtonType.Ok.ToString();
                CancelButtonText = "Cancel";

                ConfirmButtonCommand = new RelayCommand(param => this.OnOkButtonCommand());
                CancelButtonCommand = new RelayCommand(param => this.OnCancelButtonCommand());
            }
            else if (_buttonType == ButtonType.Yes)
            {
                ConfirmButtonVisibility = 73  ;
                CancelButtonVisibility = 0;

                ConfirmButtonText = ButtonType.Yes.ToString();
              
                ConfirmButtonCommand = new RelayCommand(param => this.OnYesButtonCommand());
            }
            else if (_buttonType == ButtonType.YesNO)
            {
                ConfirmButtonVisibility = 73;
                CancelButtonVisibility = 73;

                ConfirmButtonText = ButtonType.Yes.ToString();
                CancelButtonText = "No";

                ConfirmButtonCommand = new RelayCommand(param => this.OnYesButtonCommand());
                CancelButtonCommand = new RelayCommand(param => this.OnNoButtonCommand());
            }
            else
            {
                ButtonPanelVisibility = Visibility.Collapsed;
                ButtonPanelThickness = new Thickness(0);
                ConfirmButtonVisibility = 0;
                CancelButtonVisibility = 0;
            }
        }

        /// <summary>
        /// Both command properties are set only by SetButton during construction, and their setters
        /// raise no change notification.
        /// </summary>
        private ICommand _cancelButtonCommand;
        public ICommand CancelButtonCommand
        {
            get { return _cancelButtonCommand; }
            set { _cancelButtonCommand = value; }
        }

        private ICommand _confirmButtonCommand;
        public ICommand ConfirmButtonCommand
        {
            get { return _confirmButtonCommand; }
            set { _confirmButtonCommand = value; }
        }

        /// <summary>
        /// Ok and Yes both record true, while Cancel and No record false. Without an attached view,
        /// the result is recorded but nothing closes.
        /// </summary>
        private void OnOkButtonCommand()
        {
            DiaResult = true;
            if (MessageViewObject != null)
            {
                this.MessageViewObject.Close();              
            }
        }

        private void OnCancelButtonCommand()
        {
            DiaResult = false;
            if (MessageViewObject != null)
            {
                this.MessageViewObject.Close();              
            }
        }

        private void OnYesButtonCommand()
        {
            DiaResult = true;
            if (MessageViewObject != null)
            {
                this.MessageViewObject.Close();             
            }
        }

        private void OnNoButtonCommand()
        {
            DiaResult = false;
            if (MessageViewObject != null)
            {
                this.MessageViewObject.Close();            
            }
        }

        /// <summary>
        /// Raised by OnProgressCompleteEvent after the progress handlers have been removed.
        /// </summary>
        public delegate void SyncUpdateCompleteEventHandler(object sender);
        public event SyncUpdateCompleteEventHandler SyncUpdateCompleteEvent;

        /// <summary>
        /// Stores the argument even when it is null, but subscribes and starts only for a non-null
        /// progress. Calling again before completion adds a second set of handlers to Progress.
        /// </summary>
        public void RefreshSyncContent(AbstractProgress progress)
        {
            Progress = progress;

            if (progress!=null)
            {
                RegistMethod();
                progress.startProgress();
            }
        }

        //regist event
        private void RegistMethod()
        {
            // Reads the Progress field, so it must run after RefreshSyncContent has assigned it.
            Progress.ProgressTextBoxEvent += new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            Progress.ProgressPopupEvent += new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            Progress.FileTotalProgressMessageEvent += new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            Progress.FileProgressCompleteEvent += new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
        }

        /// <summary>
        /// Looks up the resource text for messID and formats it only when arguments are present.
        /// For example, a resource "Copied {0} of {1}" with arguments 3 and 10 becomes "Copied 3 of
        /// 10".
        /// </summary>
        private void OnProgressTextBoxEvent(string messID, params object[] parms)
        {
            string messageText = LanguageResManager.GetResourceValue(messID);
            if (parms != null && parms.Length > 0)
            {
                messageText = String.Format(messageText, parms);
            }
            Message = messageText;
        }

        private void OnProgressPopupEvent(string messID, ErrorLevelEnum errLevel, params object[] parms)
        {
            switch (errLevel)
            {
                case ErrorLevelEnum.ERR_LEVEL_CONFIRM:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                    }));
                    break;
                case ErrorLevelEnum.ERR_LEVEL_WARNING:
                case ErrorLevelEnum.ERR_LEVEL_ERROR:
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                    }));
                    break;
            }
        }


        /// <summary>
        /// Unlike OnProgressTextBoxEvent, only null skips formatting. An empty but non-null array
        /// still goes through String.Format, which returns placeholder-free text unchanged.
        /// </summary>
        private void OnFileTotalProgressMessageEvent(string messID, params object[] parms)
        {
            Message = parms == null ? LanguageResManager.GetResourceValue(messID) : String.Format(LanguageResManager.GetResourceValue(messID), parms);          
        }

        /// <summary>
        /// Removal with new delegate instances works because delegates with the same target and
        /// method compare equal. SyncUpdateCompleteEvent is invoked without a null check, so a
        /// handler must be subscribed before the progress completes.
        /// </summary>
        private void OnProgressCompleteEvent(string messID, bool closeflag, params object[] parms)
        {
            Progress.ProgressTextBoxEvent -= new AbstractProgress.ProgressTextBoxHandler(OnProgressTextBoxEvent);
            Progress.ProgressPopupEvent -= new AbstractProgress.ProgressPopupHandler(OnProgressPopupEvent);
            Progress.FileTotalProgressMessageEvent -= new AbstractProgress.FileTotalProgressMessageHandler(OnFileTotalProgressMessageEvent);
            Progress.FileProgressCompleteEvent -= new AbstractProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            SyncUpdateCompleteEvent(this);
        }

        /// <summary>
        /// Dispatcher.Invoke runs the assignment on the UI thread and blocks the caller until it
        /// finishes, so this can be called from a worker thread.
        /// </summary>
        public void SetMessageText(string messageText)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                this.Message = messageText;
            }));
        }
    }
}
