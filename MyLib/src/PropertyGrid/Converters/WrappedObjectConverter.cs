using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid.Converters
{
    /// <summary>
    /// Конвертер для WrappedObjectView: отображает свойства обертки, а также свойства содержимого,
    /// перечисленные в атрибутах WrappedPropertiesAttribute.
    /// </summary>
    public class WrappedObjectConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// The collection is cached for the wrapper type, target type and attribute filter it was
        /// built for; a call that differs in any of them builds it anew.
        /// </summary>
        private PropertyDescriptorCollection properties;
        private Type[] propertiesTypes;
        private Attribute[] propertiesAttributes;
        
        #region Статический метод

        private static object UnwrapComponent(object value)
        {
            // Every component handed to the content descriptors must be a WrappedObjectView, or
            // the cast throws.
            return ((WrappedObjectView)value).Target;
        }

        #endregion


        public override PropertyDescriptorCollection
            GetProperties(ITypeDescriptorContext context, Object value, Attribute[] attributes)
        {
            object target = UnwrapComponent(value);
            Type[] types = { value.GetType(), target != null ? target.GetType() : null };
            if (this.properties != null && types.SequenceEqual(this.propertiesTypes)
                && attributes.SequenceEqual(this.propertiesAttributes))
                return this.properties;

            // Добавление обычных свойств выбранного типа.

            List<PropertyDescriptor> tempProperties = new List<PropertyDescriptor>();
            // The wrapper's own properties keep the component as is; their CopyAttributesAttribute
            // is resolved here.
            foreach (PropertyDescriptor propertyDescriptor in base.GetProperties(context, value, attributes))
                tempProperties.Add(new WrappedPropertyDescriptor(propertyDescriptor));

            // Добавление свойств содержимого, указанных в атрибутах WrappedPropertiesAttribute.

            List<String> sourcePropertyNames = new List<string>();

            // Имена из переданных атрибутов.
            foreach (Attribute attribute in attributes)
            {
                WrappedPropertiesAttribute wrappedPropertiesAttribute = attribute as WrappedPropertiesAttribute;
                if (wrappedPropertiesAttribute != null)
                    sourcePropertyNames.AddRange(wrappedPropertiesAttribute.PropertyNames);
            }
            // Имена из атрибутов самого объекта.
            foreach (Attribute attribute in TypeDescriptor.GetAttributes(value))
            {
                WrappedPropertiesAttribute wrappedPropertiesAttribute = attribute as WrappedPropertiesAttribute;
                if (wrappedPropertiesAttribute != null)
                    sourcePropertyNames.AddRange(wrappedPropertiesAttribute.PropertyNames);
            }

            // Content properties are included only when their names are listed by a
            // WrappedPropertiesAttribute, either in the filter attributes or on the object. A
            // wrapper without a target shows only its own properties.
            if (target != null)
                foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(target))
                    if (sourcePropertyNames.Contains(property.Name))
                        tempProperties.Add(new WrappedPropertyDescriptor(property, UnwrapComponent, typeof(WrappedObjectView)));

            // Определение порядка свойств в панели.

            tempProperties.Sort(TypeConverterTools.PropertyOrderingComparer.Compare);

            // The collection is created read-only, since it is cached and shared.
            this.properties = new PropertyDescriptorCollection(tempProperties.ToArray(), true);
            this.propertiesTypes = types;
            this.propertiesAttributes = attributes;
            return this.properties;            
        }
    }
}
