using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;

namespace MyLib.Collections
{
	public partial class ControlledCollection<T>
	{
		/// <summary>
		/// Occurs immediately before item will be changed.
		/// To cancel event, set event argument Cancel to true
		/// </summary>
		public event EventHandler<CollectionChangingEventArgs<T>> Changing;
		
		/// <summary>
		/// Occurs immediately after item has been changed.
		/// </summary>
		public event EventHandler<CollectionChangedEventArgs<T>> Changed;
		
		/// <summary>
		/// An item will be inserted to the collection at the specifed index.
		/// </summary>
		/// <param name="index">The zero-based index at which item should be inserted.</param>
		/// <param name="item">The item to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="Collection<T>"/>.</exception>
		protected override void InsertItem(int index, T item)
		{
			// The handler is copied to a local so a subscriber detaching between the null check
			// and the call cannot cause a null reference.
			EventHandler<CollectionChangingEventArgs<T>> changing = Changing;
			CollectionChangingEventArgs<T> args = null;
			
			if (changing != null)
			{
				args = new CollectionChangingEventArgs<T>(ChangeAction.Insert, index, item);
				changing(this, args);
				// A cancelled insert returns before the base call, so the collection and the
				// Changed event are both left untouched.
				if (args.Cancel) return;
			}

			EventHandler<CollectionChangedEventArgs<T>> changed = Changed;
			// For an insert the Changed argument carries default(T), since no previous item exists
			// at that index.
			CollectionChangedEventArgs<T> changedArgs = changed != null ?
				new CollectionChangedEventArgs<T>(ChangeAction.Insert, index, default(T)) :
				null;

			// Changed args are built before the base call so they describe the state prior to the
			// change.
			base.InsertItem(index, item);

			if (changed != null)
			{
				changed(this, changedArgs);
			}
		}

		/// <summary>
		/// Replaces the item at the specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to replace.</param>
		/// <param name="item">The new value for the item at the specified index.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="Collection<T>"/>.</exception>
		protected override void SetItem(int index, T item)
		{
			EventHandler<CollectionChangingEventArgs<T>> changing = Changing;
			CollectionChangingEventArgs<T> args = null;
			
			if (changing != null)
			{
				args = new CollectionChangingEventArgs<T>(ChangeAction.Set, index, item);
				changing(this, args);
				if (args.Cancel) return;
			}

			EventHandler<CollectionChangedEventArgs<T>> changed = Changed;
			// The replaced item is read here, before base.SetItem overwrites it, so Changed
			// reports the old value.
			var changedArgs = changed != null ? new CollectionChangedEventArgs<T>(ChangeAction.Set, index, this[index]) : null;

			base.SetItem(index, item);

			if (changed != null)
			{
				changed(this, changedArgs);
			}
		}

		/// <summary>
		/// Removes the item at the specified index of the collection.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is not a valid index in the <see cref="Collection<T>"/>.</exception>
		protected override void RemoveItem(int index)
		{
			EventHandler<CollectionChangingEventArgs<T>> changing = Changing;
			CollectionChangingEventArgs<T> args = null;
			
			if (changing != null)
			{
				// Changing for a remove gets default(T) as the new item; handlers that need the
				// doomed item must read it from the collection.
				args = new CollectionChangingEventArgs<T>(ChangeAction.Remove, index, default(T));
				changing(this, args);
				if (args.Cancel) return;
			}

			EventHandler<CollectionChangedEventArgs<T>> changed = Changed;
			// The item is captured before removal; after base.RemoveItem the index may point to a
			// different item or be out of range.
			CollectionChangedEventArgs<T> changedArgs = changed != null ? new CollectionChangedEventArgs<T>(ChangeAction.Remove, index, this[index]) : null;

			base.RemoveItem(index);

			if (changed != null)
			{
				changed(this, changedArgs);
			}
		}
		
		/// <summary>
		/// Occurs before the collection will be cleared.
		/// </summary>
		public event EventHandler<CancelEventArgs> Clearing;
		
		/// <summary>
		/// Occurs after the collection has been cleared.
		/// </summary>
		public event EventHandler Cleared;
		
		/// <summary>
		/// Removes all items from the collection.
		/// </summary>
		protected override void ClearItems()
		{
			EventHandler<CancelEventArgs> clearing = Clearing;
			CancelEventArgs args = null;

			if (clearing != null)
			{
				args = new CancelEventArgs();
				clearing(this, args);
				// A cancelled clear keeps every item and raises no Cleared event.
				if (args.Cancel) return;
			}
			
			base.ClearItems();
			
			EventHandler cleared = Cleared;
			if (cleared != null)
			{
				cleared(this, EventArgs.Empty);
			}
		}
	}
}
