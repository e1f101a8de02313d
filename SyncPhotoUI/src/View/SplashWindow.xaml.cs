/*
 * Once loaded, the splash window moves itself vertically against the screen's working area. It
 * then fills its version and release date text from the shared software info instance, if one is
 * returned.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using RegisterInfo = ToolsHelper.RegisterInfo;
using System.Windows.Forms;

namespace SyncPhotoUI.View
{
    /// <summary>
    /// SplashWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashWindow : System.Windows.Window
    {
        public bool IsStopAnimation = false;
        public SplashWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            double screenHeight = SystemInformation.WorkingArea.Height;
            // Centres the window in the working-area height, then lifts it 57 units; for example,
            // height 1040 and window 300 give 520 - 150 - 57 = 313.
            this.Top = screenHeight / 2 - this.ActualHeight / 2 - 57;
            
            RegisterInfo.SoftwareInfo softInfo = RegisterInfo.SoftwareInfo.getInstence();
            if (softInfo != null)
            {
                this.txtVersion.Text = softInfo.ProgramBaseInfo.AppVersion;
                // A null release time shows as empty text.
                this.txtReleaseDate.Text = softInfo.ReleaseTime ?? "";
            }
        }
    }
}
