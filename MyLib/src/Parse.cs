/*
 * Parses a double using the current culture. A ',' or '.' is first turned into whichever of the
 * two the culture uses as decimal separator, so both spellings parse; any other separator leaves
 * the string unchanged.
 */
using System;
using System.Globalization;

namespace MyLib
{
    public static class Parse
    {
        public static bool ToDouble(string s, out double result)
        {
            NumberFormatInfo fi = CultureInfo.CurrentCulture.NumberFormat;
            if (fi.NumberDecimalSeparator == ".")
                s = s.Replace(',', '.');
            if (fi.NumberDecimalSeparator == ",")
                s = s.Replace('.', ',');
            return Double.TryParse(s, out result);
        }
    }
}
