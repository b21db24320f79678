/*
 * Maps each member of the enum T to the text of the UFStringEquivalentAttribute on its field, both
 * when showing a value and when parsing typed text. Members without the attribute, and text that
 * matches no attribute, are handled by EnumConverter by member name.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// Перечисление, каждое значение которого отображается строкой атрибута
    /// <see cref="UFStringEquivalentAttribute"/> своего поля.
    /// </summary>
    /// <typeparam name="T">Тип перечисления.</typeparam>
    public class AltEnumConverter<T> : EnumConverter
    {
        public AltEnumConverter()
            : base(typeof(T))
        { }

        /// <summary>
        /// Returns null for a field without the attribute, and null never equals the trimmed input,
        /// since Trim never returns null.
        /// </summary>
        private static string GetEquivalent(FieldInfo field)
        {
            UFStringEquivalentAttribute attribute =
                (UFStringEquivalentAttribute)Attribute.GetCustomAttribute(field, typeof(UFStringEquivalentAttribute));
            return attribute == null ? null : attribute.Equivalent;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string)
            {
                string text = ((string)value).Trim();
                // Public static fields of an enum are its members, and the first whose attribute
                // text equals the trimmed input wins. With "выкл" this yields Off, while "Other"
                // finds no match and reaches the base parser.
                foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (GetEquivalent(field) == text)
                        return field.GetValue(null);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                // GetName gives null for a value with no named member, such as an undefined
                // number, and such values are formatted by the base class.
                string name = Enum.GetName(typeof(T), value);
                string equivalent = name == null ? null : GetEquivalent(typeof(T).GetField(name));
                if (equivalent != null)
                    return equivalent;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
