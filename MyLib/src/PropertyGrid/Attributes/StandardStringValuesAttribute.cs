/*
 * Wraps the strings passed to the attribute once, at construction, in a
 * TypeConverter.StandardValuesCollection that the Values getter hands out unchanged on every read.
 */
using System;
using System.ComponentModel;

namespace MyLib.PropertyGrid.Attributes
{
    /// <summary>
    /// Задаёт список стандартных строковых значений свойства для <see cref="MyLib.PropertyGrid.Converters.AltStringConverter"/>.
    /// </summary>
    public class StandardStringValuesAttribute : Attribute
    {
        private TypeConverter.StandardValuesCollection values;

        public TypeConverter.StandardValuesCollection Values
        {
            get { return this.values; }
        }

        public StandardStringValuesAttribute(params string[] values)
        {
            // With no arguments the params array is empty, giving an empty collection.
            this.values = new TypeConverter.StandardValuesCollection(values);
        }
    }
}
