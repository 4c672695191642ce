using System;
using System.Windows.Data;
using System.Globalization;

namespace RalveZo.Helix.UI.ValueConverters
{
    /// <summary>
    /// Value converter that maps a boolean flag to the name of an icon.
    /// </summary>
    public class ParameterTypeToIconConverter : IValueConverter
    {
        /// <summary>
        /// Convert a boolean flag to the corresponding icon name.
        /// </summary>
        /// <param name="value">boolean flag typecasted to object.</param>
        /// <param name="targetType">target type ( unused ).</param>
        /// <param name="parameter">parameter to pass to converter ( unused ).</param>
        /// <param name="culture">culture info ( unused ).</param>
        /// <returns>icon name, or null if the value is not a boolean.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and non-bool input return null here instead of throwing.
            if (value is bool boolValue)
            {
                return boolValue ? "AlphaTBox" : "AlphaIBox";
            }
            return null;

        }

        /// <summary>
        /// Converting back is not supported; always returns null.
        /// </summary>
        /// <param name="value">source value ( unused ).</param>
        /// <param name="targetType">target type ( unused ).</param>
        /// <param name="parameter">parameter to pass to convert ( unused ).</param>
        /// <param name="culture">culture info ( unused ).</param>
        /// <returns>null.</returns>
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {

            return null;
        }
    }
}
