/*
 * Converts between Revit's internal length values, which are in feet, and imperial text in
 * fractional inches or in feet and fractional inches. Each method builds Revit format options with
 * a chosen unit type and rounding accuracy in place of the defaults. It then formats or parses
 * against one shared Imperial Units object. When Revit cannot parse the text, the parse methods
 * try a plain number parse and otherwise return 0.
 */
using Autodesk.Revit.DB;
using System.Windows;
using Autodesk.Revit.UI;

namespace RalveZo.Revit {
    public static class UnitUtil {
        /// <summary>
        /// Shared by every method. The Imperial system makes Format and TryParse treat values as
        /// feet-based lengths.
        /// </summary>
        static Units imperialUnits = new Units(UnitSystem.Imperial);
        static Units metricUnits = new Units(UnitSystem.Metric);
        
        /// <summary>
        /// Accuracy is in inches, so the default 1/256 rounds to the nearest 256th of an inch. The
        /// true argument asks Revit for the text form used when editing a value.
        /// </summary>
        public static string FormatFractionalInches(this double size, double precision = 1d / 256d) {
            FormatValueOptions opts = new FormatValueOptions();
            FormatOptions options = opts.GetFormatOptions();
            // Without UseDefault set to false, Revit would keep the Units defaults and not use the
            // accuracy and unit type set here.
            options.UseDefault = false;
            options.Accuracy = precision;
            options.SetUnitTypeId(UnitTypeId.FractionalInches);
            opts.SetFormatOptions(options);
            return UnitFormatUtils.Format(imperialUnits, SpecTypeId.Length, size, true, opts);
        }

        public static string FormatFractionalFeetInches(double size, double precision = 1d / 16d) {
            FormatValueOptions opts = new FormatValueOptions();
            FormatOptions options = opts.GetFormatOptions();
            options.UseDefault = false;
            options.Accuracy = precision; //16th inch
            options.SetUnitTypeId(UnitTypeId.FeetFractionalInches);
            opts.SetFormatOptions(options);
            return UnitFormatUtils.Format(imperialUnits, SpecTypeId.Length, size, true, opts);
        }

        public static double ParseFeetFromFracInches(string size, double precision = 1d/16d) {
            ValueParsingOptions opts = new ValueParsingOptions();
            FormatOptions options = opts.GetFormatOptions();
            options.UseDefault = false;
            options.Accuracy = precision; //16th inch
            options.SetUnitTypeId(UnitTypeId.FractionalInches);
            opts.SetFormatOptions(options);
            // Revit's parse rejects negative lengths, so they fall through to the number parse
            // below.
            opts.AllowedValues = AllowedValues.NonNegative;
            
            bool isSuccess = UnitFormatUtils.TryParse(imperialUnits, SpecTypeId.Length, size, opts, out double res);
            if (isSuccess) return res;
            else {
                // A bare number that Revit rejected is returned as written, with no conversion
                // from inches to feet.
                bool isNumber = double.TryParse(size, out double number);
                if (isNumber) return number;
                return 0;
            }
            
        }

        public static double ParseFeetFromFracFeetInches(string size, double precision = 1d/16d) {
            ValueParsingOptions opts = new ValueParsingOptions();
            FormatOptions options = opts.GetFormatOptions();
            options.UseDefault = false;
            options.Accuracy = precision; //16th inch
            options.SetUnitTypeId(UnitTypeId.FeetFractionalInches);
            opts.SetFormatOptions(options);
            
            // This parse has no NonNegative limit, unlike the inch parser.
            bool isSuccess = UnitFormatUtils.TryParse(imperialUnits, SpecTypeId.Length, size, opts, out double res);
            if (isSuccess) return res;
            else {
                bool isNumber = double.TryParse(size, out double number);
                if (isNumber) return number;
                return 0;
            }
        }
    }


}
