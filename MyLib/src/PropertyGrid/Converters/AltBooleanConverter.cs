/*
 * Lets a bool property show and accept two custom strings instead of True and False, read per
 * property from a UFStringEquivalentsAttribute. Conversions without that attribute, or with other
 * text, go through BooleanConverter unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// Логический тип, отображаемый двумя строками атрибута <see cref="UFStringEquivalentsAttribute"/>
    /// свойства: первая соответствует false, вторая - true.
    /// </summary>
    public class AltBooleanConverter : BooleanConverter
    {
        /// <summary>
        /// The attribute is found through the context's property descriptor. Calls without a
        /// context, such as a bare ConvertToString, get null here and fall back to the base
        /// behaviour.
        /// </summary>
        private static UFStringEquivalentsAttribute GetEquivalents(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null)
                return null;
            return (UFStringEquivalentsAttribute)context.PropertyDescriptor.Attributes[typeof(UFStringEquivalentsAttribute)];
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            UFStringEquivalentsAttribute equivalents = GetEquivalents(context);
            if (value is string && equivalents != null)
            {
                int index = equivalents.Equivalents.IndexOf(((string)value).Trim());
                // Only a match at position 0 or 1 is taken, so unmatched text such as "True" still
                // parses through the base class.
                if (index == 0 || index == 1)
                    return index == 1;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            UFStringEquivalentsAttribute equivalents = GetEquivalents(context);
            if (destinationType == typeof(string) && value is bool && equivalents != null)
                return equivalents.Equivalents[(bool)value ? 1 : 0];
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
