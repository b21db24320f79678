/*
 * An attribute that holds a maximum-length number given at construction and exposes it read-only.
 * The attribute itself applies no check to the value.
 */
using System;

namespace MyLib.PropertyGrid.Attributes
{
    /// <summary>
    /// Позволяет задать максимальную длину значения.
    /// </summary>
    public class MaxLengthAttribute : Attribute
    {
        private int maxLength;

        public int MaxLength
        {
            get { return this.maxLength; }
        }

        public MaxLengthAttribute(int maxLength)
        {
            this.maxLength = maxLength;
        }
    }
}
