/*
 * Decides whether multiple mode is available from two bound booleans, find center line and find
 * each side. It is true when either is true and false only when both are false. When either input
 * is not a bool, such as an unset value while bindings resolve, it returns true. ConvertBack
 * throws, so the binding is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.Revit.UI.ValueConverters
{
    [ValueConversion(typeof(MappableDWGLayerViewModel), typeof(bool))]
    public class MappableDWGLayerToIsMultipleModeAvailableConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value[0] is bool findCenterLine &&
                value[1] is bool findEachSide)
            {
                if (findCenterLine)
                    return true;

                if (findEachSide)
                    return true;

                return false;
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
