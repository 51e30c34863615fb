/*
 * Turns a bound bool into a double size: the parameter when the value matches GivesParameterFor,
 * otherwise zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace App2.Helpers
{
    /// <summary>
    /// The parameter (a double) when the bound value is true, else 0.
    /// </summary>
    public class DoubleIfTrueConverter : IValueConverter
    {
        /// <summary>
        /// DoubleIfFalseConverter overrides this to false, which flips the case that gets the
        /// parameter.
        /// </summary>
        protected virtual bool GivesParameterFor => true;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-bool values count as false, so DoubleIfFalseConverter gives the
            // parameter for them.
            bool b = value is bool v && v;
            // Parsed with the invariant culture, so "12.5" gives 12.5 whatever the device
            // language.
            return b == GivesParameterFor ? System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture) : 0d;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
