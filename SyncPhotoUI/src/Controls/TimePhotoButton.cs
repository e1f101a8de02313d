/*
 * A CheckBox that draws itself from the default style keyed to its own type. It exposes string
 * dependency properties for that style to bind to: normal and pressed image paths for the left,
 * middle and right parts, plus a count label. A change to any of the six image paths runs one
 * shared static callback, which opens the named application pack resource and disposes it at once.
 * The count label has no callback. The static constructor's style-key override has to be in place
 * before the type's template is used.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace SyncPhotoUI.Controls
{
    /// <summary>
    /// CheckBox drawn from the default template for this type. It has normal and pressed image
    /// paths for left, middle and right parts, plus a group count label.
    /// </summary>
    public class TimePhotoButton:CheckBox
    {
        /// <summary>
        /// Normal state image.
        /// </summary>
        public static readonly DependencyProperty MidNormalImageProperty = DependencyProperty.Register("MidNormalImage", typeof(string), typeof(TimePhotoButton),
                                                                        new FrameworkPropertyMetadata("",
                                                                        FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Pressed state image.
        /// </summary>
        public static readonly DependencyProperty MidPressedImageProperty = DependencyProperty.Register("MidPressedImage", typeof(string), typeof(TimePhotoButton),
                                                                       new FrameworkPropertyMetadata("",
                                                                       FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Left normal state image.
        /// </summary>
        public static readonly DependencyProperty LeftNormalImageProperty = DependencyProperty.Register("LeftNormalImage", typeof(string), typeof(TimePhotoButton),
                                                                        new FrameworkPropertyMetadata("",
                                                                        FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Left pressed state image.
        /// </summary>
        public static readonly DependencyProperty LeftPressedImageProperty = DependencyProperty.Register("LeftPressedImage", typeof(string), typeof(TimePhotoButton),
                                                                      new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Right normal state image; like every image path here, a change runs ImageSourceChanged
        /// and requests a redraw.
        /// </summary>
        public static readonly DependencyProperty RightNormalImageProperty = DependencyProperty.Register("RightNormalImage", typeof(string), typeof(TimePhotoButton),
                                                                      new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Right pressed state image, the counterpart of RightNormalImage.
        /// </summary>
        public static readonly DependencyProperty RightPressedImageProperty = DependencyProperty.Register("RightPressedImage", typeof(string), typeof(TimePhotoButton),
                                                                      new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Kept as a string, so callers decide how the count is formatted.
        /// </summary>
        public static readonly DependencyProperty PhotoGroupCountProperty = DependencyProperty.Register("PhotoGroupCount", typeof(string), typeof(TimePhotoButton), 
                                                                      new FrameworkPropertyMetadata("", 
                                                                      FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Runs once before the type is first used, so every instance shares the overridden style
        /// key.
        /// </summary>
        static TimePhotoButton()
        {
            // Without this the control uses the plain CheckBox style, and the image and count
            // properties are not used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePhotoButton), new FrameworkPropertyMetadata(typeof(TimePhotoButton)));
        }

        /// <summary>
        /// XAML and bindings set dependency properties through SetValue directly, so any logic
        /// added to these wrappers would be skipped; put it in the property metadata callback
        /// instead.
        /// </summary>
        public string MidNormalImage
        {
            // The value is read through GetValue, so it may come from a local value, a binding or
            // a style setter, whichever has precedence.
            get { return (string)this.GetValue(MidNormalImageProperty); }
            set { this.SetValue(MidNormalImageProperty, value); }
        }

        public string MidPressedImage
        {
            get { return (string)this.GetValue(MidPressedImageProperty); }
            set { this.SetValue(MidPressedImageProperty, value); }
        }

        public string LeftNormalImage
        {
            get { return (string)this.GetValue(LeftNormalImageProperty); }
            set { this.SetValue(LeftNormalImageProperty, value); }
        }

        public string LeftPressedImage
        {
            get { return (string)this.GetValue(LeftPressedImageProperty); }
            set { this.SetValue(LeftPressedImageProperty, value); }
        }

        public string RightNormalImage
        {
            get { return (string)this.GetValue(RightNormalImageProperty); }
            set { this.SetValue(RightNormalImageProperty, value); }
        }

        public string RightPressedImage
        {
            get { return (string)this.GetValue(RightPressedImageProperty); }
            set { this.SetValue(RightPressedImageProperty, value); }
        }

        /// <summary>
        /// All six image properties share this callback. It does not use sender, so it cannot tell
        /// which part or which instance changed.
        /// </summary>
        static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Null or empty paths, including the default "", skip the resource lookup entirely.
            if (e.NewValue != null && !string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                var stream = Application.GetResourceStream(new Uri("pack://application:,,," + e.NewValue as string));
                // The stream is disposed at once and nothing is stored, so the property keeps
                // exactly the value that was set.
                stream?.Stream.Dispose();
            }
        }

        /// <summary>
        /// Unlike the image paths, this property has no change callback, so a new value only
        /// requests a redraw.
        /// </summary>
        public string PhotoGroupCount {
            get { return (string)this.GetValue(PhotoGroupCountProperty); }
            set { this.SetValue(PhotoGroupCountProperty, value);}
        }
    }
}
