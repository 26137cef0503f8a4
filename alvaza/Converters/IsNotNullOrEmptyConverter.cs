using System;
using System.Globalization;
using Xamarin.Forms;

namespace alvaza.Converters
{
    /// <summary>
    /// Hides a profile detail that has no value: null and empty strings give false, anything else
    /// (a text, an Orientation) gives true.
    /// </summary>
    public class IsNotNullOrEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return !string.IsNullOrEmpty(text);
            }

            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
