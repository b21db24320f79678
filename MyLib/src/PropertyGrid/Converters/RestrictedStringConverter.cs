using System.Globalization;
using System.ComponentModel;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// Позволяет преобразовывать строки к строкам с заданной длиной, оформленной атрибутом MaxLength.
    /// </summary>
    public class RestrictedStringConverter : StringConverter
    {
        /// <summary>
        /// Преобразует данное значение в тип данного конвертера.
        /// </summary>
        /// <param name="context">Контекст, который может быть использован для извлечения
        /// дополнительной информации о среде, из которой осуществляется это преобразование.</param>
        /// <param name="culture">Контекст языка и региональных стандартов.</param>
        /// <param name="value">Значение для приведения к типу данного конвертера.</param>
        /// <returns>Объект, который представляет значение, приведённое к типу данного
        /// конвертера.</returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string stringValue = (string)value;
                // Requires a context and a MaxLengthAttribute on the property; without either one
                // this line throws NullReferenceException.
                Attributes.MaxLengthAttribute maxLengthAttribute =
                    (Attributes.MaxLengthAttribute)context.PropertyDescriptor.Attributes[
                    typeof(Attributes.MaxLengthAttribute)];
                // Longer input is silently cut to MaxLength rather than rejected.
                if (stringValue.Length > maxLengthAttribute.MaxLength)
                    return stringValue.Substring(0, maxLengthAttribute.MaxLength);
                else
                    return stringValue;
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
