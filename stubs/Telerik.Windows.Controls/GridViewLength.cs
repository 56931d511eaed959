// Stand-in for Telerik UI for WPF (not served): a grid column width and its string converter.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Telerik.Windows.Controls
{
    public enum GridViewLengthUnitType { Auto, Pixel, SizeToCells, SizeToHeader, Star }

    public struct GridViewLength
    {
        public GridViewLength(double value, GridViewLengthUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public static GridViewLength Auto => new GridViewLength(1, GridViewLengthUnitType.Auto);

        public double Value { get; }

        public GridViewLengthUnitType UnitType { get; }

        public string ToString(IFormatProvider provider)
        {
            switch (UnitType)
            {
                case GridViewLengthUnitType.Pixel: return Value.ToString(provider);
                case GridViewLengthUnitType.Star: return Value == 1 ? "*" : Value.ToString(provider) + "*";
                default: return UnitType.ToString();
            }
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    public class GridViewLengthConverter : TypeConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (!(value is string text)) return base.ConvertFrom(context, culture, value);
            text = text.Trim();
            foreach (GridViewLengthUnitType unit in new[] { GridViewLengthUnitType.Auto, GridViewLengthUnitType.SizeToCells, GridViewLengthUnitType.SizeToHeader })
            {
                if (string.Equals(text, unit.ToString(), StringComparison.OrdinalIgnoreCase)) return new GridViewLength(1, unit);
            }
            if (text.EndsWith("*"))
            {
                var factor = text.Substring(0, text.Length - 1);
                return new GridViewLength(factor.Length == 0 ? 1 : double.Parse(factor, culture), GridViewLengthUnitType.Star);
            }
            return new GridViewLength(double.Parse(text, culture), GridViewLengthUnitType.Pixel);
        }
    }
}
