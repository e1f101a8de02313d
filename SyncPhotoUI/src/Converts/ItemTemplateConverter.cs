/*
 * Multi-binding converter that treats its second value as a resource key and returns the
 * application resource with that key; a non-string key gives null.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace SyncPhotoUI.Converts
{
    public class ItemTemplateConverter:IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var styleName= values[1] as string;
            if (styleName == null) return null;
            // FindResource throws when the key is not found.
            return Application.Current.FindResource(styleName);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
