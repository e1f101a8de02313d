using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.View.Window;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;

namespace SyncPhotoUI.ViewModel
{
    /// <summary>
    /// Asks the update address of the app's settings (UpdateUrl, answered with the newest version
    /// as plain text) and compares that version with the program's own.
    /// </summary>
    public class CheckUpdateViewModel : ViewModelBase
    {
        public UpdateView updateFrm = null;

        public TextBlock TxtTips = null;

        /// <summary>
        /// The user asked: the query runs on a worker and its result is written to TxtTips.
        /// </summary>
        public void ManualGetSoftwareUpdateInfo()
        {
            TxtTips.Text = LanguageResManager.GetResourceValue("Update_Checking");
            Thread thread = new Thread(() =>
            {
                string tips = GetUpdateTips(GetNewestVersion());
                Application.Current.Dispatcher.BeginInvoke(new Action(() => TxtTips.Text = tips));
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// At start (on a worker): the update window is shown only when a newer version exists.
        /// </summary>
        public void AutoGetSoftwareUpdateInfo(MainWindowViewModel vm)
        {
            Version newest = GetNewestVersion();
            if (newest == null || !IsNewer(newest))
            {
                return;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                updateFrm = new UpdateView(false);
                updateFrm.Owner = MainWindowManager.CreateInstence().MainWindowObject;
                updateFrm.DataContext = this;
                TxtTips = updateFrm.txtTips;
                TxtTips.Text = GetUpdateTips(newest);
                updateFrm.ShowDialog();
            }));
        }

        private string GetUpdateTips(Version newest)
        {
            if (newest == null)
            {
                return LanguageResManager.GetResourceValue("Update_Check_Failed");
            }
            if (IsNewer(newest))
            {
                return string.Format(LanguageResManager.GetResourceValue("Update_New_Version"), newest);
            }
            return LanguageResManager.GetResourceValue("Update_Is_Newest");
        }

        private bool IsNewer(Version newest)
        {
            Version current;
            return Version.TryParse(SoftwareInfo.getInstence().ProgramBaseInfo.AppVersion, out current) && newest > current;
        }

        /// <summary>
        /// Null when no address is set, the address cannot be reached or the answer is no version.
        /// </summary>
        private Version GetNewestVersion()
        {
            string url = Properties.Settings.Default.UpdateUrl;
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }
            try
            {
                using (WebClient client = new WebClient())
                {
                    Version newest;
                    return Version.TryParse(client.DownloadString(url).Trim(), out newest) ? newest : null;
                }
            }
            catch (Exception ex)
            {
                LogMessager.Write(string.Format("StackTrace:{0}---Message:{1}", ex.StackTrace, ex.Message), LogMessager.LogMessageType.Error);
                return null;
            }
        }
    }
}
