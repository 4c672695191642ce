using RalveZo.Revit;
using System;
using System.Globalization;
using System.Windows.Data;

namespace RalveZo.Helix.Revit.UI.ValueConverters
{
    [ValueConversion(typeof(double), typeof(string))]
    public class FracFeetInchesStringToFracFeetInchesDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Rounds to the nearest sixteenth of an inch, expressed in feet: 1/16 in / 12 =
            // 0.0052083 ft.
            return UnitUtil.FormatFractionalFeetInches((double)value, InToFt(1.0/16.0));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value is passed through as null text; the precision is 1/16 in, in feet as in
            // Convert.
            return UnitUtil.ParseFeetFromFracFeetInches(value?.ToString(), InToFt(1.0/16.0));
        }

        public static double InToFt(double inches)
        {
            return inches / 12.0;
        }
    }
}
