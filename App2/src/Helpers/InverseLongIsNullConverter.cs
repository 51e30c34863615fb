/*
 * Gives true only when the boxed value is a long. A null gives false, and so does an int, which is
 * boxed as int.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// True for a number, false for null.
    /// </summary>
    public class InverseLongIsNullConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is long;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only; binding back throws.
            throw new NotSupportedException();
        }
    }
}
