/*
 * Converts ushort values to and from hex text: Format writes 0x and four uppercase digits, so 10
 * becomes 0x000A, and Parse reads the hex digits.
 */
namespace MyLib.PropertyGrid.Converters
{
    public class HexUInt16Converter : HexConverter
    {
        protected override string Format(object value)
        {
            return "0x" + ((ushort)value).ToString("X4");
        }

        protected override object Parse(string value)
        {
            return ushort.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier);
        }

    }
}
