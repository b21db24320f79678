/*
 * Collection<T> whose insert, set, remove and clear overrides raise cancellable before-events and
 * after-events.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace MyLib.Collections
{
	public partial class ControlledCollection<T> : Collection<T>
	{
		public ControlledCollection() {}
		
		public ControlledCollection(IList<T> list)
			: base(list)
		{ }
	}
}
