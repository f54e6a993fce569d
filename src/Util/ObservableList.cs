using System;
using System.Collections;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// A list that notifies its changes through <see cref="ListChanged"/> (and, as a chained event, through
	/// <see cref="ChainedEvent"/>). Each change is notified first with its plain change type, then, once any
	/// handlers of that have run, with its <c>*Complete</c> change type.
	/// </summary>
	internal class ObservableList<T> : IObservableList<T>
	{
		#region Data members

		/// <summary>
		/// Items are held in this list; every change made through the public methods is notified,
		/// but a change made straight to m_items is not.
		/// </summary>
		List<T> m_items;
		object m_owner;

		#endregion

		#region Events

		/// <summary>
		/// Raised after items are inserted, removed or replaced.
		/// </summary>
		public event EventHandler<ListChangedEventArgs<T>> ListChanged;

		/// <summary>
		/// Raised for every change notification of this list (and, in subclasses, of its items).
		/// </summary>
		public event EventHandler<ChainedEventArgs> ChainedEvent;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the object owning this list (may be null).
		/// </summary>
		public object Owner
		{
			get { return m_owner; }
		}

		/// <summary>
		/// Gets or sets the number of items the list can hold without reallocating.
		/// </summary>
		public int Capacity
		{
			get { return m_items.Capacity; }
			set { m_items.Capacity = value; }
		}

		public int Count
		{
			get { return m_items.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public T this[int index]
		{
			get
			{
				return m_items[index];
			}
			set
			{
				T oldItem = m_items[index];
				m_items[index] = value;
				// The old item is read first, so an index out of range throws before anything is
				// changed or notified. The notification carries one-element arrays of the new and
				// the old item.
				NotifyListChanged(ListChangeType.ReplacedItem, index, new T[] { value }, new T[] { oldItem });
			}
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ObservableList{T}"/> class.
		/// </summary>
		public ObservableList() : this(null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ObservableList{T}"/> class.
		/// </summary>
		/// <param name="owner">The object owning the list.</param>
		public ObservableList(object owner)
		{
			m_items = new List<T>();
			m_owner = owner;
		}

		#endregion

		#region Reading

		public int IndexOf(T item)
		{
			return m_items.IndexOf(item);
		}

		public bool Contains(T item)
		{
			return m_items.Contains(item);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			m_items.CopyTo(array, arrayIndex);
		}

		public IList<T> GetRange(int index, int count)
		{
			return m_items.GetRange(index, count);
		}

		/// <summary>
		/// Copies the items to an array.
		/// </summary>
		public T[] ToArray()
		{
			return m_items.ToArray();
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Changing

		public void Add(T item)
		{
			// Add is an insert at Count, so handlers see InsertedItems with the index of the new
			// last item.
			Insert(m_items.Count, item);
		}

		public void AddRange(IEnumerable<T> collection)
		{
			InsertRange(m_items.Count, collection);
		}

		public void Insert(int index, T item)
		{
			m_items.Insert(index, item);
			// An insert at an invalid index throws here, before any notification.
			NotifyListChanged(ListChangeType.InsertedItems, index, new T[] { item }, null);
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			// The collection is copied first, so it is enumerated only once, even if it is this
			// list itself or a lazy sequence. An empty collection returns without notifying.
			List<T> newItems = new List<T>(collection);
			if (newItems.Count == 0)
				return;

			m_items.InsertRange(index, newItems);
			NotifyListChanged(ListChangeType.InsertedItems, index, newItems, null);
		}

		public bool Remove(T item)
		{
			// Only the first item that equals the argument is removed.
			int index = m_items.IndexOf(item);
			if (index < 0)
				return false;

			RemoveAt(index);
			return true;
		}

		public void RemoveAt(int index)
		{
			RemoveRange(index, 1);
		}

		public void RemoveRange(int index, int count)
		{
			// GetRange runs before the zero check, so a bad index or count throws even when
			// nothing would be removed. It also keeps the removed items for the notification.
			List<T> oldItems = m_items.GetRange(index, count);
			if (count == 0)
				return;

			m_items.RemoveRange(index, count);
			NotifyListChanged(ListChangeType.RemovedItems, index, null, oldItems);
		}

		public void Clear()
		{
			// Clearing an empty list notifies nothing, since the count is zero.
			RemoveRange(0, m_items.Count);
		}

		#endregion

		#region Notification

		/// <summary>
		/// Notifies a change: raises <see cref="OnListChanged"/> with the change, then with its complete form.
		/// </summary>
		/// <param name="changeType">Change type (not a <c>*Complete</c> one).</param>
		/// <param name="index">Index of the first changed item.</param>
		/// <param name="newItems">New items.</param>
		/// <param name="oldItems">Old items.</param>
		protected void NotifyListChanged(ListChangeType changeType, int index, IList<T> newItems, IList<T> oldItems)
		{
			ListChangedEventArgs<T> e = new ListChangedEventArgs<T>(this, changeType, index, newItems, oldItems);

			// Handlers of the plain change all run before the complete form is raised. Each change
			// therefore raises ListChanged twice and ChainedEvent twice.
			OnListChanged(e);
			OnListChanged(e.ToComplete());
		}

		/// <summary>
		/// Raises the <see cref="ListChanged"/> event, and the <see cref="ChainedEvent"/> event with it.
		/// </summary>
		/// <param name="e">ListChangedEventArgs.</param>
		protected virtual void OnListChanged(ListChangedEventArgs<T> e)
		{
			if (ListChanged != null)
				ListChanged(this, e);

			// ChainedEvent is raised after the ListChanged handlers, once for each of the two
			// notifications.
			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		/// <summary>
		/// Raises the <see cref="ChainedEvent"/> event.
		/// </summary>
		/// <param name="e">ChainedEventArgs.</param>
		protected virtual void OnChainedEvent(ChainedEventArgs e)
		{
			if (ChainedEvent != null)
				ChainedEvent(this, e);
		}

		#endregion
	}
}
