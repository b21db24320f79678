/*
 * Lets a property grid edit numbers as hexadecimal text. HexConverter trims whitespace and an
 * optional 0x or 0X prefix, then passes the rest to the subclass's Parse. It sends every
 * conversion to string to the subclass's Format. HexByteConverter supplies the byte case.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace MyLib.PropertyGrid.Converters
{
	public abstract class HexConverter : TypeConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			if (sourceType == typeof(string))
			{
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				string str = ((string)value).Trim();
				// The length check keeps str[1] in range, so " 0x1F " becomes "1F" while a lone
				// "0" is passed on unchanged.
				if (str.Length > 1 && str[0] == '0' && Char.ToLower(str[1]) == 'x')
				{
					str = str.Substring(2, str.Length - 2);
				}
				return Parse(str);
			}
			return base.ConvertFrom(context, culture, value);
		}
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string))
			{
				return Format(value);
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		protected abstract string Format(object value);
		protected abstract object Parse(string value);
	}
	public class HexByteConverter : HexConverter
	{
		protected override string Format(object value)
		{
			// Always prefix plus two uppercase digits: 10 gives "0x0A".
			return "0x" + ((byte)value).ToString("X2");
		}
		protected override object Parse(string value)
		{
			// AllowHexSpecifier accepts hex digits only, with no prefix, which is why ConvertFrom
			// strips it first.
			return byte.Parse(value, NumberStyles.AllowHexSpecifier);
		}
	}
}
