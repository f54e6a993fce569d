using System;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// Describes a change to an <see cref="IObservableList{T}"/>: items inserted, removed or replaced at an index.
	/// Each change is notified twice: first with the plain change type, then with its <c>*Complete</c> form.
	/// </summary>
	internal class ListChangedEventArgs<T> : EventArgs
	{
		/// <summary>
		/// Shared empty array, so NewItems and OldItems are never null.
		/// </summary>
		static readonly IList<T> s_noItems = new T[0];

		/// <summary>
		/// Gets the type of change.
		/// </summary>
		public ListChangeType ChangeType { get; private set; }

		/// <summary>
		/// Gets the index of the first item inserted, removed or replaced.
		/// </summary>
		public int Index { get; private set; }

		/// <summary>
		/// Gets the items that are now in the list (inserted or replacing items), in list order.
		/// </summary>
		public IList<T> NewItems { get; private set; }

		/// <summary>
		/// Gets the items that are no longer in the list (removed or replaced items), in their former order.
		/// </summary>
		public IList<T> OldItems { get; private set; }

		/// <summary>
		/// Gets the first new item.
		/// </summary>
		public T NewItem
		{
			// default(T) when there are none, as for a removal.
			get { return NewItems.Count > 0 ? NewItems[0] : default(T); }
		}

		/// <summary>
		/// Gets the first old item.
		/// </summary>
		public T OldItem
		{
			get { return OldItems.Count > 0 ? OldItems[0] : default(T); }
		}

		/// <summary>
		/// Gets a value indicating whether this is the notification raised once the change is complete.
		/// </summary>
		public bool Complete
		{
			get
			{
				// True only for the second notification of a change.
				return ChangeType == ListChangeType.InsertedItemsComplete
					|| ChangeType == ListChangeType.RemovedItemsComplete
					|| ChangeType == ListChangeType.ReplacedItemComplete;
			}
		}

		/// <summary>
		/// Gets the list that changed.
		/// </summary>
		public IObservableList<T> List { get; private set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ListChangedEventArgs{T}"/> class.
		/// </summary>
		/// <param name="list">The list that changed.</param>
		/// <param name="changeType">Change type.</param>
		/// <param name="index">Index of the first changed item.</param>
		/// <param name="newItems">New items (or null).</param>
		/// <param name="oldItems">Old items (or null).</param>
		public ListChangedEventArgs(IObservableList<T> list, ListChangeType changeType, int index, IList<T> newItems, IList<T> oldItems)
		{
			List = list;
			ChangeType = changeType;
			Index = index;
			NewItems = newItems ?? s_noItems;
			OldItems = oldItems ?? s_noItems;
		}

		/// <summary>
		/// Returns the notification that follows this one once the change is complete.
		/// </summary>
		public ListChangedEventArgs<T> ToComplete()
		{
			ListChangeType completeType;
			switch (ChangeType)
			{
				case ListChangeType.InsertedItems:
					completeType = ListChangeType.InsertedItemsComplete;
					break;
				case ListChangeType.RemovedItems:
					completeType = ListChangeType.RemovedItemsComplete;
					break;
				// Every other type, including one already complete, maps to ReplacedItemComplete.
				default:
					completeType = ListChangeType.ReplacedItemComplete;
					break;
			}

			// The completion notification shares the same item lists.
			return new ListChangedEventArgs<T>(List, completeType, Index, NewItems, OldItems);
		}
	}
}
