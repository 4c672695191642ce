/*
 * Hands all bound values on as a shallow copy of the array, so the target gets them together;
 * converting back returns an empty array.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RalveZo.Helix.UI.ValueConverters
{
    public class MultiValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return new object[] { };
        }
    }
}
