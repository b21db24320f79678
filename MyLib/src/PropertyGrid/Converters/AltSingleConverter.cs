using System;
using System.ComponentModel;
using System.Globalization;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// Числовой тип с альтернативным порядком разделителей (точка или запятая) и переопределяемым форматом отображения чисел.
    /// </summary>
    public class AltSingleConverter : SingleConverter
    {
        /// <summary>
        /// Both '.' and ',' are accepted as the decimal separator by swapping in the culture's own
        /// separator before parsing. A string with thousands separators would be altered too.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            if (value is string)
            {
                string val = (string)value;
                if (culture.NumberFormat.NumberDecimalSeparator == ".")
                    return base.ConvertFrom(context, culture, val.Replace(',', '.'));
                else
                    return base.ConvertFrom(context, culture, val.Replace('.', ','));
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String) && context != null && context.PropertyDescriptor != null)
            {
                // The attribute is read only when a context with a PropertyDescriptor is given;
                // value is unboxed as float.
                UFNumberFormatAttribute format = (UFNumberFormatAttribute)context.PropertyDescriptor.Attributes[typeof(UFNumberFormatAttribute)];
                if (format != null)
                    return ((float)value).ToString(format.Format);
            }
            
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
