/*
 * Holds two WPF enum helpers: a converter that checks a radio-style button when the bound
 * FamilyTypeSelectionMode equals the mode given as the binding parameter, and an EnumConverter
 * that shows an enum value's Description attribute text instead of its member name. Checking a
 * button sends that button's mode back to the source, so a group of buttons bound to one property
 * behaves as a single choice.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using RalveZo.Helix.Revit.UI.Helpers.Enum;

namespace RalveZo.Helix.Revit.UI.ValueConverters
{
    [ValueConversion(typeof(FamilyTypeSelectionMode), typeof(bool))]
    public class SelectionFamilyTypeModeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both the value and the converter parameter must be typed enum values; a parameter
            // written as a plain string in XAML is not a FamilyTypeSelectionMode, so the result is
            // false.
            if (value is FamilyTypeSelectionMode currentMode &&
                parameter is FamilyTypeSelectionMode buttonMode)
            {
                return currentMode == buttonMode;
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Checking a button writes its mode back; unchecking one writes nothing.
            return value is true && parameter is FamilyTypeSelectionMode buttonMode ? buttonMode : DependencyProperty.UnsetValue;
        }
    }
}

namespace RalveZo.Helix.Revit.UI.Helpers.Enum
{
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type)
            : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                if (value != null)
                {
                    // The field is looked up by the value's name, so a value that is not a single
                    // defined member, such as combined flags or a cast number, finds no field and
                    // ends as an empty string.
                    FieldInfo fieldInfo =
                        value.GetType().GetField(value.ToString());
                    if (fieldInfo != null)
                    {
                        var attributes = (DescriptionAttribute[])fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
                        // A missing or empty Description falls back to the member name.
                        return ((attributes.Length > 0) && (!string.IsNullOrEmpty(attributes[0].Description)))
                            ? attributes[0].Description
                            : value.ToString();
                    }
                }

                return string.Empty;
            }

            // Destination types other than string keep the standard EnumConverter behaviour.
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
