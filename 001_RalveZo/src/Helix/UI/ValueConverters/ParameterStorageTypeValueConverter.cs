using System;
using System.Windows.Data;
using System.Globalization;
using Autodesk.Revit.DB;
using RalveZo.Helix.Revit.Models;

namespace RalveZo.Helix.UI.ValueConverters
{
    public class ParameterStorageTypeValueConverter : IMultiValueConverter
    {
        private ParameterViewModel parameterViewModel;
        /// <summary>
        /// Shared by all instances and must be set before any conversion runs.
        /// </summary>
        public static Units DocumentUnits { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-double first value counts as 0. Without a ParameterViewModel the raw number is
            // returned unformatted.
            double number = (values[0] is double f) ? f : 0;
            var viewModel = values[1] as ParameterViewModel;
            if(viewModel == null) return number;

            // Kept so that ConvertBack can parse with the same unit and return the view model as
            // the second binding value.
            parameterViewModel = viewModel;
            return UnitFormatUtils.Format(DocumentUnits, parameterViewModel.UnitTypeId, number, false);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Values that are not strings are passed back unchanged.
            if(!(value is string stringValue)) return new object[] { value, parameterViewModel };
            // Convert never had a view model to parse with, so the view keeps its state.
            if(parameterViewModel == null) return null;

            bool result = UnitFormatUtils.TryParse(DocumentUnits, parameterViewModel.UnitTypeId, stringValue,
                out var outValue);

            if(result) return new object[] { outValue, parameterViewModel };

            //will revert back to default original state of the view if invalid value passed
            return null;
        }
    }
}
