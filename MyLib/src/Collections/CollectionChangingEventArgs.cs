/*
 * Event data for a pending collection change, which a handler can cancel through the inherited
 * Cancel flag; all three values are fixed at construction.
 */
using System;
using System.ComponentModel;

namespace MyLib.Collections
{
	public enum ChangeAction { Insert, Set, Remove, }
	
	public class CollectionChangingEventArgs<T> : CancelEventArgs
	{
		private ChangeAction action;
		public ChangeAction Action { get { return action; } }
		
		private int index;
		public int Index { get { return index; } }
		
		/// <summary>
		/// For Remove, ControlledCollection passes default(T) here.
		/// </summary>
		private T newItem;
		public T NewItem { get { return newItem; } }

		public CollectionChangingEventArgs(ChangeAction action, int index, T newItem)
		{
			this.action = action;
			this.index = index;
			this.newItem = newItem;
		}
	}
}
