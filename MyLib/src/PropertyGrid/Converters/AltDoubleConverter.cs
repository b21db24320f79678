/*
 * Extends DoubleConverter so typed text accepts either a comma or a period as the decimal mark.
 * When a value is shown as text, it uses the format string from a UFNumberFormatAttribute on the
 * edited property if one is present.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MyLib.PropertyGrid.Attributes;
namespace MyLib.PropertyGrid.Converters
{
	public class AltDoubleConverter : DoubleConverter
	{
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				string str = (string)value;
				// Turns the other mark into the culture's separator: with "." as separator "3,5"
				// becomes "3.5", otherwise "3.5" becomes "3,5".
				if (culture.NumberFormat.NumberDecimalSeparator == ".")
				{
					return base.ConvertFrom(context, culture, str.Replace(',', '.'));
				}
				else
				{
					return base.ConvertFrom(context, culture, str.Replace('.', ','));
				}
			}
			else
			{
				return base.ConvertFrom(context, culture, value);
			}
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			// The attribute can only be found through a property descriptor; without one, or
			// without the attribute, DoubleConverter formats the value.
			if (destinationType == typeof(string) && context != null && context.PropertyDescriptor != null)
			{
				UFNumberFormatAttribute format = (UFNumberFormatAttribute)context.PropertyDescriptor.Attributes[typeof(UFNumberFormatAttribute)];
				if (format != null)
				{
					return ((double)value).ToString(format.Format);
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
