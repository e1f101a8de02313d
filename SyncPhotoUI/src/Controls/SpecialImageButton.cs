/*
 * A Button subclass whose look is set by string image paths for the normal, hover, pressed and
 * disabled states, plus an image width, an image height and a border visibility. All of these are
 * dependency properties marked AffectsRender, so a change leads to a re-render. The static
 * constructor redirects the default style key to this type. Each image path change goes through
 * one shared callback, which opens and then closes the matching application resource stream.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SyncPhotoUI.Controls
{
    public class SpecialImageButton : Button
    {
        /// <summary>
        /// Defaults to 120 until set or styled; AffectsRender makes any change trigger a new render
        /// pass.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(SpecialImageButton),
                                                       new FrameworkPropertyMetadata((double)120,
                                                       FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Defaults to 40; the same render rule applies as for ImageWidth.
        /// </summary>
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(SpecialImageButton),
                                                        new FrameworkPropertyMetadata((double)40,
                                                        FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Normal state image.
        /// </summary>
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(string), typeof(SpecialImageButton),
                                                                        new FrameworkPropertyMetadata("",
                                                                        FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Hover state image.
        /// </summary>
        public static readonly DependencyProperty HoverImageProperty = DependencyProperty.Register("HoverImage", typeof(string), typeof(SpecialImageButton),
                                                                       new FrameworkPropertyMetadata("",
                                                                       FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Pressed state image.
        /// </summary>
        public static readonly DependencyProperty PressedImageProperty = DependencyProperty.Register("PressedImage", typeof(string), typeof(SpecialImageButton),
                                                                        new FrameworkPropertyMetadata("",
                                                                        FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));
        /// <summary>
        /// Disabled state image.
        /// </summary>
        public static readonly DependencyProperty DisabledImageProperty = DependencyProperty.Register("DisabledImage", typeof(string), typeof(SpecialImageButton),
                                                                      new FrameworkPropertyMetadata("",
                                                                      FrameworkPropertyMetadataOptions.AffectsRender, ImageSourceChanged));

        /// <summary>
        /// Border visibleble
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty = DependencyProperty.Register("BorderVisibility",
                 typeof(Visibility), typeof(SpecialImageButton), new FrameworkPropertyMetadata(Visibility.Hidden, FrameworkPropertyMetadataOptions.AffectsRender));


        /// <summary>
        /// initialize the static member of the SpecialImageButton class.
        /// </summary>
        static SpecialImageButton()
        {
            // Keying the default style on SpecialImageButton makes WPF look up the implicit style
            // for this type instead of Button's. Without it, the control would render with the
            // ordinary Button template and the image properties would have no visual effect.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SpecialImageButton), new FrameworkPropertyMetadata(typeof(SpecialImageButton)));
        }

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { this.SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)this.GetValue(ImageHeightProperty); }
            set { this.SetValue(ImageHeightProperty, value); }
        }
        /// <summary>
        /// Gets or sets the Normal state image of SpecialImageButton.
        /// </summary>
        public string NormalImage
        {
            get { return (string)this.GetValue(NormalImageProperty); }
            set { this.SetValue(NormalImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Hover state image of SpecialImageButton.
        /// </summary>
        public string HoverImage
        {
            get { return (string)this.GetValue(HoverImageProperty); }
            set { this.SetValue(HoverImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Pressed state image of SpecialImageButton.
        /// </summary>
        public string PressedImage
        {
            get { return (string)this.GetValue(PressedImageProperty); }
            set { this.SetValue(PressedImageProperty, value); }
        }

        /// <summary>
        /// Gets or sets the disabled state image of SpecialImageButton.
        /// </summary>
        public string DisabledImage
        {
            get { return (string)this.GetValue(DisabledImageProperty); }
            set { this.SetValue(DisabledImageProperty, value); }
        }

        /// <summary>
        /// Shared change callback for all four image path properties, called by WPF after each
        /// change. It opens the resource stream and disposes it at once; it does not alter or store
        /// the property value.
        /// </summary>
        static void ImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Null and empty values skip the lookup, so the registered default "" causes no
            // resource access.
            if (e.NewValue != null && !string.IsNullOrEmpty(e.NewValue.ToString()))
            {
                var stream = Application.GetResourceStream(new Uri("pack://application:,,," + e.NewValue as string));
                // The null-conditional call covers a null result; otherwise the stream is released
                // straight away.
                stream?.Stream.Dispose();
            }
        }

        /// <summary>
        /// Defaults to Hidden, so the border stays hidden unless it is set to Visible.
        /// </summary>
        public Visibility BorderVisibility
        {
            get { return (Visibility)this.GetValue(BorderVisibilityProperty); }
            set { this.SetValue(BorderVisibilityProperty, value); }
        }
    }
}
