using System;
using System.Globalization;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// True for a text with something else than white space in it.
    /// </summary>
    public class InverseStringIsNullOrWhiteSpaceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrWhiteSpace(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
