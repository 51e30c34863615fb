/*
 * Gives true for any non-null value, whatever its type or content, e.g. an empty string. Only null
 * gives false.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// True for any value, false for null.
    /// </summary>
    public class InverseObjectIsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotSupportedException();
        }
    }
}
