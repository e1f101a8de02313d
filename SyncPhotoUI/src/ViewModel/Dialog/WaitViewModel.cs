/*
 * Connects a wait dialog to a PhotoProgress. It subscribes to the progress message and completion
 * events, and it sets the main window's taskbar progress to indeterminate before starting the
 * work. Message IDs from each event are looked up in the language resources and shown through the
 * bindable Message property. On completion the handlers are detached, and a two-second
 * DispatcherTimer then clears the taskbar state and closes the wait view and any message view on
 * the UI thread.
 */
using System;
using System.Windows.Media.Effects;
using System.Windows;
using SyncPhotoUI.View;
using SyncPhotoUI.Controls;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Dialog;
using System.Windows.Threading;
using System.ServiceModel;
using ImobiePodLib.Transfer.MediaTrans;
using System.Windows.Interop;

namespace SyncPhotoUI.ViewModel.Dialog
{
    public class WaitViewModel : ViewModelBase
    {
        /// <summary>
        /// 消息
        /// </summary>
        private string _message;
        /// <summary>
        /// Raises PropertyChanged on every set so the bound view refreshes each progress message.
        /// </summary>
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        private PhotoProgress Progress = null;

        private string _identify = "";

        public WaitView ProgressViewObject = null;
        private MessageView _messageView = null;

        private DispatcherTimer _timer = new DispatcherTimer();

        public WaitViewModel(PhotoProgress progress, string Identify, WaitView progressViewObject)
        {
            Progress = progress;
            _identify = Identify;
            ProgressViewObject = progressViewObject;
            // Subscribing before startProgress is called ensures that events raised as soon as the
            // work starts reach the handlers.
            RegistMethod();
            MainWindowManager manager = MainWindowManager.CreateInstence();
            MainWindow mainWindow = manager.MainWindowObject;
            if (mainWindow != null)
            {
                mainWindow.SetTaskBarProgress(System.Windows.Shell.TaskbarItemProgressState.Indeterminate);
            }
            progress.startProgress();
        }

        private void RegistMethod()
        {
            Progress.FileProgressMessageEvent += new PhotoProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            Progress.FileProgressCompleteEvent += new PhotoProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);
            
        }

        /// <summary>
        /// Example: if the resource for messID is "Copying {0}" and parms is ["a.jpg"], Message
        /// becomes "Copying a.jpg". When parms is null, the resource text is used unformatted.
        /// </summary>
        private void OnProgressMessageEvent(string messID, params object[] parms)
        {
            Message = parms != null ? string.Format(LanguageResManager.GetResourceValue(messID), parms)
                                       : LanguageResManager.GetResourceValue(messID);
        }

        private void OnProgressCompleteEvent(string messID, params object[] parms)
        {
            // Removing a new delegate instance works because delegates compare equal when they
            // have the same target and method.
            Progress.FileProgressMessageEvent -= new PhotoProgress.FileProgressMessageHandler(OnProgressMessageEvent);
            Progress.FileProgressCompleteEvent -= new PhotoProgress.FileProgressCompleteHandle(OnProgressCompleteEvent);           
            // The delay keeps the final message on screen for two seconds before the dialog
            // closes.
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Start();  
        }

        private void OnTick(object sender, EventArgs e)
        {   
            // Stopping first makes the tick fire only once.
            _timer.Stop();
            // Invoke runs the window and taskbar changes on the UI thread.
            App.Current.Dispatcher.Invoke(new Action(() =>
            {             
                MainWindowManager manager = MainWindowManager.CreateInstence();
                MainWindow mainWindow = manager.MainWindowObject;
                if (mainWindow != null)
                {
                    mainWindow.SetTaskBarProgress(System.Windows.Shell.TaskbarItemProgressState.None);
                }
                if (ProgressViewObject != null)
                {
                    try
                    {
                        if (_messageView!=null)
                            _messageView.Close();
                        ProgressViewObject.Close();
                    }
                    catch { }

                }
            }));
            GC.Collect();
        }

    }
}
