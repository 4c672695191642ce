/*
 * Maps true to a bottom-only thickness of 2 and everything else, including null or non-bool
 * values, to zero; ConvertBack throws, so only one-way bindings work, and the static Instance can
 * be used without declaring a resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RalveZo.Helix.Revit.UI.ValueConverters
{
    [ValueConversion(typeof(bool), typeof(Thickness))]
    public class BoolToThicknessHorizontalConverter : IValueConverter
    {
        public static BoolToThicknessHorizontalConverter Instance { get; } = new BoolToThicknessHorizontalConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool b && b)
                return new Thickness(0, 0, 0, 2);
            return new Thickness(0, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
