using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid
{
    /// <summary>
    /// PropertyDescriptor-обертка, использующаяся в модифицированном PropertyGrid.
    /// <para>Перед обращением к свойству компонент преобразуется делегатом UnwrapDelegate.</para>
    /// </summary>
    public class WrappedPropertyDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Maps the component the property grid passes in to the object that actually owns the
        /// property.
        /// </summary>
        public delegate object UnwrapDelegate(Object component);

        /// <summary>
        /// Заменяемый PropertyDescriptor, которому делегируются обращения к свойству.
        /// </summary>
        private PropertyDescriptor target;

        private UnwrapDelegate unwrap;

        /// <summary>
        /// Тип компонента, к которому относится обертка (например, WrappedObjectView).
        /// <para>"The 'ComponentType' must be the class or interface that declares this member."</para>
        /// </summary>
        private Type componentType;

        #region Конструкторы

        /// <summary>
        /// Used for properties of the wrapped content: calls are unwrapped, while ComponentType
        /// reports the wrapper type.
        /// </summary>
        public WrappedPropertyDescriptor(PropertyDescriptor propertyDescriptor, UnwrapDelegate unwrapDelegate, Type componentType)
            : base(propertyDescriptor)
        {
            this.target = propertyDescriptor;
            this.unwrap = unwrapDelegate;
            this.componentType = componentType;
        }

        /// <summary>
        /// Обертка для свойства с содержимым. При создании наследуются его атрибуты.
        /// </summary>
        public WrappedPropertyDescriptor(PropertyDescriptor propertyDescriptor)
            : base(propertyDescriptor)
        {
            this.target = propertyDescriptor;
            // The wrapper's own properties are called on the component unchanged.
            this.unwrap = defaultUnwrap;
            this.componentType = propertyDescriptor.ComponentType;

            // Runs after base(propertyDescriptor) has copied the attributes, which AttributeArray
            // then exposes.
            InheritAttributes();
        }

        #endregion

        #region Статическое свойство

        /// <summary>
        /// Делегат, возвращающий параметр без изменений.
        /// </summary>
        private static UnwrapDelegate defaultUnwrap = (object x) => x;

        #endregion      

        #region Приватные методы

        /// <summary>
        /// Заменяет атрибут CopyAttributesAttribute атрибутами свойства, на которое он указывает.
        /// </summary>
        private void InheritAttributes()
        {
            // Найти атрибут копирования, если он есть.

            int copyIndex = Array.FindIndex(this.AttributeArray, (Attribute x) => x is CopyAttributesAttribute);
            if (copyIndex < 0)
                return;
            CopyAttributesAttribute copyAttribute = (CopyAttributesAttribute)this.AttributeArray[copyIndex];
            
            // Удалить атрибут и получить список оставшихся.

            List<Attribute> attributes = new List<Attribute>(this.AttributeArray);
            // The marker attribute is removed so that it does not appear among the final
            // attributes.
            attributes.RemoveAt(copyIndex);

            // Добавление атрибутов копируемого свойства.

            PropertyInfo sourceProperty = copyAttribute.ClassType.GetProperty(copyAttribute.PropertyName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            foreach (object customAttribute in sourceProperty.GetCustomAttributes(true))
            {
                Attribute attribute = customAttribute as Attribute;
                if (attribute != null)
                    attributes.Add(attribute);
            }

            // Обновление массива атрибутов в обертке.

            this.AttributeArray = attributes.ToArray();
        }

        #endregion

        #region Переопределения и делегирование PropertyDescriptor

        public override Type ComponentType
        {
            get { return componentType; }
        }

        public override bool CanResetValue(object component)
        {
            return target.CanResetValue(unwrap(component));
        }

        public override object GetValue(object component)
        {
            return target.GetValue(unwrap(component));
        }

        public override bool IsReadOnly
        {
            // Read-only status and type come from the wrapped descriptor and are not affected by
            // unwrapping.
            get { return target.IsReadOnly; }
        }

        public override Type PropertyType
        {
            get { return target.PropertyType; }
        }

        public override void ResetValue(object component)
        {
            target.ResetValue(unwrap(component));
        }

        public override void SetValue(object component, object value)
        {
            target.SetValue(unwrap(component), value);
        }

        public override bool ShouldSerializeValue(object component)
        {
            return target.ShouldSerializeValue(unwrap(component));
        }

        #endregion
    }
}
