using System;
using System.Collections.ObjectModel;

namespace MyLib.PropertyGrid.Attributes
{
    /// <summary>
    /// Используется для создания свойства, все подсвойства которого будут считаться
    /// раскрытыми распространёнными конвертерами.
    /// Такое свойство будет представлено как плоский список подсвойств и отображена только соответствующая
    /// вкладка свойства.
    /// </summary>
    public class WrappedPropertiesAttribute : Attribute
    {
        private ReadOnlyCollection<string> propertyNames;
        /// <summary>
        /// Получает список имён подсвойств, объявленных свойством. Список может быть пустым.
        /// </summary>
        public ReadOnlyCollection<string> PropertyNames { get { return propertyNames; } }

        /// <summary>
        /// Создаёт экземпляр класса, представляющего атрибут, позволяющий свойству быть
        /// развёрнутым распространёнными конвертерами.
        /// </summary>
        /// <param name="propertyNames">Имена подсвойств, объявленных свойством. Это имена из класса
        /// его типа (не типа свойства). Список может быть пустым.</param>
        public WrappedPropertiesAttribute(params string[] propertyNames)
        {
            // Array.AsReadOnly wraps the array without copying it; a null argument throws here.
            this.propertyNames = Array.AsReadOnly(propertyNames);
        }
    }
}
