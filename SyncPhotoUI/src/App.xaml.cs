/*
 * Starts the app by setting the culture, program name, logging and language resources, then shows
 * a splash window only when no other process with this executable's name is running; otherwise it
 * shuts down at once.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using SyncPhotoUI.Command;
using SyncPhotoUI.Utilities;
using SyncPhotoUI.ViewModel;
using ToolsHelper;
using ToolsHelper.RegisterInfo;
using ToolsHelper.SysLog;
using SyncPhotoUI.View;
namespace SyncPhotoUI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LanguageResManager.UpdateCulture("en-US");
            SoftwareInfo.ProgramAppName = "PhotoTrans";
            LogMessager.Init();
            //加载自定义的资源文件
            LanguageResManager.LoadProductLangResource(SoftwareInfo.ProgramAppName);
            //App中的Init设置完毕，再进行其他的初始函数。
            if (!ProcessHasBeenlaunched())
            {
                base.OnStartup(e);
                // The app stays alive after the splash dialog closes, until Shutdown is called
                // explicitly.
                this.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                //显示等待窗口
                SplashWindow splashWindow = new SplashWindow();
                SplashWindowViewModel splashWindowVM = new SplashWindowViewModel(splashWindow);
                splashWindow.DataContext = splashWindowVM;
                // ShowDialog blocks OnStartup until the splash window closes.
                splashWindow.ShowDialog();
            }
            else
            {
                this.Shutdown();
            }
        }
        private bool ProcessHasBeenlaunched()
        {
            try
            {
                Process[] listProcess = Process.GetProcesses();
                //筛选同类进程

                string AppProcessName = Process.GetCurrentProcess().ProcessName;
                var listPro = from p in listProcess where p.ProcessName == AppProcessName select p;
                // The list includes the current process, so one other running copy gives a count
                // of 2 and returns true.
                if (listPro != null && listPro.Count() > 1)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // Any failure while listing processes counts as already running, so startup is
                // abandoned.
                return true;
            }
        }
    }
}
