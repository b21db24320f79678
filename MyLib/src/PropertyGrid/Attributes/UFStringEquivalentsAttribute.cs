/*
 * Attribute that holds a fixed, read-only list of alternative strings given as constructor
 * arguments; the list wraps the passed array rather than copying it.
 */
using System;
using System.Collections.ObjectModel;

namespace MyLib.PropertyGrid.Attributes
{
    public class UFStringEquivalentsAttribute : Attribute
    {
        private ReadOnlyCollection<string> equivalents;

        public ReadOnlyCollection<string> Equivalents { get { return this.equivalents; } }

        public UFStringEquivalentsAttribute(params string[] equivalents)
        {
            this.equivalents = new ReadOnlyCollection<string>(equivalents);
        }
    }
}
