/*
 * List with range operations that raises list-change and chained events and exposes its owner
 * object.
 */
using System;
using System.Collections.Generic;

namespace AudioNote.Util
{
	internal interface IObservableList<T> : IListEx<T>, IList<T>, ICollection<T>, IEnumerable<T>, System.Collections.IEnumerable
	{
		event EventHandler<ListChangedEventArgs<T>> ListChanged;

		event EventHandler<ChainedEventArgs> ChainedEvent;

		object Owner { get; }
	}
}
