/*
 * Provides a shared comparer for sorting property descriptors: those with an OrderAttribute come
 * first in ascending weight, and the rest follow in ordinal display-name order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using MyLib.Collections;
using MyLib.PropertyGrid.Attributes;

namespace MyLib.PropertyGrid
{
    public static class TypeConverterTools
    {
        public static readonly PropertyOrderingComparer DefaultPropertyOrderingComparer = new PropertyOrderingComparer();

        public class PropertyOrderingComparer : IComparer
        {
            /// <summary>
            /// Equal weights return 0 without comparing names. Example: weights 1 and 5 give -1,
            /// and an ordered descriptor against an unordered one gives -1.
            /// </summary>
            public static int Compare(PropertyDescriptor x, PropertyDescriptor y)
            {
                var xattr = (OrderAttribute)x.Attributes[typeof(OrderAttribute)];
                var yattr = (OrderAttribute)y.Attributes[typeof(OrderAttribute)];

                if (xattr != null)
                {
                    if (yattr == null)
                        return -1;
                    else if (xattr.Weight < yattr.Weight)
                        return -1;
                    else if (xattr.Weight > yattr.Weight)
                        return 1;
                    else
                        return 0;
                }
                else if (yattr != null)
                {
                    return 1;
                }

                // Reached only when neither descriptor has an OrderAttribute; ordinal comparison
                // puts "Zeta" before "alpha" because uppercase letters have lower code points.
                return StringComparer.Ordinal.Compare(x.DisplayName, y.DisplayName);
            }
            /// <summary>
            /// Non-generic entry point for IComparer users such as ArrayList.Sort; an argument that
            /// is not a PropertyDescriptor throws InvalidCastException.
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                return Compare((PropertyDescriptor)x, (PropertyDescriptor)y);
            }
        }
    }
}
