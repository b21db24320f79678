using System;

namespace MyLib.PropertyGrid.Attributes
{
    /// <summary>
    /// Позволяет задать позицию элемента.
    /// </summary>
    public class OrderAttribute : Attribute
    {
        /// <summary>
        /// Порядок элемента.
        /// </summary>
        private int weight;

        /// <summary>
        /// A larger or smaller weight only matters relative to other elements compared by the
        /// ordering comparer.
        /// </summary>
        public int Weight
        {
            get { return this.weight; }
        }

        public OrderAttribute(int weight)
        {
            this.weight = weight;
        }
    }
}
