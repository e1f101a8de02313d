/*
 * Multi-binding converter that picks a Style for the element in values[0] by the key in values[1],
 * looking it up from that element's resources outward.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SyncPhotoUI.Converts
{
    public class StyleConvert:IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var element = values[0] as FrameworkElement;
            var styleName= values[1] as string;
            // A null or empty key gives null; a key with no resource falls back to "DefaultStyle",
            // and the result is null if that is missing too.
            if (string.IsNullOrEmpty(styleName))return null;
            var style = (Style)element.TryFindResource(styleName);
            if(style==null) style = (Style) element.TryFindResource("DefaultStyle");
            return style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
