/*
 * Maps a HelixCreationStatus to a new solid brush: green for Success and red for every other
 * value. It works through bindings or through the static Convert helper on a shared instance. A
 * null value or any other type gives null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Data;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.UI.ValueConverters
{
    [ValueConversion(typeof(HelixCreationStatus), typeof(SolidColorBrush))]
    public class StatusToBrushConverter : IValueConverter
    {
        public static StatusToBrushConverter instance = new StatusToBrushConverter();
        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(SolidColorBrush), null, CultureInfo.CurrentCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value != null && value is HelixCreationStatus)
            {
                var status = (HelixCreationStatus)value;

                if (status == HelixCreationStatus.Success)
                {
                    // A new brush is created on each call, so no brush instance is shared between
                    // callers.
                    return new SolidColorBrush(Colors.Green);
                }
                else
                {
                    return new SolidColorBrush(Colors.Red);
                }

            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
