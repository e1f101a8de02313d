/*
 * About window that shows the shared title, the program version and the release time from
 * SoftwareInfo. For affiliate installs it also replaces the home page and support text with
 * affiliate addresses. Focus changes switch the main panel's shadow blur between 8 and 5, the
 * header drags the window, and minimizing acts on the owner window. Clicking the home text opens
 * the affiliate home page, or the localized "Home_Url" resource if there is none. Clicking the
 * email text passes the contact key to CommonTools.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ToolsHelper.RegisterInfo;
using SyncPhotoUI.Utilities;
using System.Windows.Media.Effects;

namespace SyncPhotoUI.View.Window
{
    /// <summary>
    ///AboutWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AboutWindow : System.Windows.Window
    {
        public AboutWindow()
        {
          InitializeComponent();

          string strTitle = CommonTools.GetWindowTitle();
          lblTitle.Content = strTitle;
          this.Title = strTitle;
        }

        //窗体焦点失效，阴影效果
        private void Window_Deactivated(object sender, EventArgs e)
        {
            DropShadowEffect myDropShadowEffect = new DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 5;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        //窗体获得焦点，阴影效果
        private void Window_Activated(object sender, EventArgs e)
        {
            DropShadowEffect myDropShadowEffect = new DropShadowEffect();
            myDropShadowEffect.Color = Colors.Black;
            myDropShadowEffect.BlurRadius = 8;
            myDropShadowEffect.ShadowDepth = 0;
            MainPanel.Effect = myDropShadowEffect;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            Owner.WindowState = WindowState.Minimized;
        }

        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SoftwareInfo info = SoftwareInfo.getInstence();
            // The leading space matches the spacing used for the home and email values.
            txtVersion.Text = " " + info.ProgramBaseInfo.AppVersion;
            txtReleaseDate.Text = info.ReleaseTime;

            // For non-affiliate installs, txtHome and txtEmail keep the text set in the XAML.
            if (AffiliateManage.IsAffiliate)
            {
                string home = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.HomePageU);
                if (home.Contains("www"))
                {
                    txtHome.Text = " " + home.Replace("http://www.", "");
                }
                else
                {
                    txtHome.Text = " " + home;
                }
                // The support URL goes through the same prefix stripping and is displayed in the
                // email field.
                String support = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.SupportU);
                if (support.Contains("www"))
                {
                    txtEmail.Text = " " + support.Replace("http://www.", "");
                }
                else
                {
                    txtEmail.Text = " " + support;
                }
                
            }
        }

        private void txtEmail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The text shows the SupportU value, but the click passes ContactU to CommonTools.
            CommonTools.OpenEmailBox(this,ReplaceEnum.ContactU);
        }

        private void txtHome_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any exception while resolving or opening the URL is swallowed, so a failed click has
            // no visible effect.
            try
            {
                string homePageUrl = "";
                if (AffiliateManage.IsAffiliate)
                {

                    homePageUrl = AffiliateManage.GetAffiliateReplaceURL(ReplaceEnum.HomePageU);
                    // An affiliate install with no home URL falls back to the localized default.
                    if (string.IsNullOrEmpty(homePageUrl))
                    {
                        homePageUrl = LanguageResManager.GetResourceValue("Home_Url");
                    }
                }
                else
                {
                    homePageUrl = LanguageResManager.GetResourceValue("Home_Url");
                }

                // If both sources are empty, nothing is opened.
                if (!string.IsNullOrEmpty(homePageUrl))
                {
                    CommonTools.OpenWebPage(homePageUrl);
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
