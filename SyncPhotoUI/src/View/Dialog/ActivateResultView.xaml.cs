/*
 * Shows a dialog with one of two result panels and fills the visible panel's heading from a
 * localized resource and its body from the caller's message. While the dialog is active its border
 * shadow is stronger than when it is not. Whenever its size changes, the dialog recenters over the
 * main window. The close button raises childWinClosingEvent before closing, so subscribers run
 * while the dialog is still open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using SyncPhotoUI.Controls;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using SyncPhotoUI.Utilities;

namespace SyncPhotoUI.View.Dialog
{
    //保证提示框移动
    public partial class ActivateResultView : System.Windows.Window
    {
        //关闭窗体事件
        public delegate void ChildWindowClosingHandler();
        /// <summary>
        /// Raised only from CloseBtn_Click, so closing through ImageButton_Click does not notify
        /// subscribers.
        /// </summary>
        public event ChildWindowClosingHandler childWinClosingEvent;

        public ActivateResultView(bool isActivate, string promptMessage)
        {
            InitializeComponent();
            SetMessage(isActivate, promptMessage);
        }
        
        //设置提示信息
        private void SetMessage(bool isAct, string promptMessage)
        {
            // Invoke runs the delegate synchronously on the application's UI thread, so the panels
            // are set before the constructor returns.
            Application.Current.Dispatcher.Invoke(new Action(delegate
            {
                if (isAct)
                {
                    // On success the prompt image and panel are collapsed and the complete image
                    // and panel are shown, so exactly one result panel is visible.
                    this.promptImage.Visibility = Visibility.Collapsed;
                    this.promptView.Visibility = Visibility.Collapsed;
                    this.completeImage.Visibility = Visibility.Visible;
                    this.completeView.Visibility = Visibility.Visible;
                    this.actSuccess.Text = LanguageResManager.GetResourceValue("activate_error_code_5");
                    this.tempTxt.Text = promptMessage;
                }
                else
                {
                    this.promptImage.Visibility = Visibility.Visible;
                    this.promptView.Visibility = Visibility.Visible;
                    this.completeImage.Visibility = Visibility.Collapsed;
                    this.completeView.Visibility = Visibility.Collapsed;
                    this.actFailed.Text = LanguageResManager.GetResourceValue("Register_failed_id");
                    this.resultTxt.Text = promptMessage;
                }               
 
            }));
        }

        //窗体失去焦点事件
        private void Window_Deactivated(object sender, EventArgs e)
        {
            // An inactive dialog gets a softer shadow (blur 5) than an active one (blur 8);
            // ShadowDepth 0 spreads the shadow evenly on all sides.
            System.Windows.Media.Effects.DropShadowEffect bitmapEffect = new System.Windows.Media.Effects.DropShadowEffect();
            bitmapEffect.Color = Colors.Black;
            bitmapEffect.BlurRadius = 5;           
            bitmapEffect.ShadowDepth = 0;
            MainPanel.Effect = bitmapEffect;
        }

        //窗体获得焦点事件
        private void Window_Activated(object sender, EventArgs e)
        {
            System.Windows.Media.Effects.DropShadowEffect bitmapEffect = new System.Windows.Media.Effects.DropShadowEffect();
            bitmapEffect.Color = Colors.Black;
            bitmapEffect.BlurRadius = 8;           
            bitmapEffect.ShadowDepth = 0;
            MainPanel.Effect = bitmapEffect;
        }

        //关闭按钮事件
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // With no subscribers the event is null, and invoking it would throw a
            // NullReferenceException.
            if (childWinClosingEvent != null)
            {
                childWinClosingEvent();
            }
            this.Close();
        }

        //最小化按钮事件
        private void MinBtn_Click(object sender, RoutedEventArgs e)
        {
            // This minimizes the owner window, not this dialog, so Owner must be assigned before
            // the button can be used.
            Owner.WindowState = WindowState.Minimized;
        }

        //标题栏被按下
        private void HeadStackPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove only works while the left mouse button is down, which this handler
            // guarantees; it lets the window be moved by its header.
            this.DragMove();
        }     
        //动态控制按钮宽度
        private void Button_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            Button okBtn = sender as Button;
            // A button with MinWidth 0 is given Width 0, which hides it, while a button with a
            // nonzero MinWidth keeps its measured width.
            if (okBtn.MinWidth == 0)
            {
                okBtn.Width = 0;
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Adds a fixed 116 (20 + 96) to the reported height; for example, a new height of 200
            // gives a window height of 316.
            this.Height = e.NewSize.Height + 20 + 96;

            MainWindowManager mainManager = MainWindowManager.CreateInstence();
            if (mainManager != null)
            {
                var mainWindow = mainManager.MainWindowObject;
                double top = mainWindow.Top;
                double left = mainWindow.Left;
                // For example, a main window at Left 100 with ActualWidth 800 and a dialog 400
                // wide gives 800/2 - 400/2 + 100 = 300, which centers the dialog horizontally.
                this.Left = mainWindow.ActualWidth / 2 - this.ActualWidth / 2 + left;
                this.Top = mainWindow.ActualHeight / 2 - this.ActualHeight / 2 + top;
            }
        }

        private void ImageButton_Click(object sender, RoutedEventArgs e)
        {
            // Closes without raising childWinClosingEvent.
            this.Close();
        }
    }
}
