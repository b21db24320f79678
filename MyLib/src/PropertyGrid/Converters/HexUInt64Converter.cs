using System.Globalization;

namespace MyLib.PropertyGrid.Converters
{
	/// <inheritdoc />
	public class HexUInt64Converter : HexConverter
	{
		/// <inheritdoc />
		protected override string Format(object value) { return "0x" + ((ulong)value).ToString("X16"); }
		/// <inheritdoc />
		protected override object Parse(string value) { return ulong.Parse(value, NumberStyles.AllowHexSpecifier); }
	}
}
