/*
 * Collects a diagnostic bundle about the application, Windows and a connected device, zips it and
 * mails it through a native SendMail export, or falls back to the user's mail client. A send
 * starts at SendEmailCommand. Text sections are appended to one shared StringBuilder.
 * CreateFileAndCopyToFolder then stages a report file, device database copies and app logs in an
 * ErrorLog\LogFile folder under roaming app data, zips that folder into a temp location and
 * deletes the staging copy. The zip's folder is kept in ZipFileOutPut, which the mailing thread
 * reads, so staging must finish before sending. Device choices are check boxes added to the
 * supplied StackPanel at construction and read back at send time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ImobiePodLib.CPod;
using ImobiePodLib.iFunBox.Connections.FileConnection;
using Microsoft.Win32;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Dialog;
using SyncPhotoUI.View.Window;
using SyncPhotoUI.ViewModel.Dialog;
using SyncPhotoUI.ViewModel.PodObject;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using ToolsHelper.Tool;
using ImobiePodLib;
using System.Runtime.InteropServices;
using System.Threading;
namespace SyncPhotoUI.ViewModel.Window
{
    /// <summary>
    /// View model for the dialog that gathers and sends the diagnostic bundle. IsSendLogFile and
    /// IsSendSystemInfo choose which text sections are gathered. Device sections follow whichever
    /// check boxes in the devices panel are ticked.
    /// </summary>
    public class SendEmailViewModel : ViewModelBase
    {
        #region 构造方法

        /// <summary>
        /// 构造方法
        /// </summary>
        public SendEmailViewModel(IntPtr windowIntPtr, MainWindowViewModel mainwindowvm, StackPanel DevicesPanel, SendEmailWindow sendEmail)
        {
            _sendEmailInfo = new SendEmailInfo();
            _windowIntPtr = windowIntPtr;
            _devicesPanel = DevicesPanel;
            _mainwindowvm = mainwindowvm;
            _sendEmailWindow = sendEmail;
            // Two of the option labels are resource strings with the product name filled into
            // their placeholder. The operating-system label takes no argument.
            var productModel = SoftwareInfo.getInstence();
            var productName = productModel.ProductName;
            CbRunningContent = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_RunningInfo"), productName);
            CbSystemContent = LanguageResManager.GetResourceValue("SendEmail_CheckBox_OperationSystem");
            CbDeviceContent = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), productName);
            // Runs last because it reads _mainwindowvm and adds to _devicesPanel, both assigned
            // just above.
            CreateDeviesList();
        }
        #endregion

        #region 测试 发邮件接口
        /// <summary>
        /// Win32 shell call used after a failed native send to open a mailto link and the zip's
        /// folder. A show command of 1 asks for a normal window.
        /// </summary>
        [DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);
        /// <summary>
        /// Native export taking recipient, subject, body text and an attachment path. GetSendInfo
        /// treats false as "not sent" and switches to the mail-client path. The DLL is loaded on
        /// first call, so a missing DLL surfaces then as an exception inside the mailing thread.
        /// </summary>
        [DllImport("SendMail.dll", CallingConvention = CallingConvention.Cdecl)]
        extern public static bool SendMail(string address, string subject, string head, string attach);
        #endregion

        #region 字段
        /// <summary>
        /// Both text sections start selected, so an untouched dialog gathers software and system
        /// information.
        /// </summary>
        private bool _isSendLogFile = true;
        private bool _isSendSystemInfo = true;
        private bool _isEnabledDevicesList = false;
        /// <summary>
        /// 连接情况填写框内容
        /// </summary>
        private StackPanel _devicesPanel = null;

        /// <summary>
        /// Window handle passed to ShellExecute as the owner of any window or message the shell
        /// raises.
        /// </summary>
        private IntPtr _windowIntPtr = IntPtr.Zero;
        private MainWindowViewModel _mainwindowvm = null;
        private SendEmailInfo _sendEmailInfo = null;
        /// <summary>
        /// Shared report text. The software, system and device sections append to it in call order,
        /// and WriteInFile saves it as writeFile.txt. It is cleared at the start of each send.
        /// </summary>
        StringBuilder fileBuilder = new StringBuilder();
        /// <summary>
        /// Folder holding logfile.zip. CreateFileAndCopyToFolder sets it, and the mailing thread
        /// reads it to build the attachment path and the folder to open.
        /// </summary>
        private string _zipFileOutPut = "";
        /// <summary>
        /// Full path of the last zip written by CreateFileAndCopyToFolder.
        /// </summary>
        public string ZipPath = "";
        /// <summary>
        /// Staged files recorded by WriteInFile and GetLogFile. A non-empty list is what lets
        /// CreateFileAndCopyToFolder build the zip. The archive content itself comes from listing
        /// the staging folder, not from this list.
        /// </summary>
        List<string> ZipList = new List<string>();
        /// <summary>
        /// Set true when the zip could not be produced. GetSendInfo then neither sends nor opens
        /// the fallback.
        /// </summary>
        bool IsCancel = false;
        /// <summary>
        /// Maps backup category names, as given by DBFileBackUp.BackUpFileEnum member ToString, to
        /// the device file names to copy. ReadDBToFolder reloads it for each device.
        /// </summary>
        Dictionary<string, List<string>> BDFileDictionary = null;
        SendEmailWindow _sendEmailWindow = null;
        #endregion

        #region 属性
        /// <summary>
        /// 发送应用日志文件
        /// </summary>
        public bool IsSendLogFile
        {
            get { return _isSendLogFile; }
            set
            {
                _isSendLogFile = value;
                this.OnPropertyChanged("IsSendLogFile");
            }
        }
        /// <summary>
        /// 发送系统信息
        /// </summary>
        public bool IsSendSystemInfo
        {
            get { return _isSendSystemInfo; }
            set
            {
                _isSendSystemInfo = value;
                this.OnPropertyChanged("IsSendSystemInfo");
            }
        }

        /// <summary>
        /// 发送设备信息
        /// </summary>
        public bool IsEnabledDevicesList
        {
            get { return _isEnabledDevicesList; }
            set
            {
                _isEnabledDevicesList = value;
                this.OnPropertyChanged("IsEnabledDevicesList");
            }
        }
        /// <summary>
        /// Plain property without change notification. It is set and read only from code here.
        /// </summary>
        public string ZipFileOutPut
        {
            get { return _zipFileOutPut; }
            set { _zipFileOutPut = value; }
        }

        /// <summary>
        /// Label texts for the three option check boxes, filled in by the constructor.
        /// </summary>
        private string _cbRunningContent = "";
        private string _cbSystemContent = "";
        private string _cbDeviceContent = "";
        public string CbRunningContent
        {
            get { return _cbRunningContent; }
            set
            {
                _cbRunningContent = value;
                this.OnPropertyChanged("CbRunningContent");
            }
        }
        public string CbSystemContent
        {
            get { return _cbSystemContent; }
            set
            {
                _cbSystemContent = value;
                this.OnPropertyChanged("CbSystemContent");
            }
        }
        public string CbDeviceContent
        {
            get { return _cbDeviceContent; }
            set
            {
                _cbDeviceContent = value;
                this.OnPropertyChanged("CbDeviceContent");
            }
        }
        #endregion

        #region 命令实现
        private ICommand _sendEmailCommand;
        /// <summary>
        /// Each read returns a new RelayCommand bound to SendEmailToCalrivio. Gathering and zipping
        /// therefore run on the calling UI thread, and only the mailing step moves to a worker
        /// thread.
        /// </summary>
        public ICommand SendEmailCommand
        {
            get
            {
                return new RelayCommand(param => this.SendEmailToCalrivio());
            }
            set { _sendEmailCommand = value; }
        }
        /// <summary>
        /// 创建设备选择列表
        /// </summary>
        private void CreateDeviesList()
        {
            // Only the first key in the main window's device list gets a check box. An empty list
            // leaves the panel with none, so CheckDevices returns false.
            string deviceKey = _mainwindowvm.IpodList.Count > 0 ? _mainwindowvm.IpodList[0] : "";
            if (!string.IsNullOrEmpty(deviceKey))
            {
                IPod ipod = CIPodManager.getInstence().GetCIPodByKey(deviceKey);
                if (ipod != null)
                {
                    CheckBox checkBox = new CheckBox();
                    checkBox.Margin = new Thickness(15, 10, 5, 0);
                    checkBox.Content = string.Format(LanguageResManager.GetResourceValue("SendEmail_CheckBox_DeviceSystem"), ipod.DeviceInfo.DeviceName);
                    checkBox.IsChecked = true;
                    // The device key travels in Tag. GetDeviceInfo uses it at send time to look
                    // the device up again through CIPodManager.
                    checkBox.Tag = deviceKey;
                    _devicesPanel.Children.Add(checkBox);
                }
            }
        }
        /// <summary>
        /// 发送E_mail到iMobie
        /// </summary>
        private void SendEmailToCalrivio()
        {
            // Resets per-send state. Report text from an earlier send is dropped, and IsCancel is
            // cleared before GetSendInfo recomputes it.
            if (fileBuilder != null) fileBuilder.Clear();
            IsCancel = false;
            GetSendInfo();
        }
        private void GetSendInfo()
        {
            // Software and library-version lines are gathered only when logs are requested. An
            // exception here is swallowed, keeping whatever lines were appended before it.
            if (IsSendLogFile)
            {
                try
                {
                    #region 获得应用程序信息
                    GetSoftWareInfo();
                    GetiTunesLibInfo();
                    #endregion
                }
                catch (Exception ex)
                {

                }
            }
            // The system section reads Windows registry values, the address width and free space
            // per drive, and each method catches its own errors.
            if (IsSendSystemInfo)
            {
                #region 获取系统信息
                GetWindowInfo();
                GetDriveLetterFreeSpace();
                #endregion
            }
            // At least one source must be chosen: logs, system info, or a checked device box.
            // Staging runs after the text sections so the written report contains them. With
            // nothing chosen, the else branch below shows a prompt instead.
            if (IsSendLogFile || IsSendSystemInfo || CheckDevices())
                CreateFileAndCopyToFolder();
            // Same test again, guarding the send. When nothing was chosen, no files were staged
            // above either.
            if (IsSendLogFile || IsSendSystemInfo || CheckDevices())
            {
                // IsCancel is true when the zip could not be made, and then neither the native
                // send nor the fallback runs.
                if (!IsCancel)
                {
                    try
                    {
                        SoftwareInfo model = SoftwareInfo.getInstence();
                        string appVersion = model.ProgramBaseInfo.AppVersion;
                        // Example: AppName "Photo Tool" with AppVersion "2.1" gives the subject
                        // "Photo Tool LogFile [2.1]".
                        string subject = model.ProgramBaseInfo.AppName + " LogFile [" + appVersion+"]";//邮件主题
                        // Relies on ZipFileOutPut pointing at the folder CreateFileAndCopyToFolder
                        // wrote logfile.zip into.
                        string pathzip = Path.Combine(ZipFileOutPut, "logfile.zip");
                        // The resource text takes a line break as its placeholder, so the body can
                        // span lines.
                        string bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Success_body"), "\r\n");
                        // The mail is sent on a separate thread so the dialog stays responsive
                        // while the native SendMail call runs. The catch below covers only
                        // preparing and starting this thread; a failure inside the thread body,
                        // such as a missing SendMail.dll, is caught there and shows the same
                        // message on the dialog's thread.
                        Thread workThread = new Thread(() =>
                        {
                            try
                            {
                                // True means the native call reported success and nothing more is
                                // done. False switches to the manual path below.
                                if (SendMail("logfile@vendor.example", subject, bodyContent, pathzip))
                                { }
                                else
                                {
                                    // The failure text replaces the success text in the captured
                                    // bodyContent variable before the link is built.
                                    bodyContent = string.Format(LanguageResManager.GetResourceValue("SupportWindow_SendEmail_Fail_body"), "\r\n");
                                    // Subject and body are percent-escaped so spaces and line
                                    // breaks survive inside the mailto URL. The zip path goes in
                                    // the shell parameter string, and the default mail handler
                                    // decides what to do with it.
                                    String mailtoUrl = "mailto:logfile@vendor.example?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(bodyContent);
                                    ShellExecute(_windowIntPtr, "open", mailtoUrl, pathzip, null, 1);

                                    // Opens the zip's folder so the archive can be found and
                                    // attached by hand.
                                    if (!string.IsNullOrEmpty(ZipFileOutPut))
                                        ShellExecute(_windowIntPtr, "open", ZipFileOutPut, null, null, 1);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                                // Message dialogs are WPF windows tied to the UI thread, so the
                                // error is marshalled there with Dispatcher.Invoke. This blocks
                                // the worker until the dialog is closed.
                                Application.Current.Dispatcher.Invoke(new Action(() => ShowDialogMessage(LanguageResManager.GetResourceValue("Message_About_NoEmail"))));
                            }
                        });
                        workThread.Start();
                    }
                    catch (Exception ex)
                    {
                        // Reached only if preparing the subject, body or thread, or starting the
                        // thread, throws.
                        string TipsText_NutEmail = LanguageResManager.GetResourceValue("Message_About_NoEmail");
                        ShowDialogMessage(TipsText_NutEmail);
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                    }
                }
            }
            else
            {
                // Shown when no log, system or device option is selected.
                ShowDialogMessage(LanguageResManager.GetResourceValue("SupportWindow_LeastItem"));
            }
        }
        /// <summary>
        /// 显示提示信息
        /// </summary>
        /// <param name="TipsText"></param>
        void ShowDialogMessage(string TipsText)
        {
            // Builds a one-button modal message dialog. ShowDialog blocks the calling thread until
            // the user closes it.
            MessageViewModel msgVm = new MessageViewModel(TipsText, ButtonType.Ok);
            msgVm.MinBtnVisibility = Visibility.Hidden;

            MessageView dialogView = new MessageView();
            // Owning the send window keeps the message above it. Without that window the dialog
            // has no owner.
            if (_sendEmailWindow != null)
            {
                dialogView.Owner = _sendEmailWindow;
            }
            dialogView.DataContext = msgVm;
            dialogView.ShowDialog();
        }
        /// <summary>
        /// Returns true when the devices panel holds at least one checked CheckBox. Other child
        /// elements are ignored, and a null panel counts as none.
        /// </summary>
        private bool CheckDevices()
        {
            List<CheckBox> CheckBoxList = new List<CheckBox>();
            if (_devicesPanel != null)
            {
                UIElementCollection uiElementList = _devicesPanel.Children;
                if (uiElementList != null && uiElementList.Count > 0)
                {
                    CheckBox checkBox = null;
                    foreach (object item in uiElementList)
                    {
                        if (item is CheckBox)
                        {
                            checkBox = item as CheckBox;
                            if (checkBox.IsChecked.Value)
                            {
                                CheckBoxList.Add(checkBox);
                            }
                        }
                    }
                }
                if (CheckBoxList != null && CheckBoxList.Count > 0)
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        #endregion

        #region 获得信息存储到文件
        /// <summary>
        /// 创建文件并复制到文件夹内
        /// </summary>
        private void CreateFileAndCopyToFolder()
        {
            // Staging goes into ErrorLog\LogFile under roaming app data. An empty ErrorLog path
            // means no staging, no zip and no change to IsCancel.
            string FolderPath = getErrorLogPath();
            string LogFolderPath = "";
            if (!string.IsNullOrEmpty(FolderPath))
            {
                LogFolderPath = Path.Combine(FolderPath, "LogFile");
                // Starts from an empty staging folder so files from an earlier send are not zipped
                // again.
                CreateFolder(LogFolderPath);
                // The device section is appended here, before WriteInFile saves the report, so it
                // lands in writeFile.txt with the earlier sections. Device files are copied into
                // per-device subfolders of staging.
                GetDeviceInfo(LogFolderPath);
                string writePath = Path.Combine(LogFolderPath, "writeFile.txt");
                WriteInFile(writePath);
                // App logs are copied only when logs were requested.
                if (IsSendLogFile)
                    GetLogFile(LogFolderPath);
                try
                {
                    // The zip is made only when at least one file has been recorded in ZipList.
                    if (ZipList != null && ZipList.Count > 0)
                    {
                        // The archive goes to TEMP\calriVio\LogFile, outside the staging folder, so
                        // staging can be deleted once the zip is written.
                        ZipFileOutPut = GetTempFolderPath();
                        if (!string.IsNullOrEmpty(ZipFileOutPut))
                        {
                            string OutTempFolderPath = Path.Combine(ZipFileOutPut, "LogFile");
                            if (!Directory.Exists(OutTempFolderPath))
                            {
                                Directory.CreateDirectory(OutTempFolderPath);
                            }
                            ZipFileOutPut = OutTempFolderPath;
                            string OutZipFile = Path.Combine(OutTempFolderPath, "logfile.zip");
                            // A leftover logfile.zip from an earlier send is removed so the new
                            // archive replaces it.
                            if (File.Exists(OutZipFile))
                            {
                                File.Delete(OutZipFile);
                            }
                            // The archive is built from the staging folder listing as
                            // ZipClass.GetFiles returns it, with compression argument 6.
                            string[] LogfileList = ZipClass.GetFiles(LogFolderPath);
                            ZipClass.MakeZipFile(LogfileList, OutZipFile, 6, null, null);
                            ZipPath = OutZipFile;
                            // Success clears IsCancel. An empty temp path, or any exception while
                            // zipping, sets it and stops the send in GetSendInfo.
                            IsCancel = false;
                        }
                        else
                        {
                            IsCancel = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    IsCancel = true;
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
                }
                #region 将文件从临时文件夹中删除
                // Removes the staging copy once the zip exists elsewhere. Errors are ignored, so a
                // locked file can leave the folder behind; the next CreateFolder call empties it
                // anyway.
                try
                {
                    string[] filePath = Directory.GetFiles(LogFolderPath);
                    string[] folders = Directory.GetDirectories(LogFolderPath);
                    CleanFiles(filePath);
                    CleanFolder(folders);
                    if (Directory.Exists(LogFolderPath))
                    {
                        Directory.Delete(LogFolderPath);
                    }
               }
                catch (Exception ex)
                { 
                }
                #endregion
            }
        }
        private string GetTempFolderPath()
        {
            // Reads the TEMP environment variable and makes sure an app-specific subfolder exists
            // under it. If TEMP is unset, the Hashtable indexer gives null and ToString throws;
            // the zipping catch turns that into IsCancel = true.
            string rootFilePath = Environment.GetEnvironmentVariables()["TEMP"].ToString();
            string rootFilePath_calriVio = Path.Combine(rootFilePath, "calriVio");
            if (!string.IsNullOrEmpty(rootFilePath_calriVio))
            {
                if (!Directory.Exists(rootFilePath_calriVio))
                {
                    Directory.CreateDirectory(rootFilePath_calriVio);
                }
                return rootFilePath_calriVio;
            }
            return "";
        }
        /// <summary>
        /// 清除文件
        /// </summary>
        /// <param name="files"></param>
        private void CleanFiles(string[] files)
        {
            // Deletes each listed file that still exists. A null or empty array does nothing, and
            // a locked or read-only file throws to the caller.
            if (files != null && files.Length > 0)
            {
                foreach (var file in files)
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }
                }
            }
        }
        /// <summary>
        /// 清除临时文件夹
        /// </summary>
        /// <param name="folders"></param>
        private void CleanFolder(string[] folders)
        {
            // Works depth-first: each folder's files and subfolders are removed before the folder
            // itself. This is needed because Directory.Delete without the recursive flag only
            // removes an empty directory.
            if (folders != null && folders.Length > 0)
            {
                foreach (var folder in folders)
                {
                    string[] filePath = Directory.GetFiles(folder);
                    string[] subfolders = Directory.GetDirectories(folder);
                    if (filePath != null && filePath.Length > 0)
                    {
                        CleanFiles(filePath);
                    }
                    if (subfolders != null && subfolders.Length > 0)
                    {
                        CleanFolder(subfolders);
                    }
                    // The folder is empty by now. Anything left inside would make this throw
                    // IOException.
                    Directory.Delete(folder);
                }
            }
        }
        #region System
        /// <summary>
        /// 获得系统信息
        /// </summary>
        private void GetWindowInfo()
        {
            try
            {
                // Reads version values from the Windows NT CurrentVersion key, and a missing value
                // appends as empty text. If the key is missing, target is null, so only the header
                // gets written before the error is logged.
                RegistryKey target = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion");
                fileBuilder.Append("--------------------------------------System Info--------------------------------------\r\n");
                fileBuilder.Append("System Name：" + target.GetValue("ProductName") + "\r\n");
                fileBuilder.Append("System Version：" + target.GetValue("CurrentVersion") + "   " + target.GetValue("CurrentBuildNumber") + "\r\n");
                fileBuilder.Append("System Path：" + target.GetValue("SystemRoot") + "\r\n");
                fileBuilder.Append("System User：" + target.GetValue("RegisteredOwner") + "\r\n");
                // Appends the AddressWidth value, for example "Windows 64". If the WMI query fails
                // it appends "Windows " with nothing after it.
                fileBuilder.Append("Windows "+Distinguish64or32System()+"\r\n");
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }

        }
        /// <summary>
        /// 32位和64位查询
        /// </summary>
        /// <returns></returns>
        public string Distinguish64or32System()
        {
            try
            {
                String addressWidth = string.Empty;

                // Queries WMI on the local machine for the AddressWidth of each processor.
                ConnectionOptions conn = new ConnectionOptions();
                ManagementScope ms = new ManagementScope("\\\\localhost", conn);
                ObjectQuery oq = new ObjectQuery("select AddressWidth from Win32_Processor");

                ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(ms, oq);
                
                ManagementObjectCollection moCollection = moSearcher.Get();
                // With several processors, the last one's value is kept. No processors leaves an
                // empty string.
                foreach (ManagementObject mo in moCollection)
                {
                    addressWidth = (mo["AddressWidth"]).ToString();
                }
                return addressWidth;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return string.Empty;
            }
        }
        /// <summary>
        /// 获得分区剩余空间
        /// </summary>
        private void GetDriveLetterFreeSpace()
        {
            // An IOException ends the listing at that drive without a log entry;
            // AvailableFreeSpace raises one for a drive that is not ready. Other errors are
            // logged.
            try
            {
                DriveInfo[] driveList = DriveInfo.GetDrives();
                if (driveList != null)
                {
                    fileBuilder.Append("--------------------------------------User DriveLetter--------------------------------------\r\n");
                    foreach (DriveInfo item in driveList)
                    {
                        // DriveInfo's string form is the drive name, giving lines such as "C:\
                        // FreeSpace:" followed by the formatted size.
                        fileBuilder.Append(item + " FreeSpace:" + SyncPhotoUI.Utilities.CommonTools.GetFileSizeString(item.AvailableFreeSpace, 2) + "\r\n");
                    }
                }
            }
            catch (IOException) { }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        #endregion

        #region SoftWare
        /// <summary>
        /// 软件相关信息
        /// </summary>
        private void GetSoftWareInfo()
        {
            // Software section: name, version, release time, install folder and registration flag
            // from the SoftwareInfo singleton, plus one optional line from a config file.
            fileBuilder.Append("--------------------------------------SoftWare Info--------------------------------------\r\n");
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            fileBuilder.Append("Product Name:" + (softInfo.ProgramBaseInfo.AppName).ToString() + "\r\n");
            fileBuilder.Append("Product Version:" + softInfo.ProgramBaseInfo.AppVersion + "\r\n");
            fileBuilder.Append("Release Time:" + softInfo.ReleaseTime + "\r\n");
            fileBuilder.Append("Install Path:" + AppDomain.CurrentDomain.BaseDirectory + "\r\n");
            fileBuilder.Append("IsRegister:" + softInfo.IsRegister + "\r\n");
            // Only the first non-empty line of SendConfig.txt, in a config folder under roaming
            // app data, is added. A missing or empty file adds nothing.
            string DataInfoPath = Path.Combine(GetRoamingCatalogue(), "calriVioConfig\\SendConfig.txt");
            if (File.Exists(DataInfoPath))
            {
                List<string> strList = GetConfigInfo(DataInfoPath);
                if (strList != null && strList.Count > 0)
                {
                    fileBuilder.Append(strList[0] + "\r\n");
                }
            }
        }
        /// <summary>
        /// itunes版本信息
        /// </summary>
        private void GetiTunesLibInfo()
        {
            // Adds the media library version string held by SoftwareInfo. It runs after
            // GetSoftWareInfo in the same try block, so it is skipped if that method throws.
            SoftwareInfo softInfo = SoftwareInfo.getInstence();
            fileBuilder.Append("iTunes Version:" + softInfo.SystemiTunesVersion + "\r\n");
        }
        #endregion

        #region Device Info
        /// <summary>
        /// Ipod信息
        /// </summary>
        /// <param name="FolderPath"></param>
        private void GetDeviceInfo(string FolderPath)
        {
            
            try
            {
                // The header is written even when no box is checked. Each checked device then gets
                // its identity lines and a folder of copied database files.
                fileBuilder.Append("--------------------------------------Devices Info--------------------------------------\r\n");
                List<CheckBox> CheckBoxList = new List<CheckBox>();
                UIElementCollection elementList = _devicesPanel.Children;
                if (elementList != null && elementList.Count > 0)
                {
                    foreach (object item in elementList)
                    {
                        if (item is CheckBox)
                        {
                            CheckBox checkItem = item as CheckBox;
                            if (checkItem.IsChecked.Value)
                            {
                                CheckBoxList.Add(checkItem);
                            }
                        }
                    }
                }
                if (CheckBoxList != null && CheckBoxList.Count() > 0)
                {
                    foreach (CheckBox box in CheckBoxList)
                    {
                        // Tag holds the key stored by CreateDeviesList. A device that can no
                        // longer be found adds only the blank line below.
                        IPod ipod = CIPodManager.getInstence().GetCIPodByKey(box.Tag.ToString());
                        if (ipod != null)
                        {
                            fileBuilder.Append("Device Name:" + ipod.DeviceInfo.DeviceName);
                            fileBuilder.Append("\r\n");
                            fileBuilder.Append("SerialNumber:" + ipod.DeviceInfo.SerialNumber);
                            fileBuilder.Append("\r\n");
                            fileBuilder.Append("SerialNumberForHashing:" + ipod.DeviceInfo.SerialNumberForHashing);
                            fileBuilder.Append("\r\n");
                            fileBuilder.Append("Family:" + ipod.DeviceInfo.Family);
                            fileBuilder.Append("\r\n");
                            // The version and air-sync lines are written only for devices flagged
                            // IsIosDevice.
                            if (ipod.DeviceInfo.IsIosDevice)
                            {
                                fileBuilder.Append("Ios Version:" + ipod.DeviceInfo.Version);
                                fileBuilder.Append("\r\n");
                                fileBuilder.Append("AirSync:" + ipod.DeviceInfo.IsAirSync);
                                fileBuilder.Append("\r\n");
                            }
                            // No line break follows this value directly. The one appended after
                            // the if block ends the device block.
                            fileBuilder.Append("Jailbreaked:" + ipod.IsJailbreaked);
                            // The copies run inside this method's try, so an exception from a
                            // reader without its own catch skips the remaining devices.
                            ReadDBToFolder(ipod, ipod.DeviceInfo.DeviceName, FolderPath);
                        }
                        fileBuilder.Append("\r\n");
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        #endregion
        #region 读写数据库文件
        /// <summary>
        /// 读数据库文件并复制到相应文件夹
        /// </summary>
        private void ReadDBToFolder(IPod ipod, string DeviceName, string dPath)
        {
            // The device name is used as the folder name, with characters invalid in file names
            // (separators included) replaced by '_'.
            string FolderPath = Path.Combine(dPath, string.Join("_", DeviceName.Split(Path.GetInvalidFileNameChars())));
                #region
            // Makes sure the per-device folder exists and has no files from an earlier run.
            // Subfolders there are left alone, but CreateFolder has already emptied the staging
            // root.
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            else
            {
                string[] filePath = Directory.GetFiles(FolderPath);
                if (filePath != null && filePath.Length > 0)
                {
                    foreach (var file in filePath)
                    {
                        if (File.Exists(file))
                        {
                            File.Delete(file);
                        }
                    }
                }
            }
            #endregion
            // Reloaded from DBFileBackUp for every device.
            BDFileDictionary = DBFileBackUp.getInstence().CreateFileNameDirectory();
            // The first three readers catch and log their own errors. The last three do not, so
            // their failures end the device loop in GetDeviceInfo.
            ReadiTunesCDBFile(ipod, FolderPath);
            ReadIOS5SqliteDB(ipod, FolderPath);
            ReadiTunesSD(ipod, FolderPath);
            ReadSqliteDB(ipod, FolderPath);
            ReadSyncPhotoPlist(ipod, FolderPath);
            ReadPhotoDB(ipod, FolderPath);
        }
        /// <summary>
        /// 获得iTunes_Control文件夹下的信息
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadiTunesCDBFile(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // Looks up the file list for this category. A missing category throws
                // KeyNotFoundException, which is logged and skips only this category.
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunes_Control_File.ToString()];
                // The device's media folder is found by joining DriveLetter with ITunesFolderPath.
                // Nothing is copied when that folder is absent.
                string fileFolderPath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// 获得数据库文件ios5之前版本的
        /// Photos文件
        /// </summary>
        /// <param name="ipod"></param>
        /// <param name="DirectoryFolderPath"></param>
        private void ReadIOS5SqliteDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                // Same lookup and copy pattern, for the ITunesLibrary category.
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.ITunesLibrary.ToString()];
                string fileFolderPath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// Same lookup and copy pattern, for the ArtworkDB category.
        /// </summary>
        private void ReadArtworkDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.ArtworkDB.ToString()];
                string fileFolderPath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// Same lookup and copy pattern, for the iTunesDB category.
        /// </summary>
        private void ReadiTunesDB(IPod ipod, string DirectoryFolderPath)
        {
            try
            {
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesDB.ToString()];
                string fileFolderPath = Path.Combine(ipod.FileSystem.DriveLetter, ipod.FileSystem.ITunesFolderPath);
                if (ipod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, ipod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }

        /// <summary>
        /// Same lookup and copy pattern, for the Ringtone category.
        /// </summary>
        private void ReadRingtone(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.Ringtone.ToString()];
                string fileFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }

        }

        /// <summary>
        /// Same lookup and copy pattern, for the iTunesSD category.
        /// </summary>
        private void ReadiTunesSD(IPod iPod, string DirectoryFolderPath)
        {
            try
            {
                List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.iTunesSD.ToString()];
                string fileFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
                if (iPod.FileSystem.DirectoryExists(fileFolderPath))
                {
                    CopyFileToPcFolder(fileNameList, fileFolderPath, DirectoryFolderPath, iPod);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }

        }

        /// <summary>
        /// Copies the Sqlite_Music_DB category files from a library subfolder of the media folder
        /// into a matching local subfolder. It has no catch, so a missing category or device error
        /// propagates to GetDeviceInfo.
        /// </summary>
        private void ReadSqliteDB(IPod iPod, string DirectoryFolderPath)
        {
            List<string> fileNameList = BDFileDictionary[DBFileBackUp.BackUpFileEnum.Sqlite_Music_DB.ToString()];
            string fileFolderPath = Path.Combine(iPod.FileSystem.DriveLetter, iPod.FileSystem.ITunesFolderPath);
            if (iPod.FileSystem.DirectoryExists(fileFolderPath))
            {
                // Both the device subfolder and its local copy use the same fixed name, and the
                // local one is created only when the device has it.
                string fileFolderSqlitePath = Path.Combine(fileFolderPath, "iTunes Library.itlp");
                if (iPod.FileSystem.DirectoryExists(fileFolderSqlitePath))
                {
                    string DBFolderPath = Path.Combine(DirectoryFolderPath, "iTunes Library.itlp");
                    if (!Directory.Exists(DBFolderPath))
                    {
                        Directory.CreateDirectory(DBFolderPath);
                    }
                    CopyFileToPcFolder(fileNameList, fileFolderSqlitePath, DBFolderPath, iPod);
                }
            }
        }
        private void ReadSyncPhotoPlist(IPod iPod, string DirectoryFolderPath)
        {
            // Fixed device path. The file is saved locally under the shorter name
            // PhotoLibrary.plist.
            string filePath = "/Photos/Sync/PhotoLibrary.plist.lastsynced";
            if (iPod.FileSystem.FileExists(filePath))
            {
                string DBFolderPath = Path.Combine(DirectoryFolderPath, "PhotoLibrary.plist");
                iPod.FileSystem.CopyFileFromDevice(filePath, DBFolderPath);
            }
        }
        private void ReadPhotoDB(IPod iPod, string DirectoryFolderPath)
        {
            // Copies the photo database along with its -shm and -wal companions when present. In
            // SQLite write-ahead-log mode, recent changes can sit in the -wal file, so the main
            // file alone may lack them.
            string photoDBPath = "/PhotoData/Photos.sqlite";
            if (iPod.FileSystem.FileExists(photoDBPath))
            {
                string DBFolderPath = Path.Combine(DirectoryFolderPath, "Photos.sqlite");
                iPod.FileSystem.CopyFileFromDevice(photoDBPath, DBFolderPath);
            }
            // Each companion is checked on its own, so any of the three can be missing without
            // stopping the others.
            string photoDBPath_shm = "/PhotoData/Photos.sqlite-shm";
            if (iPod.FileSystem.FileExists(photoDBPath_shm))
            {
                string DBFolderPath = Path.Combine(DirectoryFolderPath, "Photos.sqlite-shm");
                iPod.FileSystem.CopyFileFromDevice(photoDBPath_shm, DBFolderPath);
            }
            string photoDBPath_wal = "/PhotoData/Photos.sqlite-wal";
            if (iPod.FileSystem.FileExists(photoDBPath_wal))
            {
                string DBFolderPath = Path.Combine(DirectoryFolderPath, "Photos.sqlite-wal");
                iPod.FileSystem.CopyFileFromDevice(photoDBPath_wal, DBFolderPath);
            }
        }
        /// <summary>
        /// Iphone中文件复制到PC
        /// </summary>
        /// <param name="fileNameList"></param>
        /// <param name="folderPath"></param>
        /// <param name="PcFolderPath"></param>
        /// <param name="iPod"></param>
        private void CopyFileToPcFolder(List<string> fileNameList, string folderPath, string PcFolderPath, IPod  iPod)
        {
            // Copies each named file from a device folder to the same name under the PC folder.
            // The first error ends the loop and is logged, so later names are not copied.
            try
            {
                string fileDevicePath = "";
                string fileDevicePathTarget = "";
                foreach (string item in fileNameList)
                {
                    fileDevicePath = Path.Combine(folderPath, item);
                    fileDevicePathTarget = Path.Combine(PcFolderPath, item);
                    // Missing files and zero-length files are skipped rather than copied as empty
                    // files.
                    if (iPod.FileSystem.FileExists(fileDevicePath) && iPod.FileSystem.GetFileLength(fileDevicePath) > 0)
                    {
                        iPod.FileSystem.CopyFileFromDevice(fileDevicePath, fileDevicePathTarget);
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        #endregion

        #region 获得日志文件并复制到文件夹
        /// <summary>
        /// 获得日志文件
        /// </summary>
        /// <param name="FolderPath"></param>
        private void GetLogFile(string FolderPath)
        {
            try
            {
                    #region log_system文件
                // Copies the two app logs from the ErrorLog folder into staging, overwriting
                // copies already there, and records each copied file in ZipList. A copy failure is
                // logged and skips the rest.
                string log_system = Path.Combine(getErrorLogPath(),"log_system.log");
                string log_system_write = Path.Combine(FolderPath, "log_system.log");
                if (File.Exists(log_system))
                {
                    File.Copy(log_system,log_system_write,true);
                    ZipList.Add(log_system_write);
                }
                #endregion

                #region imobiledevice
                string libimobiledevice_log = Path.Combine(getErrorLogPath(), "imobiledevice.log");
                string libimobiledevice_log_Write = Path.Combine(FolderPath, "imobiledevice.log");
                if (File.Exists(libimobiledevice_log))
                {
                    File.Copy(libimobiledevice_log, libimobiledevice_log_Write, true);
                    ZipList.Add(libimobiledevice_log_Write);
                }
                #endregion
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// Returns ZipList as an array, or null when the list is empty.
        /// </summary>
        private string[] CreateZipArray()
        {
            string[] FileArray = null;
            if (ZipList != null && ZipList.Count > 0)
            {
                FileArray = ZipList.ToArray();
            }
            return FileArray;
        }

        /// <summary>
        /// 获得错误日志存放路径
        /// </summary>
        /// <returns></returns>
        private string getErrorLogPath()
        {
            // Returns ErrorLog under roaming app data, or "" when the base path is empty or the
            // lookup throws. Callers treat "" as no staging.
            string rootPath = "";
            try
            {
                rootPath = GetRoamingCatalogue();
                if (!string.IsNullOrEmpty(rootPath))
                {
                    rootPath = Path.Combine(rootPath, "ErrorLog");
                }
            }
            catch (Exception)
            {
                rootPath = "";
            }
            return rootPath;
        }
        /// <summary>
        /// 获得漫游路径
        /// </summary>
        /// <returns></returns>
        private string GetRoamingCatalogue()
        {
            return ToolsHelper.Tool.CommonTools.GetAPPDATAPath();
        }

        /// <summary>
        /// Creates the folder, or empties an existing one of its files and subfolders. The final
        /// CreateDirectory does nothing for a folder that still exists.
        /// </summary>
        private void CreateFolder(string FolderPath)
        {
            if (!Directory.Exists(FolderPath))
            {
                Directory.CreateDirectory(FolderPath);
            }
            else
            {
                string[] PathFiles = Directory.GetFiles(FolderPath);
                string[] PathFolder = Directory.GetDirectories(FolderPath);
                CleanFiles(PathFiles);
                CleanFolder(PathFolder);
                Directory.CreateDirectory(FolderPath);
            }
        }
        /// <summary>
        /// 写文件并存入文件夹
        /// </summary>
        /// <param name="writePath"></param>
        private void WriteInFile(string writePath)
        {
            try
            {
                // Rewrites the report file from scratch with the gathered text plus a trailing
                // line break, then records it for zipping. Any IO error is logged and the file is
                // not recorded.
                if (fileBuilder != null && !string.IsNullOrEmpty(writePath))
                {
                    if (File.Exists(writePath))
                    {
                        File.Delete(writePath);
                    }
                    string report = fileBuilder.ToString();
                    StreamWriter file = new StreamWriter(writePath, false);
                    file.WriteLine(report);
                    file.Close();
                    ZipList.Add(writePath);
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.ERROR);
            }
        }
        /// <summary>
        /// 获得配置文件的信息
        /// </summary>
        /// <param name="configPath"></param>
        /// <returns></returns>
        private List<string> GetConfigInfo(string configPath)
        {
            // Returns the non-empty lines of the file in order. A missing file or read error gives
            // an empty list, never null; lines read before an error are kept.
            List<string> fileinfo = new List<string>();
            try
            {
                if (File.Exists(configPath))
                {
                    StreamReader file = new StreamReader(configPath);
                    string line = "";
                    // The loop stops once ReadLine returns null at end of file, and blank lines
                    // are dropped.
                    while (line != null)
                    {
                        line = file.ReadLine();
                        if (line != null && !line.Equals(""))
                            fileinfo.Add(line);
                    }
                    file.Close();
                }
            }
            catch (Exception)
            {
            }
            return fileinfo;
        }
        #endregion
        #endregion
    }
}
