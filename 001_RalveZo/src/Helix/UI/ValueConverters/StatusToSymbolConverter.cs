/*
 * Maps a HelixCreationStatus to a check mark for Success and a cross for any other value. It works
 * through bindings or through the static Convert helper, which reuses one shared instance.
 * Anything else, including null, gives null, and converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.UI.ValueConverters
{
    [ValueConversion(typeof(HelixCreationStatus), typeof(string))]
    public class StatusToSymbolConverter : IValueConverter
    {
        public static StatusToSymbolConverter instance = new StatusToSymbolConverter();
        public static object Convert(object value)
        {
            return instance.Convert(value, typeof(bool), null, CultureInfo.CurrentCulture);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (value != null && value is HelixCreationStatus)
            {
                var status = (HelixCreationStatus)value;

                if (status == HelixCreationStatus.Success)
                {
                    // The check mark is followed by U+FE0F, the emoji variation selector, so it is
                    // drawn in emoji style where fonts allow.
                    return "✔\uFE0F";
                }
                else
                {
                    return "❌";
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
