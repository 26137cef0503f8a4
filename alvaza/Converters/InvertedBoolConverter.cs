using System;
using System.Globalization;
using Xamarin.Forms;

namespace alvaza.Converters
{
    /// <summary>
    /// Shows one part of a page while a flag is off, e.g. the location notice while
    /// HasLocationPermissions is false. A null value counts as false.
    /// </summary>
    public class InvertedBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
