/*
 * A radio button that also holds a thumbnail bitmap and the width and height to draw it at, with
 * its look coming from a default style keyed to this type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace SyncPhotoUI.Controls
{
    public class ThmbImgButton : RadioButton
    {
        public static readonly DependencyProperty NormalImageProperty = DependencyProperty.Register("NormalImage", typeof(BitmapSource), typeof(ThmbImgButton), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// The default is cast to double because WPF rejects a default whose type differs from the
        /// registered double type. Width and height both start at 90, and AffectsRender redraws the
        /// control when either changes.
        /// </summary>
        public static readonly DependencyProperty ImageWidthProperty = DependencyProperty.Register("ImageWidth", typeof(double), typeof(ThmbImgButton), new FrameworkPropertyMetadata((double)90, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty ImageHeightProperty = DependencyProperty.Register("ImageHeight", typeof(double), typeof(ThmbImgButton), new FrameworkPropertyMetadata((double)90, FrameworkPropertyMetadataOptions.AffectsRender));

        public BitmapSource NormalImage
        {
            get { return (BitmapSource)GetValue(NormalImageProperty); }
            set { SetValue(NormalImageProperty, value); }
        }

        public double ImageWidth
        {
            get { return (double)this.GetValue(ImageWidthProperty); }
            set { SetValue(ImageWidthProperty, value); }
        }

        public double ImageHeight
        {
            get { return (double)this.GetValue(ImageHeightProperty); }
            set { SetValue(ImageHeightProperty, value); }
        }

        static ThmbImgButton()
        {
            // Points the default style key at this type, so WPF applies a style keyed to
            // ThmbImgButton instead of the inherited RadioButton one.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThmbImgButton), new FrameworkPropertyMetadata(typeof(ThmbImgButton)));
        }
    }
}
