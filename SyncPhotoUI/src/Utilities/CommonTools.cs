/*
 * Static helpers shared across the UI: byte-size formatting, modal message and Yes/No dialogs
 * built from MessageViewModel and MessageView (owned by the main window when one exists), and
 * picture-file discovery under folders. GetImportPhotoPath chains an option dialog, a file or
 * folder picker and a preview dialog into a dictionary of album names to file paths. Registration
 * helpers pass a key to the native Activate or Verify export and marshal the returned pointer into
 * a KeyState. Activation on a valid key splits it into two INI values under the app-name section
 * of a config file in the roaming folder, and VerifySoftwareRegister reads them back and rejoins
 * them. The static NewAlbumName and ImportOptionType fields are set as a side effect of
 * GetImportPhotoPath for other code to read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyncPhotoUI.ViewModel.Dialog;
using System.Windows;
using SyncPhotoUI.View.Dialog;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Diagnostics;
using Microsoft.Win32;
using System.Windows.Forms;
using Path = System.IO.Path;
using ToolsHelper.SysLog;
using System.Windows.Controls.Primitives;
using SyncPhotoUI.ViewModel.Window;
using SyncPhotoUI.View.Windows;
using SyncPhotoUI.View.Window;
using System.Windows.Controls;
using ToolsHelper.RegisterInfo;
using ToolsHelper.WindowAPI;


namespace SyncPhotoUI.Utilities
{
    public static class CommonTools
    {
        // 验证注册码
        [DllImport("iActivate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr Activate(string registerKey, char id1, char id2);

        /// <summary>
        /// Same native signature as Activate; VerifySoftwareRegister uses it on the stored key,
        /// while CheckRegKey and RegisterActivateSoftware call Activate. Each caller reads the
        /// returned pointer as a KeyState.
        /// </summary>
        [DllImport("iActivate.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr Verify(string registerKey, char id1, char id2);

        //功能：使用外部程序打开指定文件
        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        public static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        /// <summary>
        /// 得到适合的文件大小值
        /// </summary>
        /// <param name="fileSizeBytes">文件大小</param>
        /// <param name="decimalPoints">小数位数</param>
        /// <returns></returns>
        public static string GetFileSizeString(long fileSizeBytes, int decimalPoints)
        {
            string value = "";
            // A size of zero returns a bare "0" with no unit, unlike every other size.
            if (fileSizeBytes != 0)
            {
                // For decimalPoints 2 this builds "{0:F2}", so the number always shows exactly
                // that many decimals, even after Math.Round.
                string format = "{0:F" + decimalPoints + "}";
                //1048576 = 1024 * 1024 1MB
                double temp = fileSizeBytes / (1024.0 * 1024.0);
                //1024为1kb
                double tempKB = fileSizeBytes / (1024.0);
                // Every threshold is strict: 1023 stays "1023 B" and 1024 becomes "1.00 KB". MB is
                // chosen only once the KB value exceeds 1024, so exactly 1048576 bytes prints as
                // "1024.00 KB", while 5,000,000 bytes gives 4882.8 KB and prints "4.77 MB".
                if (fileSizeBytes < 1024)
                {
                    value = fileSizeBytes + " B";
                }
                else
                {
                    // GB is chosen only when the MB value exceeds 1024, so exactly 1 GiB still
                    // prints as "1024.00 MB".
                    if (temp > 1024)
                    {
                        //1024 * 1024 * 1024
                        double gb = fileSizeBytes / (1024.0 * 1024.0 * 1024.0);
                        value = String.Format(format, Math.Round(gb, decimalPoints)) + " GB";
                    }
                    else
                    {
                        if (tempKB > 1024)
                        {
                            value = String.Format(format, Math.Round(temp, decimalPoints)) + " MB";
                        }
                        else
                        {
                            value = String.Format(format, Math.Round(tempKB, decimalPoints)) + " KB";
                        }
                    }
                }
            }
            else
            {
                value = "0";
            }
            return value;
        }

        /// <summary>
        /// 用户反馈
        /// </summary>
        public static void OpenEmailBox(Window winObject, ReplaceEnum replaceEnum)
        {
            // 增加联盟方获取用户反馈地址
            string softverName = SoftwareInfo.getInstence().ProductName + "[" + SoftwareInfo.getInstence().ProgramBaseInfo.AppVersion + "]";
            string affiliateFeedbackURL = "";

            // An affiliate URL is used only when it is non-empty; otherwise both branches fall
            // back to the Email_Url resource.
            if (AffiliateManage.IsAffiliate == true)
            {
                affiliateFeedbackURL = AffiliateManage.GetAffiliateReplaceURL(replaceEnum);
                if (string.IsNullOrEmpty(affiliateFeedbackURL))
                {
                    affiliateFeedbackURL = LanguageResManager.GetResourceValue("Email_Url");
                }
            }
            else
            {
                affiliateFeedbackURL = LanguageResManager.GetResourceValue("Email_Url");
            }

            string feedbackurl = "";
            // A {0} placeholder receives the product name followed by the version in brackets; a
            // URL without it is used unchanged.
            if (affiliateFeedbackURL.Contains("{0}"))
            {
                feedbackurl = string.Format(affiliateFeedbackURL, softverName);
            }
            else
            {
                feedbackurl = affiliateFeedbackURL;
            }
            if (!string.IsNullOrEmpty(feedbackurl))
            {
                // OpenWebPage already falls back from ShellExecute to Process.Start, so this catch
                // handles the fallback failing too. Instead of propagating, the error is shown as
                // an OK-only message owned by winObject with its minimize button hidden.
                try
                {
                    OpenWebPage(feedbackurl);
                }
                catch (Exception)
                {
                    string exceptionEmail = LanguageResManager.GetResourceValue("Message_About_NoEmail");
                    MessageViewModel msgvm = new MessageViewModel(exceptionEmail, ButtonType.Ok);
                    msgvm.MinBtnVisibility = Visibility.Hidden;
                    MessageView mv = new MessageView();
                    mv.Owner = winObject;
                    mv.DataContext = msgvm;
                    mv.ShowDialog();
                }
            }
        }

        /// <summary>
        /// 计算进度条的暂停的时间,每传100个文件，暂停时间减少一点
        /// </summary>
        /// <param name="CurrScan"></param>
        /// <returns></returns>
        public static int ScanSleepValues(ref int CurrScan, int SleepValues)
        {
            // Only when the counter is exactly 100 is it reset to 0 through the ref parameter, and
            // the delay lowered by one with a floor of 20. For example, 50 gives 49, while 21 or
            // less gives 20, which also raises anything below 20. Any other counter value returns
            // SleepValues unchanged, so the caller must advance CurrScan itself.
            if (CurrScan == 100)
            {
                CurrScan = 0;
                //最小值控制到20
                int TrueValues = SleepValues - 1;
                if (TrueValues <= 20)
                {
                    return 20;
                }
                else
                {
                    return TrueValues;
                }
            }
            else
            {
                return SleepValues;
            }
        }

        public static string folderDialog()
        {
            string FolderPath = "";
            var fbd = new FolderBrowserDialog();
            // The dialog result is not checked; the selected path alone decides, and an empty
            // selection yields an empty string.
            fbd.ShowDialog();
            if (!string.IsNullOrEmpty(fbd.SelectedPath))
            {
                FolderPath = fbd.SelectedPath;
            }

            return FolderPath;
        }

        /// <summary>
        /// 仅仅提示消息使用，没有什么操作
        /// </summary>
        /// <param name="Message"></param>
        public static void MessageTips(string Message)
        {
            MessageViewModel vm = new MessageViewModel(Message, ButtonType.Ok);
            MessageView mv = new MessageView();
            mv.DataContext = vm;

            // Ownership is set only when the main window exists, so the message can still be shown
            // before it is created.
            if (null != MainWindowManager.CreateInstence().MainWindowObject)
            {
                mv.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            }
            mv.ShowDialog();
        }

        /// <summary>
        /// Same dialog as the single-argument overload, but owned by the given window; null leaves
        /// it unowned.
        /// </summary>
        public static void MessageTips(string Message, Window OwnerWindow)
        {
            MessageViewModel vm = new MessageViewModel(Message, ButtonType.Ok);
            MessageView mv = new MessageView();
            mv.DataContext = vm;

            if (null != OwnerWindow)
            {
                mv.Owner = OwnerWindow;
            }
            mv.ShowDialog();
        }

        /// <summary>
        /// 提示对话框
        /// </summary>
        /// <param name="Message">提示消息</param>
        /// <returns>点击YES返回true,点击NO返回false</returns>
        public static bool MessageWarn(string Message, bool IsCloseBtn)
        {
            MessageViewModel vm = new MessageViewModel(Message, ButtonType.YesNO);
            MessageView mv = new MessageView();
            mv.DataContext = vm;

            if (null != MainWindowManager.CreateInstence().MainWindowObject)
            {
                mv.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            }

            // When IsCloseBtn is false the close button is collapsed, so the user has to answer
            // Yes or No.
            if (!IsCloseBtn)
            {
                mv.CloseBtn.Visibility = Visibility.Collapsed;
            }
            mv.ShowDialog();
            // DiaResult is read only after the modal ShowDialog returns, so it must have been set
            // by the dialog by the time it closes.
            return vm.DiaResult.Value;
        }

        /// <summary>
        /// Same as the two-argument overload with the close button left visible.
        /// </summary>
        public static bool MessageWarn(string Message)
        {
            MessageViewModel vm = new MessageViewModel(Message, ButtonType.YesNO);
            MessageView mv = new MessageView();
            mv.DataContext = vm;

            if (null != MainWindowManager.CreateInstence().MainWindowObject)
            {
                mv.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            }
            mv.ShowDialog();
            return vm.DiaResult.Value;
        }

        /// <summary>
        /// 检查相簿名是否包含特殊字符，不允许包含特殊字符
        /// </summary>
        /// <param name="ValidateString">要验证的字符串</param>
        /// <returns>true包含特殊字符，false不包含特殊字符</returns>
        public static bool CheckSpecialChar(String ValidateString)
        {
            // A single occurrence of any of these characters rejects the name, including a dot. An
            // empty string passes, and a null string throws from Contains.
            String[] unAvailableString = { @"\", @".", @"/", @":", @"*", @"?", "\"", @"<", @">", @"|" };
            bool isContainSpeceChar = false;
            foreach (string str in unAvailableString)
            {
                if (ValidateString.Contains(str))
                {
                    isContainSpeceChar = true;
                    break;
                }
            }
            return isContainSpeceChar;
        }

        /// <summary>
        /// 检查文件是否是一个图片
        /// </summary>
        /// <param name="FilePath">文件路径</param>
        /// <returns></returns>
        public static bool CheckFileIsPicture(string FilePath)
        {
            bool IsPicture = false;
            if (!string.IsNullOrEmpty(FilePath))
            {
                string fileExtension = Path.GetExtension(FilePath);
                fileExtension = fileExtension.ToLower();
                // The test is a substring match on the lower-cased extension, so ".PNG" and ".jpg"
                // pass while ".jpeg" does not. A path without an extension gives "" and returns
                // false.
                if (fileExtension.Contains("png") || fileExtension.Contains("jpg") || fileExtension.Contains("gif") || fileExtension.Contains("bmp"))
                {
                    IsPicture = true;
                }
            }
            return IsPicture;
        }

        /// <summary>
        /// 获取文件夹中所有图片的文件路径
        /// </summary>
        /// <param name="FolderPath">文件夹路径</param>
        /// <returns></returns>
        public static List<string> GetPictureFile(string FolderPath)
        {
            List<string> pictureList = new List<string>();
            // Files directly in FolderPath are collected first, then every subfolder goes to
            // ReadFile with recursion on, so the whole tree is scanned. The Directory calls throw
            // for a missing or inaccessible folder.
            string[] fileArray = Directory.GetFiles(FolderPath);
            if (fileArray != null && fileArray.Length > 0)
            {
                foreach (string str in fileArray)
                {
                    if (CheckFileIsPicture(str))
                    {
                        pictureList.Add(str);
                    }
                }
            }

            string[] forderArray = Directory.GetDirectories(FolderPath);
            if (forderArray != null && forderArray.Length > 0)
            {
                ReadFile(forderArray, pictureList,true, true);
            }

            return pictureList;
        }

        /// <summary>
        /// 获取文件夹中所有图片的文件路径
        /// </summary>
        /// <param name="FolderPath">文件夹路径</param>
        /// <param name="IsReadChild">是否读取子文件夹下的文件</param>
        /// <returns></returns>
        public static List<string> GetPictureFile(string FolderPath, bool IsReadChild, bool Issubfolder)
        {
            List<string> pictureList = new List<string>();
            string[] fileArray = Directory.GetFiles(FolderPath);
            if (fileArray != null && fileArray.Length > 0)
            {
                foreach (string str in fileArray)
                {
                    if (CheckFileIsPicture(str))
                    {
                        pictureList.Add(str);
                    }
                }
            }

            // Subfolders are visited when either flag is set, but only IsReadChild makes ReadFile
            // descend further. Issubfolder alone adds pictures from immediate subfolders only, and
            // with both false only the top folder's own files are returned.
            if (IsReadChild || Issubfolder)
            {
                string[] forderArray = Directory.GetDirectories(FolderPath);
                if (forderArray != null && forderArray.Length > 0)
                {
                    ReadFile(forderArray, pictureList, IsReadChild, Issubfolder);
                }
            }

            return pictureList;
        }

        /// <summary>
        /// 获取导入的文件路径
        /// </summary>
        /// <param name="IsSubFolder">文件夹导入时，是否包含子文件</param>
        /// <returns>key:图片所在文件夹或者自定义的文件名,value图片文件的路径</returns>
        public static Dictionary<string, List<string>> GetImportPhotoPath(bool IsSubFolder)
        {
            // Result keys: "add" for individually picked files; the chosen folder's own name when
            // not creating albums; one key per source folder when creating albums.
            Dictionary<string, List<string>> FilerDic = new Dictionary<string, List<string>>();

            // The option dialog is modal and owned by the main window. Unless it reports
            // IsOptionResult, nothing below runs and an empty dictionary is returned.
            ImportOption ImportOption_View = new ImportOption(IsSubFolder);
            ImportOption_View.Owner = MainWindowManager.CreateInstence().MainWindowObject;
            ImportOption_View.ShowDialog();

            if (ImportOption_View.IsOptionResult)
            {
                string[] filePathArr = null;
                bool IsSearch = false;
                bool IsCreateAlbum = false;

                ImportOptionType = "";
                string OptionValue = ImportOption_View.OptionValue;
                // ImportOptionType keeps the raw option string; any value other than "images" or
                // "folder" imports nothing.
                ImportOptionType = OptionValue;

                if (OptionValue == "images")
                {
                    // 通过指定文件的方法导入图片
                    System.Windows.Forms.OpenFileDialog ImportOpenFileDialogBox = new System.Windows.Forms.OpenFileDialog();
                    ImportOpenFileDialogBox.Multiselect = true;
                    // The filter limits selection to jpg, png, gif and bmp, the same extensions
                    // CheckFileIsPicture accepts.
                    ImportOpenFileDialogBox.Filter = "(*.jpg,*.png,*.gif,*.bmp)|*.jpg;*.png;*.gif;*.bmp";
                    DialogResult tempresult = ImportOpenFileDialogBox.ShowDialog();
                    if (tempresult == System.Windows.Forms.DialogResult.OK)
                    {
                        filePathArr = ImportOpenFileDialogBox.FileNames;

                        // 显示打开的图片
                        ImagePreView ShowPreview_View = new ImagePreView();
                        // The preview dialog receives all picked paths. After it closes, its
                        // ImportPath holds the subset to import, and a null or empty list adds
                        // nothing.
                        ImagePreViewViewModel ShowPreview_ViewModel = new ImagePreViewViewModel(filePathArr, ShowPreview_View);
                        ShowPreview_View.DataContext = ShowPreview_ViewModel;
                        ShowPreview_View.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                        ShowPreview_View.ShowDialog();

                        // 获取要导入的图片路径
                        List<string> tempFilePath = ShowPreview_ViewModel.ImportPath;
                        if (tempFilePath != null && tempFilePath.Count > 0)
                        {
                            FilerDic.Add("add", tempFilePath);
                        }
                    }
                }
                else if (OptionValue == "folder")
                {
                    // IsSearch becomes the recursion flag and IsCreateAlbum the subfolder flag of
                    // GetPictureFile; IsCreateAlbum also switches the result to one key per source
                    // folder.
                    IsSearch = ImportOption_View.IsSearch;
                    IsCreateAlbum = ImportOption_View.IsCreateAlbum;
                    // 通过指定文件夹的方式导入图片
                    FolderBrowserDialog folderBrowserDialog = new FolderBrowserDialog();

                    DialogResult tempresult = folderBrowserDialog.ShowDialog();
                    if (tempresult == System.Windows.Forms.DialogResult.OK)
                    {

                        string tempFloderPath = folderBrowserDialog.SelectedPath;

                        NewAlbumName = "";
                        // The last segment of the chosen folder, e.g. "Trip" for C:\Photos\Trip,
                        // keys the whole result when no albums are created.
                        NewAlbumName = Path.GetFileName(tempFloderPath);

                        List<string> FloderList = null;
                        // 获取下级文件夹文件
                        FloderList = GetPictureFile(tempFloderPath, IsSearch, IsCreateAlbum);
                        // 获取文件夹下文件

                        if (FloderList != null && FloderList.Count > 0)
                        {
                            filePathArr = FloderList.ToArray();

                            // 显示打开的图片
                            ImagePreView ShowPreview_View = new ImagePreView();
                            ImagePreViewViewModel ShowPreview_ViewModel = new ImagePreViewViewModel(filePathArr, ShowPreview_View);
                            ShowPreview_View.DataContext = ShowPreview_ViewModel;
                            ShowPreview_View.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                            ShowPreview_View.ShowDialog();

                            // 获取要导入的图片路径
                            List<string> tempFilePath = ShowPreview_ViewModel.ImportPath;
                            if (tempFilePath != null && tempFilePath.Count > 0)
                            {
                                //这种情况下没有建相簿
                                if (!IsCreateAlbum)
                                {
                                    FilerDic.Add(NewAlbumName, tempFilePath);
                                }
                                //这种情况下需要建相簿
                                if (IsCreateAlbum)
                                {
                                    int i = 0;
                                    foreach (string str in tempFilePath)
                                    {
                                        string FilePath = Path.GetDirectoryName(str);

                                        if (!string.IsNullOrEmpty(FilePath))
                                        {
                                            // The album key is the last segment of each file's
                                            // directory, so C:\A\x.jpg and C:\A\B\y.jpg land under
                                            // "A" and "B".
                                            string[] tempSubFPath = FilePath.Split('\\');
                                            if (tempSubFPath != null && tempSubFPath.Count() > 0)
                                            {
                                                string tempKey = tempSubFPath[tempSubFPath.Count() - 1];
                                                //判断相簿名称是否存在
                                                if (FilerDic.ContainsKey(tempKey))
                                                {
                                                    //判断值是否存在，同意相簿名称对应的值不唯一的
                                                    if (FilerDic[tempKey].First().Contains(FilePath))
                                                    {
                                                        FilerDic[tempKey].Add(str);
                                                    }
                                                    else
                                                    {
                                                        // Failing that, any entry whose first path contains
                                                        // the directory is reused. If there is none, a new
                                                        // key is made from the running file index, so a
                                                        // sixth file coming from a second folder named "A"
                                                        // creates "A(5)".
                                                        string tempkeys = "";
                                                        foreach (KeyValuePair<string, List<string>> kvppairs in FilerDic)
                                                        {
                                                            if (kvppairs.Value.First().Contains(FilePath))
                                                            {
                                                                tempkeys = kvppairs.Key;
                                                                break;
                                                            }
                                                        }
                                                        if (string.IsNullOrEmpty(tempkeys))
                                                        {
                                                            List<string> tempVlaue = new List<string>();
                                                            tempVlaue.Add(str);
                                                            tempKey = tempKey + "(" + i + ")";
                                                            FilerDic.Add(tempKey, tempVlaue);
                                                        }
                                                        else
                                                        {
                                                            FilerDic[tempkeys].Add(str);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    List<string> tempVlaue = new List<string>();
                                                    tempVlaue.Add(str);
                                                    FilerDic.Add(tempKey, tempVlaue);
                                                }
                                            }
                                        }
                                        // i counts every processed file, not only new keys, so
                                        // suffixes are file positions rather than a 1, 2, 3
                                        // sequence.
                                        i++;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return FilerDic;
        }

        /// <summary>
        /// 读取文件夹内文件信息
        /// </summary>
        /// <param name="ForderList">文件夹路径</param>
        /// <param name="PictureList">返回结果集合</param>
        /// <param name="IsReadChild">是否读取下级文件夹</param>
        private static void ReadFile(string[] ForderList, List<string> PictureList,bool IsReadChild,bool Issubfolder)
        {
            // Pictures are appended to PictureList in place, folder by folder and depth-first in
            // GetDirectories order. Issubfolder is passed down unchanged; only IsReadChild
            // controls descending.
            foreach (string str in ForderList)
            {
                string[] fileArray = Directory.GetFiles(str);
                if (fileArray != null && fileArray.Length > 0)
                {
                    foreach (string subStr in fileArray)
                    {
                        if (CheckFileIsPicture(subStr))
                        {
                            PictureList.Add(subStr);
                        }
                    }
                }
                if (IsReadChild)
                {
                    string[] forderArray = Directory.GetDirectories(str);
                    if (forderArray != null && forderArray.Length > 0)
                    {
                        ReadFile(forderArray, PictureList,IsReadChild,Issubfolder);
                    }
                }
            }
        }

        // 获取Roaming下的配置目录
        public static string GetRoamingCatalogue()
        {
            // 这里获去主要是写配置文件模式运用
            string AppdataPath = ToolsHelper.Tool.CommonTools.GetAPPDATAPath();

            // The registration helpers combine this folder with the config INI's relative path.
            return AppdataPath;
        }

        /// <summary>
        /// 设置应用程序的最大工作集(嘿嘿还行不？)
        /// 不只是最大这里还有最小工作集MinWorkingSet可以设置
        /// 不过估计最小也没必要设，这是最大值，最小是4K的只要不是过度失真就
        /// 设最大就够了,但MinWorkingSet还是支持设小的
        /// </summary>
        public static void SetWorkingSet(int maxWorkingSet)
        {
            // The current minimum is saved so that, if setting the maximum throws (for instance a
            // value below the minimum), the maximum is set to that minimum instead. maxWorkingSet
            // is a byte count.
            using (Process process = Process.GetCurrentProcess())
            {
                IntPtr minWorkingSet = process.MinWorkingSet;

                try
                {
                    process.MaxWorkingSet = new IntPtr(maxWorkingSet);
                }
                catch (Exception ex)
                {
                    process.MaxWorkingSet = minWorkingSet;
                }
            }
        }

        /// <summary>
        /// 检测序列号是否有效
        /// </summary>
        /// <param name="regKey">用户输入序列号</param>
        /// <returns>序列号检测信息</returns>
        public static KeyState CheckRegKey(String regKey)
        {
            // A default KeyState, with valid false, is returned when the native call or the
            // marshalling throws.
            KeyState state = new KeyState();

            try
            {
                char id1 = 'T';
                char id2 = 'B';
                // The two id characters are the same fixed pair used by RegisterActivateSoftware
                // and VerifySoftwareRegister. The returned unmanaged pointer is copied into a
                // managed KeyState.
                IntPtr ptr = Activate(regKey, id1, id2);
                state = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));
            }
            catch (Exception ex)
            {
            }

            return state;
        }

        /// <summary>
        /// 本地注册软件，写入本地注册码文件
        /// </summary>
        /// <param name="keyState">注册码</param>
        /// <param name="RegisterKey">注册码</param>
        /// <returns>是否成功写入本地，true是成功，false失败</returns>
        static public bool LocalRegisterProduct(KeyState keyState, string RegisterKey)
        {
            bool bReg = false;

            // Nothing is written unless the key state is valid, and the result simply mirrors
            // keyState.valid, independent of whether the INI write below happens.
            if (keyState.valid)
            {
                int ActiveDays = keyState.activiate;

                SoftwareInfo SInfo = SoftwareInfo.getInstence();
                string subname = SInfo.ProgramBaseInfo.AppName + "";
                //正常情况下是不会为null，如果为null可以避免图片覆盖成乱码
                if (!String.IsNullOrEmpty(subname))
                {
                    // The INI file is only updated, never created, so without it the key is not
                    // persisted.
                    string RegPath = Path.Combine(GetRoamingCatalogue(), @"iMobieConfig\ConfigReg.ini");
                    if (File.Exists(RegPath))
                    {
                        // 拆开regKey，一部分写在风格线左部分，一部分写风格线右部分
                        string SNNO1 = "";
                        // The key is split at character 12 into S_N_1 and S_N_2 under the app-name
                        // section, e.g. a 20-character key stores 12 and 8 characters. A key
                        // shorter than 12 characters makes Substring throw to the caller here.
                        SNNO1 = RegisterKey.Substring(0, 12);
                        string SNNO2 = "";
                        SNNO2 = RegisterKey.Substring(12, RegisterKey.Length - 12);

                        Win32API.WritePrivateProfileString(subname, "S_N_1", SNNO1, RegPath);
                        Win32API.WritePrivateProfileString(subname, "S_N_2", SNNO2, RegPath);
                    }
                }
                bReg = keyState.valid;
            }

            return bReg;
        }


        /// <summary>
        /// 访问web服务器注册并公用数据
        /// 该方法暂时为了以后统一数据接口，现在公司里的工具产生的信息文件并不统一
        /// 如果想获取的话必须得在seft里INI取，非常的不方便暂时先留着吧
        /// </summary>
        /// <returns></returns>
        static public bool WebRegisterProduct()
        {

            return false;
        }

        /// <summary>
        /// 激活软件，通过读取配置文件进行激活
        /// </summary>
        /// <returns></returns>
        static public bool RegisterActivateSoftware(string RegisterKey)
        {
            bool cRely = false;
            // A null or empty key skips activation and returns false.
            if (!string.IsNullOrEmpty(RegisterKey))
            {
                char id1 = 'T';
                char id2 = 'B';
                try
                {
                    KeyState keyState=new KeyState();
                    // Activation and persistence match LocalRegisterProduct. Here any exception,
                    // including Substring on a key under 12 characters, is logged and leaves the
                    // result false, because cRely is set only after the write.
                    IntPtr ptr = Activate(RegisterKey, id1, id2);
                    keyState = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));

                    if (keyState.valid)
                    {
                        int ActiveDays = keyState.activiate;

                        SoftwareInfo SInfo = SoftwareInfo.getInstence();
                        string subname = SInfo.ProgramBaseInfo.AppName + "";
                        //正常情况下是不会为null，如果为null可以避免图片覆盖成乱码
                        if (!String.IsNullOrEmpty(subname))
                        {
                            string RegPath = Path.Combine(GetRoamingCatalogue(), @"iMobieConfig\ConfigReg.ini");
                            if (File.Exists(RegPath))
                            {
                                // 拆开regKey，一部分写在风格线左部分，一部分写风格线右部分
                                string SNNO1 = "";
                                SNNO1 = RegisterKey.Substring(0, 12);
                                string SNNO2 = "";
                                SNNO2 = RegisterKey.Substring(12, RegisterKey.Length - 12);

                                Win32API.WritePrivateProfileString(subname, "S_N_1", SNNO1, RegPath);
                                Win32API.WritePrivateProfileString(subname, "S_N_2", SNNO2, RegPath);
                            }

                        }
                        cRely = keyState.valid;
                    }
                }
                catch (Exception ex)
                {
                    LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                }
            }
            return cRely;
        }

        /// <summary>
        /// 启动时验证软件是否已经得到授权
        /// </summary>
        /// <returns></returns>
        public static bool VerifySoftwareRegister()
        {
            char id1 = 'T';
            char id2 = 'B';
            bool IsRegister = false;

            //这里不需要网络支持，写入配置文件CfgDS综合存放，目前这里记录的是注册信息需要使用API
            KeyState state = new KeyState();

            SoftwareInfo SInfo = SoftwareInfo.getInstence();
            string subname = SInfo.ProgramBaseInfo.AppName + "";
            //正常情况下是不会为null，如果为null可以避免图片覆盖成乱码
            if (!String.IsNullOrEmpty(subname))
            {
                // Without an app name or the INI file, the product counts as unregistered.
                string RegPath = Path.Combine(GetRoamingCatalogue(), @"iMobieConfig\ConfigReg.ini");
                if (File.Exists(RegPath))
                {
                    StringBuilder regValue = new StringBuilder();
                    try
                    {
                        string regKey = "";

                        // The two halves written at activation are read back in order. A missing
                        // value contributes nothing, and the trimmed halves are concatenated into
                        // the original key.
                        Win32API.GetPrivateProfileString(subname, "S_N_1", null, regValue, 500, RegPath);
                        if (regValue != null && !string.IsNullOrEmpty(regValue.ToString()))
                        {
                            regKey = regValue.ToString().Trim();
                        }

                        // Clearing the buffer makes the second read start empty, so S_N_2 is not
                        // mixed with S_N_1's text.
                        regValue.Clear();
                        Win32API.GetPrivateProfileString(subname, "S_N_2", null, regValue, 500, RegPath);
                        if (regValue != null && !string.IsNullOrEmpty(regValue.ToString()))
                        {
                            regKey += regValue.ToString().Trim();
                        }

                        if (!string.IsNullOrEmpty(regKey))
                        {
                            // The rejoined key is checked with Verify, not Activate, and only its
                            // valid flag is kept. Any failure is logged and leaves the result
                            // false.
                            IntPtr ptr = Verify(regKey, id1, id2);
                            state = (KeyState)Marshal.PtrToStructure(ptr, typeof(KeyState));

                            IsRegister = state.valid;
                        }
                    }
                    catch (Exception ex)
                    {
                        LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                    }
                }
            }

            return IsRegister;
        }

        /// <summary>
        /// 是否提示注册页面，达到提示要求使用
        /// </summary>
        /// <returns></returns>
        public static bool CheckOpenInformationWindow(string sidentify, TransferType transfertype)
        {
            bool IsCheckExport = false;

            SoftwareInfo SInfo = SoftwareInfo.getInstence();
            // OEM builds and registered copies skip both the reminder dialog and the limit check,
            // and return false.
            if (SInfo.ProgramBaseInfo.AppType != ToolsHelper.RegisterInfo.ProgramType.OEM && !SInfo.IsRegister)
            {
                //在这里增加骚扰对话框功能
                InformationWindow tmpwindow = new InformationWindow();
                // For other builds the reminder dialog is shown modally first, and the limit for
                // sidentify is checked only after it closes.
                InformationViewModel Ivm = new InformationViewModel(tmpwindow, InformationType.harass, transfertype,sidentify);
                tmpwindow.DataContext = Ivm;
                tmpwindow.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                tmpwindow.ShowDialog();

                // Export and Import have their own limits, and every other TransferType is checked
                // against the delete limit. True means that limit has been reached.
                if (transfertype == TransferType.Export)
                {
                    if (TransLimitManager.IsReachExportLimitedCnt(sidentify))
                    {
                        IsCheckExport = true;
                    }
                }
                else if (transfertype == TransferType.Import)
                {
                    if (TransLimitManager.IsReachImportLimitedCnt(sidentify))
                    {
                        IsCheckExport = true;
                    }
                }
                else
                {
                    if (TransLimitManager.IsReachDeleteLimitedCnt(sidentify))
                    {
                        IsCheckExport = true;
                    }
                }
            }
            return IsCheckExport;
        }

        /// <summary>
        /// 获取窗口标题
        /// </summary>
        /// <returns></returns>
        public static string GetWindowTitle()
        {
            string WinttileString = "";
            SoftwareInfo SInfo = SoftwareInfo.getInstence();
            try
            {
                // An exception while reading registration state or the title resources falls back
                // to a fixed literal title.
                if (SInfo.IsRegister)
                {
                    WinttileString = LanguageResManager.GetResourceValue("Window_Title");
                }
                else
                {
                    WinttileString = LanguageResManager.GetResourceValue("Window_Title_unregister");
                }
            }
            catch (Exception)
            {
                //防止注册出现异常弹出提示后不知道组件来历的问题
                WinttileString = "PhotoTrans";
            }

            return WinttileString;
        }

        /// <summary>
        /// 导入图片选项，画面仅有有的地方会进行赋值，赋值的值比如最后一级的文件夹，逻辑比较费劲，影响面比有限就不新建成一个新的类啦
        /// </summary>
        public static string NewAlbumName = "";
        /// <summary>
        /// Overwritten by GetImportPhotoPath only after its option dialog succeeds, so a cancelled
        /// import leaves the previous value in place.
        /// </summary>
        public static string ImportOptionType = "";

        /// <summary>
        /// 打开web页面
        /// </summary>
        public static void OpenWebPage(string url)
        {
            // An empty or null URL does nothing.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    //hwnd ：父窗口的句柄，如果没有父窗口，该值为0。
                    //lpOperation：操作类型，可以为“open”、“print”、“explore”三种。
                    //lpFile：需要打开的文件的名称，是一个指向以NULL结尾的字符串的指针。
                    //lpParameters：需要向应用程序传递的参数，是一个指向以NULL结尾的字符串的指针。
                    //lpDirectory：程序初始默认目录，是一个指向以NULL结尾的字符串的指针。
                    //nShowCmd：该参数规定程序是否以默认形式显示。
                    ShellExecute(System.IntPtr.Zero, "open", url, null, null, 5);
                }
                catch (Exception)
                {
                    System.Diagnostics.Process.Start(url);
                }
            }
        }
    }
}
