/*
 * Carries the details of one collection change to event handlers: the kind of change, the position
 * involved and the item previously held there. All three are fixed by the constructor and can only
 * be read afterwards.
 */
using System;

namespace MyLib.Collections
{
    /// <summary>
    /// Аргументы события изменения состояния коллекции.
    /// </summary>
    /// <typeparam name="T">Тип элемента.</typeparam>
    public class CollectionChangedEventArgs<T> : EventArgs
    {
        private ChangeAction action;
        private int index;
        private T oldItem;

        public ChangeAction Action
        {
            get { return action; }
        }
        public int Index
        {
            get { return index; }
        }
        public T OldItem
        {
            get { return oldItem; }
        }


        /// <summary>
        /// Values are stored exactly as passed; nothing checks that index is in range or fits the
        /// action.
        /// </summary>
        public CollectionChangedEventArgs(ChangeAction action, int index, T oldItem)
        {
            this.action = action;
            this.index = index;
            this.oldItem = oldItem;
        } 
    }
}
