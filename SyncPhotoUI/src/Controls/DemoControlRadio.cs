/*
 * Defines a radio-button-derived control whose appearance comes from a default style keyed to its
 * own type. It exposes seven image-path strings for that style to bind to. Each path is registered
 * with AffectsRender, so a change invalidates rendering, and each one goes through a single shared
 * change callback that resolves the path as an application pack resource. As a RadioButton,
 * checking one instance unchecks the others in its group.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace SyncPhotoUI.Controls
{
    public class DemoControlRadio : System.Windows.Controls.RadioButton
    {
        /// <summary>
        /// Without this override WPF would apply the plain RadioButton template, which knows
        /// nothing of the image properties below. With it, WPF looks for a style keyed to
        /// DemoControlRadio.
        /// </summary>
        static DemoControlRadio()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DemoControlRadio), new FrameworkPropertyMetadata(typeof(DemoControlRadio)));
        }


        #region Private Data Members

        #region NormalImage Dependency Property
        /// <summary>
        /// The default is the empty string, which the callback ignores. Every image property in
        /// this class follows this pattern and differs only in name.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(DemoControlRadio),
                                               new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
        public string NormalImage
        {
            get { return (string) GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        #endregion

        #region HoverImage Dependency Property
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(string), typeof(DemoControlRadio),
                                                 new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }

        #endregion

        #region PressedImage Dependency Property
        /// <summary>
        /// Setting this runs the same resource lookup as the other paths, so a wrong path fails at
        /// assignment time rather than at render time.
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(string), typeof(DemoControlRadio),
                                              new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string PressedImage
        {
            get { return (string)GetValue(PressedImageProperty); }
            set { SetValue(PressedImageProperty, value); }
        }
        #endregion

        #region DisabledImage Dependency Property
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(string), typeof(DemoControlRadio),
                                             new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string DisabledImage
        {
            get { return (string)GetValue(DisabledImageProperty); }
            set { SetValue(DisabledImageProperty, value); }
        }
        #endregion

        #region SelectMenuImage Dependency Property
        public static readonly DependencyProperty SelectMenuImageProperty = DependencyProperty.Register("SelectMenuImage", typeof(string), typeof(DemoControlRadio),
                                            new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string SelectMenuImage
        {
            get { return (string)GetValue(SelectMenuImageProperty); }
            set { SetValue(SelectMenuImageProperty, value); }

        }

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && !string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                var stream = Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
                stream?.Stream.Dispose();
            }
        }
        #endregion

        #region MenuIconImage Dependency Property
        /// <summary>
        /// This is registered after the callback's declaration. Static initializers that refer to a
        /// method group do not depend on declaration order, so these regions can be reordered.
        /// </summary>
        public static readonly DependencyProperty MenuIconImageProperty = DependencyProperty.Register("MenuIconImage", typeof(string), typeof(DemoControlRadio),
                                             new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string MenuIconImage
        {
            get { return (string)GetValue(MenuIconImageProperty); }
            set { SetValue(MenuIconImageProperty, value); }
        }

        #endregion

        #region MenuHoverIconImage Dependency Property
        /// <summary>
        /// Like MenuIconImage, this defaults to empty and shares the callback, so leaving it unset
        /// costs no lookup.
        /// </summary>
        public static readonly DependencyProperty MenuHoverIconImageProperty = DependencyProperty.Register("MenuHoverIconImage", typeof(string), typeof(DemoControlRadio),
                                         new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));

        public string MenuHoverIconImage
        {
            get { return (string)GetValue(MenuHoverIconImageProperty); }
            set { SetValue(MenuHoverIconImageProperty, value); }
        }
        #endregion

        #endregion
    }
}
