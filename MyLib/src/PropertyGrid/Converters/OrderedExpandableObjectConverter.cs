/*
 * Expandable-object converter that returns the base property descriptors sorted by
 * TypeConverterTools.DefaultPropertyOrderingComparer.
 */
using System.ComponentModel;

namespace MyLib.PropertyGrid.Converters
{
    public class OrderedExpandableObjectConverter : ExpandableObjectConverter
    {
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, System.Attribute[] attributes)
        {
            return base.GetProperties(context, value, attributes)
                .Sort(TypeConverterTools.DefaultPropertyOrderingComparer);
        }
    }
}
