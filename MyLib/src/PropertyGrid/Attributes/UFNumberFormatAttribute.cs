using System;

namespace MyLib.PropertyGrid.Attributes
{
    /// <summary>
    /// Переопределяет формат вывода числового типа в строку. Строковое представление остается универсальным.
    /// </summary>
    public class UFNumberFormatAttribute : Attribute
    {
        private string format;
        /// <summary>
        /// A .NET numeric format string, applied only when converting to display text; parsing
        /// still accepts the general form.
        /// </summary>
        public string Format
        {
            get { return this.format; }
        }

        public UFNumberFormatAttribute(string format)
        {
            this.format = format;
        }
    }
}
