/*
 * Makes string properties in a property grid offer a drop-down list when they carry
 * StandardStringValuesAttribute. All three overrides look that attribute up on
 * context.PropertyDescriptor. When it is present, the list is supported but not exclusive, so the
 * user may still type free text. Properties without the attribute fall back to StringConverter.
 */
using System;
using System.ComponentModel;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// String-конвертер, предлагающий стандартные значения из атрибута StandardStringValuesAttribute.
    /// </summary>
    public class AltStringConverter : StringConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // context and its PropertyDescriptor are dereferenced with no null check, so this
            // converter needs a grid context to call it.
            Object attribute = context.PropertyDescriptor.Attributes[typeof(StandardStringValuesAttribute)];
            if (attribute != null)
                return true;
            return base.GetStandardValuesSupported(context);
        }


        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Returning false keeps the list as suggestions only; typed values outside it are
            // still accepted.
            Object attribute = context.PropertyDescriptor.Attributes[typeof(StandardStringValuesAttribute)];
            if (attribute != null)
                return false;
            return base.GetStandardValuesSupported(context);
        }


        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            StandardStringValuesAttribute attribute =
                (StandardStringValuesAttribute)context.PropertyDescriptor.Attributes[typeof(StandardStringValuesAttribute)];
            // The attribute's Values are handed back directly as the collection the grid shows.
            if (attribute != null)
                return attribute.Values;
            return base.GetStandardValues(context);
        }
    }
}
