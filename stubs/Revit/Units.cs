// Stand-in for the Revit API (RevitAPI.dll): units, and formatting and parsing lengths as feet and
// fractional inches. Lengths are kept in feet, as Revit does. Revit can't be had here.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.Revit.DB
{
    public static class SpecTypeId
    {
        public static ForgeTypeId Length => new ForgeTypeId("autodesk.spec.aec:length-2.0.0");
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Inches => new ForgeTypeId("autodesk.unit.unit:inches-1.0.1");
        public static ForgeTypeId FractionalInches => new ForgeTypeId("autodesk.unit.unit:fractionalInches-1.0.0");
        public static ForgeTypeId FeetFractionalInches => new ForgeTypeId("autodesk.unit.unit:feetFractionalInches-1.0.0");
    }

    public enum AllowedValues { All = 0, Positive = 1, NonNegative = 2 }

    public class FormatOptions
    {
        private ForgeTypeId _unit = UnitTypeId.FeetFractionalInches;
        public FormatOptions() { }
        public FormatOptions(ForgeTypeId unitTypeId) { _unit = unitTypeId; UseDefault = false; }
        public bool UseDefault { get; set; } = true;
        public double Accuracy { get; set; } = 1.0 / 256;
        public ForgeTypeId GetUnitTypeId() => _unit;
        public void SetUnitTypeId(ForgeTypeId unitTypeId) => _unit = unitTypeId;
    }

    public class Units
    {
        private FormatOptions _length;
        /// <summary>
        /// The unit system is ignored here: lengths always show in feet and fractional inches to
        /// 1/256", whereas Revit's metric units show lengths in millimetres.
        /// </summary>
        public Units(UnitSystem unitSystem) { _length = new FormatOptions(UnitTypeId.FeetFractionalInches) { Accuracy = 1.0 / 256 / 12 }; }
        /// <summary>
        /// Gives the same length options whatever spec is asked for, whereas Revit keeps separate
        /// format options for each spec.
        /// </summary>
        public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) => _length;
    }

    public class FormatValueOptions
    {
        private FormatOptions _options = new FormatOptions();
        public FormatOptions GetFormatOptions() => _options;
        public void SetFormatOptions(FormatOptions options) => _options = options;
    }

    public class ValueParsingOptions
    {
        private FormatOptions _options = new FormatOptions();
        public AllowedValues AllowedValues { get; set; } = AllowedValues.All;
        public FormatOptions GetFormatOptions() => _options;
        public void SetFormatOptions(FormatOptions options) => _options = options;
    }

    public static class UnitFormatUtils
    {
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) =>
            Format(units, specTypeId, value, forEditing, new FormatValueOptions());

        /// <summary>A length in feet as the user sees it: 1' - 6 1/2" in feet and inches, 18 1/2" in fractional inches.</summary>
        public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing, FormatValueOptions options)
        {
            var format = options.GetFormatOptions().UseDefault ? units.GetFormatOptions(specTypeId) : options.GetFormatOptions();
            // Any unit other than feet and fractional inches is shown as fractional inches, and
            // forEditing is ignored; Revit formats each unit in its own way, such as decimal
            // inches or millimetres.
            bool feetAndInches = format.GetUnitTypeId() == UnitTypeId.FeetFractionalInches;
            // Accuracy is in the display unit: feet for feet and inches, inches for fractional inches.
            double stepInches = feetAndInches ? format.Accuracy * 12 : format.Accuracy;
            return FormatInches(value * 12, stepInches, feetAndInches);
        }


        private static string FormatInches(double inches, double stepInches, bool feetAndInches)
        {
            string sign = inches < 0 ? "-" : "";
            long denominator = stepInches > 0 ? (long)Math.Round(1 / stepInches) : 256;
            if (denominator < 1) denominator = 1;
            long steps = (long)Math.Round(Math.Abs(inches) * denominator);
            long feet = feetAndInches ? steps / (12 * denominator) : 0;
            steps -= feet * 12 * denominator;
            long whole = steps / denominator, numerator = steps % denominator, d = denominator;
            long g = Gcd(numerator, d);
            if (numerator > 0) { numerator /= g; d /= g; }
            string inchText = numerator == 0 ? whole.ToString(CultureInfo.InvariantCulture) :
                (whole > 0 ? whole + " " : "") + numerator + "/" + d;
            return feetAndInches ? $"{sign}{feet}' - {inchText}\"" : $"{sign}{inchText}\"";
        }

        private static long Gcd(long a, long b) => b == 0 ? Math.Max(a, 1) : Gcd(b, a % b);

        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, out double value) =>
            TryParse(units, specTypeId, stringToParse, new ValueParsingOptions(), out value);

        /// <summary>Reads feet and inches (1' - 6 1/2", 6 1/2", 1'); a bare number is in the display unit. Gives feet.</summary>
        public static bool TryParse(Units units, ForgeTypeId specTypeId, string stringToParse, ValueParsingOptions options, out double value)
        {
            var format = options.GetFormatOptions().UseDefault ? units.GetFormatOptions(specTypeId) : options.GetFormatOptions();
            // Only feet-and-inches notation is read, so text with another unit symbol, such as 300
            // mm, fails here, whereas Revit accepts it.
            bool inchUnit = format.GetUnitTypeId() == UnitTypeId.FractionalInches || format.GetUnitTypeId() == UnitTypeId.Inches;
            if (!TryParseLength(stringToParse, inchUnit, out value)) return false;
            if (options.AllowedValues == AllowedValues.NonNegative && value < 0) return false;
            if (options.AllowedValues == AllowedValues.Positive && value <= 0) return false;
            return true;
        }

        internal static bool TryParseLength(string text, out double feet) => TryParseLength(text, false, out feet);

        private static readonly Regex Length = new Regex(
            @"^\s*(?<sign>-)?\s*(?:(?<ft>\d+(?:\.\d+)?)\s*'\s*-?\s*)?(?:(?<in>\d+(?:\.\d+)?)?\s*(?:(?<num>\d+)\s*/\s*(?<den>\d+))?\s*(?<mark>""|in)?)?\s*$");

        private static bool TryParseLength(string text, bool bareIsInches, out double feet)
        {
            feet = 0;
            if (string.IsNullOrWhiteSpace(text)) return false;
            var m = Length.Match(text);
            if (!m.Success || !(m.Groups["ft"].Success || m.Groups["in"].Success || m.Groups["num"].Success)) return false;
            double inches = (m.Groups["in"].Success ? double.Parse(m.Groups["in"].Value, CultureInfo.InvariantCulture) : 0)
                + (m.Groups["num"].Success ? double.Parse(m.Groups["num"].Value, CultureInfo.InvariantCulture) / double.Parse(m.Groups["den"].Value, CultureInfo.InvariantCulture) : 0);
            bool marked = m.Groups["ft"].Success || m.Groups["mark"].Success || m.Groups["num"].Success;
            feet = (m.Groups["ft"].Success ? double.Parse(m.Groups["ft"].Value, CultureInfo.InvariantCulture) : 0)
                + (marked || bareIsInches ? inches / 12 : inches);
            if (m.Groups["sign"].Success) feet = -feet;
            return true;
        }
    }
}
