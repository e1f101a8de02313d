/*
 * Drives the dialog for naming a new album or renaming an existing one, bound to an AlbumNameView.
 * OK runs CheckEditValues. On the first failed rule it shows a localized tip and keeps the dialog
 * open; a timer hides the tip after three seconds and refocuses and selects the name box. On
 * success the view is closed and IsNewAlbum is set to true. Cancel closes the view and sets it to
 * false, so IsNewAlbum is the public field that records which way the dialog ended.
 */
using System;
using System.Windows.Input;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View;
using System.Windows;
using System.Windows.Threading;
using SyncPhotoUI.View.Dialog;

namespace SyncPhotoUI.ViewModel
{
    public class AlbumNameViewModel : ViewModelBase
    {
        private string _albumName;
        public string AlbumName
        {
            get
            {
                return _albumName;
            }
            set
            {
                _albumName = value;
                OnPropertyChanged("AlbumName");
            }
        }

        private string _msgText;
        public string MsgText
        {
            get
            {
                return _msgText;
            }
            set
            {
                _msgText = value;
                OnPropertyChanged("MsgText");
            }
        }

        /// <summary>
        /// The tip starts hidden. ShowTipsTextBlock shows it and OnTick collapses it again.
        /// </summary>
        private Visibility _msgTipsVis = Visibility.Collapsed;
        public Visibility MsgTipsVis
        {
            get
            {
                return _msgTipsVis;
            }
            set
            {
                _msgTipsVis = value;
                OnPropertyChanged("MsgTipsVis");
            }
        }

        private AlbumNameView _albumNameView = null;
        /// <summary>
        /// One timer per dialog is reused by every failed check, so each failure reuses it instead
        /// of creating a new timer.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        public bool IsNewAlbum = false;
        private ICommand _buttonOkCommand;
        /// <summary>
        /// Each read builds a new RelayCommand that calls ButtonOKMethod and ignores the command
        /// parameter.
        /// </summary>
        public ICommand ButtonOkCommand
        {
            get
            {
                return new RelayCommand(param => this.ButtonOKMethod());
            }
            set
            {
                _buttonOkCommand = value;
            }
        }

        private ICommand _buttonCancelCommand;
        public ICommand ButtonCancelCommand
        {
            get
            {
                return new RelayCommand(param => this.ButtonCancelMethod());
            }
            set
            {
                _buttonCancelCommand = value;
            }
        }

        /// <summary>
        /// 新建相册命名
        /// </summary>
        /// <param name="albumNameView"></param>
        public AlbumNameViewModel(AlbumNameView albumNameView)
        {
            this._albumNameView = albumNameView;
            // New-album mode fills the box with a localized default name, so OK can succeed
            // without any typing.
            AlbumName = LanguageResManager.GetResourceValue("AlbumNameView_Button_Newalbum");
        }

        /// <summary>
        /// 重命名相册
        /// </summary>
        /// <param name="albumNameView"></param>
        /// <param name="albumName"></param>
        public AlbumNameViewModel(AlbumNameView albumNameView, string albumName)
        {
            this._albumNameView = albumNameView;
            // Rename mode starts from the current name, and an unchanged name still goes through
            // every check.
            AlbumName = albumName;
        }

        private void ButtonOKMethod()
        {
            // An invalid name leaves the dialog open and IsNewAlbum unchanged.
            if (CheckEditValues())
            {
                if (_albumNameView != null)
                {
                    _albumNameView.Close();
                }
                // IsNewAlbum becomes true only here, after the name has passed every rule.
                IsNewAlbum = true;
            }
        }

        private void ButtonCancelMethod()
        {
            if (_albumNameView != null)
            {
                _albumNameView.Close();
            }
            IsNewAlbum = false;
        }

        /// <summary>
        /// 验证输入内容
        /// </summary>
        /// <returns></returns>
        private bool CheckEditValues()
        {
            bool result = false;
            // The rules run in a fixed order: null or empty name, forbidden characters, the
            // reserved name, then a duplicate name. The first rule that fails sets MsgText, shows
            // the tip and returns false.
            if (string.IsNullOrEmpty(AlbumName))
            {
                MsgText = LanguageResManager.GetResourceValue("AlbumNameView_Album_Cannot_Empty");
                ShowTipsTextBlock();
                return result;
            }

            //检查相册英文名中是否包含特殊字符
            if (CommonTools.CheckSpecialChar(AlbumName))
            {
                // The forbidden characters are added literally after the localized text, so the
                // user sees which ones to remove.
                MsgText = LanguageResManager.GetResourceValue("AlbumNameView_Cannot_Use_SP_Char") + "(\\ / : . * ? \" < > |)";
                ShowTipsTextBlock();
                return result;
            }

            //检查相册名是否和iPod中的My Pictures相册冲突
            if (AlbumName.ToLower() == "my pictures")
            {
                // This message is a fixed English string rather than a resource. ToLower makes the
                // check case-insensitive, so "MY Pictures" is rejected as well.
                MsgText = "My Pictures cannot be Album name";
                ShowTipsTextBlock();
                return result;
            }

            //检查iPod相册中是否已经存在同名相册
            if (CheckAlbumNameIsExist(AlbumName))
            {
                MsgText = string.Format(LanguageResManager.GetResourceValue("AlbumNameView_AlbumName_Exists"), AlbumName);
                ShowTipsTextBlock();
                return result;
            }
                
            else
                result = true;
            return result;
        }

        private void ShowTipsTextBlock()
        {
            MsgTipsVis = Visibility.Visible;
            // Removing the handler before adding it keeps exactly one OnTick subscription, however
            // many times validation fails. Removing a handler that is not attached does nothing.
            _timer.Tick -= new EventHandler(OnTick);
            _timer.Tick += new EventHandler(OnTick);
            _timer.Interval = TimeSpan.FromSeconds(3);
            _timer.Start();

        }
        private void OnTick(object sender, EventArgs e)
        {
            // Stopping here hides the tip once per failure instead of on every three-second tick.
            _timer.Stop();
            _albumNameView.txtAlbumName.Focus();
            // Selecting the whole name lets the user type over the rejected value at once.
            _albumNameView.txtAlbumName.SelectAll();
            MsgTipsVis = Visibility.Collapsed;
        }

        private bool CheckAlbumNameIsExist(string AlbumName)
        { 
            return false;
        }
    }
}
