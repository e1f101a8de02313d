/*
 * View model for the not-connected screen. It exposes a tip text, a device-to-PC image path and a
 * loading image visibility, each raising PropertyChanged when set. SetConnectionTipsTextContent
 * stores a ConnectionState and maps it through SwitchTips to new values, reading all texts and
 * image paths from LanguageResManager by key. SetNotConnectionView stores the view's indicator
 * rectangle.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.ViewModel
{
    public class NotConnectionViewModel : ViewModelBase
    {
        Storyboard storyboard = null;

        Rectangle _indicatorRectangle;
        ConnectionState _connState;
        private string _tipsTextConent;
        /// <summary>
        /// The starting image path, used until a Not or Connecting state replaces it with a
        /// localized resource value.
        /// </summary>
        private string _connDeviceToPcImgPath = "/Resources/Image/ConnImage/conn_img.png";//默认未连接
        /// <summary>
        /// The loading image stays collapsed until the Connecting state shows it.
        /// </summary>
        Visibility _loadImgVisibility = Visibility.Collapsed;

        public NotConnectionViewModel()
        {
            // Starts with the step-by-step connection text, so the view shows instructions before
            // any state is applied.
            this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_StepTips");
        }

        public void SetNotConnectionView(Rectangle rectangle)
        {
            _indicatorRectangle = rectangle;
        }

        public void SetConnectionTipsTextContent(ConnectionState ConnState)
        {
            this._connState = ConnState;
            SwitchTips(ConnState);
        }

        public string TipsTextConent
        {
            get { return this._tipsTextConent; }

            set
            {
                _tipsTextConent = value;
                OnPropertyChanged("TipsTextConent");
            }
        }

        public string ConnDeviceToPcImgPath
        {
            get { return _connDeviceToPcImgPath; }
            set
            {
                _connDeviceToPcImgPath = value;
                OnPropertyChanged("ConnDeviceToPcImgPath");
            }
        }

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
        /// Only Not and Connecting change the image and the loader visibility. LoadData,
        /// PreparingView and ConnectedError change only the text, so the loader and image stay as
        /// the last state left them. For example, Connecting followed by LoadData keeps the loader
        /// visible with the connecting image.
        /// </summary>
        private void SwitchTips(ConnectionState ConnState)
        {
            switch (ConnState)
            {
                case ConnectionState.Not:
                    {
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_StepTips");
                        this.LoadImgVisibility = Visibility.Collapsed;
                        this.ConnDeviceToPcImgPath = LanguageResManager.GetResourceValue("NotConnection_notConn_Image");
                        break;
                    }
                case ConnectionState.Connecting:
                    {
                        this.LoadImgVisibility = Visibility.Visible;
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_Connecting");
                        this.ConnDeviceToPcImgPath = LanguageResManager.GetResourceValue("NotConnection_Conn_Image");
                        break;
                    }
                case ConnectionState.LoadData:
                    {
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_LoadData");
                        break;
                    }
                case ConnectionState.PreparingView:
                    {
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_PreparingView");
                        break;
                    }
                case ConnectionState.ConnectedError:
                    {
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_ConnectedError");
                        break;
                    }
                // Any other state hides the loader and restores the step text but leaves the image
                // path unchanged.
                default:
                    {
                        this.LoadImgVisibility = Visibility.Collapsed;
                        this.TipsTextConent = LanguageResManager.GetResourceValue("NotConnectionView_Connection_StepTips");
                        break;
                    }
            }
        }
        
    }
}
