/*
 * Defines a check-box-derived album entry whose look comes from a default style keyed to its own
 * type; the control only declares values for that style to bind to. The two image paths are
 * strings checked against application pack resources when set, while the cover bitmap, title,
 * photo count text and device-image visibility are stored as given. Every property is registered
 * with AffectsRender, so changing any of them invalidates the control's rendering.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Imaging;

namespace SyncPhotoUI.Controls
{
    public class AlbumListButton : CheckBox
    {
        #region Private Data Members

        #region NormalImage Dependency Property
        /// <summary>
        /// The default is the empty string, which the change callback skips, so an unset image
        /// causes no resource lookup.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(AlbumListButton),
                                               new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
        public string NormalImage
        {
            get { return (string)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }
        #endregion

        #region HoverImage Dependency Property
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(string), typeof(AlbumListButton),
                                                 new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender, new PropertyChangedCallback(ImageSourceChanged)));
        public string HoverImage
        {
            get { return (string)GetValue(HoverImageProperty); }
            set { SetValue(HoverImageProperty, value); }
        }
        #endregion

        #region AlbumCoverImage Dependency Property
        /// <summary>
        /// Holds an already-decoded bitmap. Unlike the two path properties it has no change
        /// callback, and it defaults to null.
        /// </summary>
        public static readonly DependencyProperty AlbumCoverImageProperty = DependencyProperty.Register("AlbumCoverImage", typeof(BitmapSource), typeof(AlbumListButton),
                                              new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        private static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null && !string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                var stream = Application.GetResourceStream(new Uri("pack://application:,,," + (string)e.NewValue));
                stream?.Stream.Dispose();
            }

        }

        public BitmapSource AlbumCoverImage
        {
            get { return (BitmapSource)GetValue(AlbumCoverImageProperty); }
            set { SetValue(AlbumCoverImageProperty, value); }
        }
        #endregion

        #region AlbumTitle Dependency Property
        public static readonly DependencyProperty AlbumTitleProperty = DependencyProperty.Register("AlbumTitle", typeof(string), typeof(AlbumListButton),
                                                 new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string AlbumTitle
        {
            get { return (string)GetValue(AlbumTitleProperty); }
            set { SetValue(AlbumTitleProperty, value); }
        }
        #endregion

        #region AlbumPhotoCount Dependency Property
        /// <summary>
        /// The count is kept as text, so any number formatting is up to the caller.
        /// </summary>
        public static readonly DependencyProperty AlbumPhotoCountProperty = DependencyProperty.Register("AlbumPhotoCount", typeof(string), typeof(AlbumListButton),
                                               new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.AffectsRender));

        public string AlbumPhotoCount
        {
            get { return (string)GetValue(AlbumPhotoCountProperty); }
            set { SetValue(AlbumPhotoCountProperty, value); }
        }
        #endregion

        #region DeviceImageVisibility Dependency Property
        /// <summary>
        /// Defaults to Collapsed, so anything the style binds to this stays hidden until a caller
        /// sets Visible.
        /// </summary>
        public static readonly DependencyProperty DeviceImageVisibilityProperty = DependencyProperty.Register("DeviceImageVisibility", typeof(Visibility), typeof(AlbumListButton),
                                            new FrameworkPropertyMetadata(Visibility.Collapsed, FrameworkPropertyMetadataOptions.AffectsRender));

        public Visibility DeviceImageVisibility
        {
            get { return (Visibility)GetValue(DeviceImageVisibilityProperty); }
            set { SetValue(DeviceImageVisibilityProperty, value); }
        }
        #endregion
        #endregion
        /// <summary>
        /// Pointing DefaultStyleKey at this type makes WPF look up a style keyed to AlbumListButton
        /// instead of reusing the CheckBox style. That style is what displays the properties above.
        /// </summary>
        static AlbumListButton()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(AlbumListButton), new FrameworkPropertyMetadata(typeof(AlbumListButton)));
        }
    }
}
