/*
 * Drives a prompt window that either invites an upgrade or tells the user how much of a transfer
 * limit is left for a device. Each constructor stores what it was given and calls Init, which
 * picks the upgrade or limit layout and fills the title. For limit prompts, Init also builds one
 * InformationDescribe entry and a message template key from per-device usage counts read through
 * DeviceRegInfo. Init then starts a one-second countdown that unlocks the close button. The bound
 * commands close the window once closing is allowed, and they open the upgrade or buy web page
 * depending on the prompt type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using ImobiePodLib;
using ImobiePodLib.CPod;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View;
using SyncPhotoUI.View.Windows;
using System.Windows.Controls;
using ToolsHelper.RegisterInfo;

namespace SyncPhotoUI.ViewModel.Window
{
    public class InformationViewModel : ViewModelBase
    {
        private DispatcherTimer timer = null;
        /// <summary>
        /// Seconds left in the countdown. Init shows this starting value in the button text before
        /// the first tick, and OnTick decrements it once per tick.
        /// </summary>
        private double _timeCount = 5;
        InformationWindow _informationWindow = null;
        private InformationType _informationType;
        private string _buttonText = "";
        /// <summary>
        /// Gates CloseWindow. It stays false until the countdown finishes, except for upgrade
        /// prompts, where Init sets it at once.
        /// </summary>
        bool isCloseWindow = false;
        /// <summary>
        /// When true, the limit message uses the "about to be limited" templates and no usage count
        /// is looked up.
        /// </summary>
        private bool _IsWillLimit;
        private TransferType _transType = TransferType.Import;
        private string _srcIdentity;
        private string _desIdentity;

        #region Constructors

        /// <summary>
        /// 弹出提示窗口
        /// </summary>
        /// <param name="informationWindow"></param>
        /// <param name="informationType"></param>
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType, TransferType transType, string srcIdentity)
        {
            // Transfer type and source identity are stored before Init because
            // GetInformationTipsMessage reads them while Init runs.
            _transType = transType;
            _srcIdentity = srcIdentity;
            Init(informationWindow, informationType);
        }

        /// <summary>
        /// 弹出在 要超限 时的提示窗口
        /// </summary>
        /// <param name="informationWindow"></param>
        /// <param name="informationType"></param>
        /// <param name="transType"></param>
        /// <param name="srcIdentity"></param>
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType, TransferType transType, string srcIdentity, bool isWillLimit)
        {
            // Must be set before Init, since the template choice in GetInformationTipsMessage
            // depends on it.
            _IsWillLimit = isWillLimit;
            _transType = transType;
            _srcIdentity = srcIdentity;
            Init(informationWindow, informationType);
        }

        /// <summary>
        /// 弹出关于窗口
        /// </summary>
        /// <param name="informationWindow"></param>
        /// <param name="informationType"></param>
        public InformationViewModel(InformationWindow informationWindow, InformationType informationType)
        {
            // Leaves _transType at its Import default and _srcIdentity null;
            // GetInformationTipsMessage reads both for non-upgrade prompts.
            Init(informationWindow, informationType);
        }
        #endregion

        /// <summary>
        /// Order matters here. The close button is first disabled, and the type-specific branch may
        /// re-enable it. The button text is then formatted with the starting count, so 5 gives the
        /// first countdown text, and only after that does StartTiming begin ticking. Upgrade
        /// prompts show the upgrade link and an unlocked close button; all other types show the buy
        /// link and build the limit message.
        /// </summary>
        void Init(InformationWindow informationWindow, InformationType informationType)
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();

            IsEnableCloseBtn = false;
            _informationType = informationType;
            _informationWindow = informationWindow;
            if (_informationType == InformationType.upgrade)
            {
                UpgradeNowVisibility = Visibility.Visible;
                BuyNowVisibility = Visibility.Collapsed;
                IsEnableCloseBtn = true;
                isCloseWindow = true;

                LinkTips = LanguageResManager.GetResourceValue("Information_Free_Link_Content");
                // The title joins two formatted resource strings, each given the product name,
                // with a single space between them.
                TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_LableTitle"), softInfo.ProductName) + " " + string.Format(LanguageResManager.GetResourceValue("Information_LableTitle_Two"), softInfo.ProductName);
            }
            else
            {
                LinkTips = LanguageResManager.GetResourceValue("Information_Link_Content");
                UpgradeNowVisibility = Visibility.Collapsed;
                BuyNowVisibility = Visibility.Visible;
                GetInformationTipsMessage();
            }
            _buttonText = LanguageResManager.GetResourceValue("Information_Button_Tips");
            BtnTextTips = string.Format(_buttonText, _timeCount);

            StartTiming();
        }


        #region Properties
        private string _titleTips = "";
        public string TitleTips
        {
            set
            {
                _titleTips = value;
                OnPropertyChanged("TitleTips");
            }
            get
            {
                return _titleTips;
            }
        }

        List<InformationDescribe> _describeList = null;
        public List<InformationDescribe> DescribeList
        {
            set
            {
                _describeList = value;
                OnPropertyChanged("DescribeList");
            }
            get
            {
                return _describeList;
            }
        }

        /// <summary>
        /// The setter raises no change notification, so the template key has to be settled during
        /// construction, which GetInformationTipsMessage does.
        /// </summary>
        private string _msgTempleateName = "";
        public string MsgTempleateName
        {
            set
            {
                _msgTempleateName = value;
            }
            get
            {
                return _msgTempleateName;
            }
        }

        private bool _isEnableCloseBtn = false;
        public bool IsEnableCloseBtn
        {
            set
            {
                _isEnableCloseBtn = value;
                OnPropertyChanged("IsEnableCloseBtn");
            }
            get
            {
                return _isEnableCloseBtn;
            }
        }
        private string _btnTextTips = "";
        public string BtnTextTips
        {
            get
            {
                return _btnTextTips;
            }
            set
            {
                _btnTextTips = value;
                OnPropertyChanged("BtnTextTips");
            }
        }

        private string _linkTipsText = "";
        public string LinkTipsText
        {
            set
            {
                _linkTipsText = value;
                OnPropertyChanged("LinkTipsText");
            }
            get
            {
                return _linkTipsText;
            }
        }

        private Visibility _buyNowVisibility = Visibility.Collapsed;
        public Visibility BuyNowVisibility
        {
            set
            {
                _buyNowVisibility = value;
                OnPropertyChanged("BuyNowVisibility");
            }
            get
            {
                return _buyNowVisibility;
            }
        }
        private Visibility _upgradeNowVisibility = Visibility.Collapsed;
        public Visibility UpgradeNowVisibility
        {
            set
            {
                _upgradeNowVisibility = value;
                OnPropertyChanged("UpgradeNowVisibility");
            }
            get
            {
                return _upgradeNowVisibility;
            }
        }

        private string _linkTips = "";
        public string LinkTips
        {
            set
            {
                _linkTips = value;
                OnPropertyChanged("LinkTips");
            }
            get
            {
                return _linkTips;
            }
        }
        #endregion Properties

        #region Commands
        ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                // Each read of CloseCommand builds a new RelayCommand that calls CloseWindow;
                // BuyNowCommand and LinkCommand follow the same pattern with their own handlers.
                return new RelayCommand(param => CloseWindow());
            }
            set
            {
                _closeCommand = value;
            }
        }

        ICommand _buyNowCommand;
        public ICommand BuyNowCommand
        {
            get
            {
                return new RelayCommand(param => buyNowCommand());
            }
            set
            {
                _buyNowCommand = value;
            }
        }

        public ICommand _linkCommand;
        public ICommand LinkCommand
        {
            get
            {
                return new RelayCommand(param => linkWebPageCommand());
            }
            set
            {
                _linkCommand = value;
            }
        }
        #endregion Commands

        #region Methods

        /// <summary>
        /// Fills DescribeList with one entry for the prompt and chooses the message template key.
        /// The entry holds the product name, the limit, the device names and, when some uses
        /// remain, the remaining count. Init calls this for non-upgrade prompts.
        /// </summary>
        private void GetInformationTipsMessage()
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            if (DescribeList == null)
            {
                // Creating the list goes through the notifying setter; the Add at the end raises
                // no notification of its own.
                DescribeList = new List<InformationDescribe>();
            }
            string productName = softInfo.ProductName;

            InformationDescribe desInfo = new InformationDescribe();
            desInfo.ProductName = productName.Trim();
            // LimitNum starts as the import limit; only the delete branch replaces it, with the
            // delete limit.
            desInfo.LimitNum = softInfo.ImportNum;

            if (_informationType == InformationType.upgrade)
            {
                TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_Title_Tips"), productName);
            }
            else
            {
                TitleTips = string.Format(LanguageResManager.GetResourceValue("Information_Title_Tips"), productName);

                // Device names come from the device manager by identity; a device that is not
                // found leaves its name null in the entry.
                IPod srcPod = CIPodManager.getInstence().GetCIPodByKey(_srcIdentity);
                if (srcPod != null)
                {
                    desInfo.SrcDeviceName = srcPod.DeviceInfo.DeviceName;
                }

                IPod desPod = CIPodManager.getInstence().GetCIPodByKey(_desIdentity);
                if (desPod != null)
                {
                    desInfo.DesDeviceName = desPod.DeviceInfo.DeviceName;
                }

                // Each transfer type follows the same rule. A will-limit prompt uses the "about
                // limited" template. Otherwise the remaining count is the limit minus the used
                // count, clamped at zero. Zero selects the "limited" template, and a positive
                // value is stored in RemainNum with the "info limit" template.
                if (_transType == TransferType.Import)
                {
                    if (_IsWillLimit)
                    {
                        MsgTempleateName = "Information_Msg_Imp_About_Limited";
                    }
                    else
                    {
                        int impCount = 0;
                        impCount = GetTransCount(_srcIdentity, RegKeyEnum.Count_Import_Enum);

                        // Example: ImportNum 20 with 12 imports used gives 8, stored as RemainNum.
                        // With 25 used the result is -5, clamped to 0, which selects the limited
                        // template.
                        int impRemNum = softInfo.ImportNum - impCount;
                        impRemNum = impRemNum >= 0 ? impRemNum : 0;
                        if (impRemNum <= 0)
                        {
                            MsgTempleateName = "Information_Msg_Imp_Limited";
                        }
                        else
                        {
                            desInfo.RemainNum = impRemNum;
                            MsgTempleateName = "Information_Msg_Imp_Info_Limit";
                        }
                    }
                }
                else if (_transType == TransferType.Delete)
                {
                    desInfo.LimitNum = softInfo.DeleteNum;

                    if (_IsWillLimit)
                    {
                        MsgTempleateName = "Information_Msg_Del_About_Limited";
                    }
                    else
                    {
                        int delCount = 0;
                        delCount = GetTransCount(_srcIdentity, RegKeyEnum.Count_Delete_Enum);

                        int delRemNum = softInfo.DeleteNum - delCount;
                        delRemNum = delRemNum >= 0 ? delRemNum : 0;
                        if (delRemNum <= 0)
                        {
                            MsgTempleateName = "Information_Msg_Del_Limited";
                        }
                        else
                        {
                            desInfo.RemainNum = delRemNum;
                            MsgTempleateName = "Information_Msg_Delete_Info_Limit";
                        }
                    }
                }
                else
                {
                    // Any transfer type other than Import and Delete falls here and is checked
                    // against the export limit and the export counter.
                    if (_IsWillLimit)
                    {
                        MsgTempleateName = "Information_Msg_Exp_About_Limited";
                    }
                    else
                    {
                        int expCount = 0;
                        expCount = GetTransCount(_srcIdentity, RegKeyEnum.Count_Export_Enum);

                        int expRemNum = softInfo.ExportNum - expCount;
                        expRemNum = expRemNum >= 0 ? expRemNum : 0;
                        if (expRemNum <= 0)
                        {
                            MsgTempleateName = "Information_Msg_Exp_Limited";
                        }
                        else
                        {
                            desInfo.RemainNum = expRemNum;
                            MsgTempleateName = "Information_Msg_Exp_Info_Limit";
                        }
                    }
                }
            }
            DescribeList.Add(desInfo);
        }

        /// <summary>
        /// 获取转移次数
        /// </summary>
        /// <param name="Identity"></param>
        /// <param name="transEnum"></param>
        /// <returns></returns>
        private int GetTransCount(string Identity, RegKeyEnum transEnum)
        {
            // Looks up the device by identity and reads its usage count for the given counter by
            // serial number. An unknown device or a negative count both give 0, so the remaining
            // count then equals the full limit.
            IPod pod = CIPodManager.getInstence().GetCIPodByKey(Identity);
            if (pod != null)
            {
                DeviceRegInfo devInfo = DeviceRegInfo.getInstence();

                int transCount = devInfo.CheckIniUsedTime(pod.DeviceInfo.SerialNumber, transEnum);
                return transCount >= 0 ? transCount : 0;
            }
            else
                return 0;
        }

        /// <summary>
        /// 计时5秒
        /// </summary>
        private void StartTiming()
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            // Only non-Free app types get the countdown. For Free ones no timer exists, so
            // non-upgrade prompts keep the close button disabled and CloseWindow does nothing.
            if (softInfo.ProgramBaseInfo.AppType != ProgramType.Free)
            {
                timer = new DispatcherTimer();
                timer.Tick += OnTick;
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Start();
            }
        }

        /// <summary>
        /// Trace from 5: ticks one to four show 5, 4, 3 and 2 while counting down. The fifth tick
        /// shows 1, then unlocks closing, swaps in the register text and stops the timer, so the
        /// close button opens about five seconds after the window appears.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            BtnTextTips = string.Format(_buttonText, _timeCount);
            if (_timeCount == 1)
            {
                isCloseWindow = true;
                IsEnableCloseBtn = true;
                _timeCount = 5;
                BtnTextTips = LanguageResManager.GetResourceValue("Information_Button_RegisterTips");
                timer.Stop();
            }
            _timeCount--;
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseWindow()
        {
            // Closing is ignored until isCloseWindow is set, either at once for upgrade prompts or
            // by the last countdown tick.
            if (isCloseWindow)
            {
                if (_informationWindow != null)
                {
                    _informationWindow.Close();
                }
            }
        }

        private void upgradenowCommand()
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            string url = LanguageResManager.GetResourceValue("Upgrade_Url");
            if (!string.IsNullOrEmpty(url))
            {
                // The resource URL is treated as a format string, and the app version is passed as
                // its first argument.
                url = string.Format(url, softInfo.ProgramBaseInfo.AppVersion);
                CommonTools.OpenWebPage(url);
            }
        }

        private void buyNowCommand()
        {
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            string BuyUrl = "";

            // Sources are checked in order and later ones win: first an affiliate URL, then a
            // Mycommerce URL if that flag is set. The Buy_Url resource is used only when both left
            // the URL empty.
            if (AffiliateManage.IsAffiliate)
            {
                BuyUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.Buy);
            }
            if (MycommerceManage.IsMycommerce)
            {
                BuyUrl = MycommerceManage.GetProductBuyUrl();
            }

            if (string.IsNullOrEmpty(BuyUrl))
            {
                BuyUrl = LanguageResManager.GetResourceValue("Buy_Url");
            }
            if (!string.IsNullOrEmpty(BuyUrl))
            {
                // The version is substituted only when the URL holds a {0} placeholder; URLs
                // without one are opened unchanged.
                if (BuyUrl.Contains("{0}"))
                {
                    BuyUrl = string.Format(BuyUrl, softInfo.ProgramBaseInfo.AppVersion);
                }

                CommonTools.OpenWebPage(BuyUrl);
            }
        }

        private void linkWebPageCommand()
        {
            // Upgrade prompts link to the upgrade page; every other prompt type opens the buy
            // page.
            if (_informationType == InformationType.upgrade)
            {
                this.upgradenowCommand();
            }
            else
            {
                this.buyNowCommand();
            }
        }

        #endregion
    }

    /// <summary>
    /// Plain data item bound through DescribeList. RemainNum stays 0 unless a positive remaining
    /// count was found, and the device names stay null when the device lookup returns nothing.
    /// </summary>
    public class InformationDescribe
    {
        private string _productName;
        public string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        private int _remainNum;
        public int RemainNum
        {
            get { return _remainNum; }
            set { _remainNum = value; }
        }

        private string _srcDeviceName;
        public string SrcDeviceName
        {
            get { return _srcDeviceName; }
            set { _srcDeviceName = value; }
        }

        private string _desDeviceName;
        public string DesDeviceName
        {
            get { return _desDeviceName; }
            set { _desDeviceName = value; }
        }

        private int _limitNum;
        public int LimitNum
        {
            get { return _limitNum; }
            set { _limitNum = value; }
        }
    }
}
