/*
 * Supplies the values of an enum type as an array for XAML, typically as an items source. The
 * EnumType setter accepts only enum types or nullable enums, and ProvideValue expands the type
 * when the markup is applied.
 */
using System;
using System.Windows.Markup;

namespace RalveZo.Helix.UI.MarkupExtensions
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;


        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    this._enumType = value;
                }
            }
        }

        public EnumBindingSourceExtension() { }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            Array enumValues = Enum.GetValues(actualEnumType);

            if (actualEnumType == this._enumType)
                return enumValues;

            // For a nullable enum the array is one slot longer and the values are copied from
            // index 1. Index 0 keeps the enum's default value, not null; for example, three
            // members give four entries.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
