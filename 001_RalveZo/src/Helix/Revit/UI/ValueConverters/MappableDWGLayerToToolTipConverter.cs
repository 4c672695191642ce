/*
 * Picks a tooltip from the same two booleans, find center line and find each side. It gives the
 * width-range text when either is true, or when the inputs are not both bools. Only when both are
 * false does it give the unavailable message. ConvertBack throws, so the binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit.UI.ValueConverters
{
    [ValueConversion(typeof(MappableDWGLayerViewModel), typeof(bool))]
    public class MappableDWGLayerToToolTipConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value[0] is bool findCenterLine &&
                value[1] is bool findEachSide)
            {
                if (findCenterLine)
                    return "Map family type with a set of width ranges";

                if (findEachSide)
                    return "Map family type with a set of width ranges";

                return "Unavailable if find center line is off";
            }

            return "Map family type with a set of width ranges";
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
