using System;
using System.Collections.Generic;

namespace AudioNote.Util.Undo
{
	/// <summary>
	/// An <see cref="ObservableList{T}"/> whose changes can be undone. It tells its items (<see cref="IListItem"/>)
	/// their owner and index, reports each change as an undoable change, and passes on the chained events of its
	/// items (<see cref="IChainedEventSource"/>) with its own.
	/// </summary>
	internal class UndoableList<T> : ObservableList<T>, IUndoable
	{
		/// <summary>
		/// Raised when the list has changed; the step undoes the change.
		/// </summary>
		public event EventHandler<UndoableChangeEventArgs> UndoableChange;

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.Undo.UndoableList{T}"/> class.
		/// </summary>
		/// <param name="owner">The object owning the list, given to the items as their owner.</param>
		public UndoableList(object owner) : base(owner)
		{
		}

		/// <summary>
		/// Updates the items' owner, index and event chaining, raises the base notification, and once the change
		/// is complete reports it as an undoable change.
		/// </summary>
		/// <param name="e">ListChangedEventArgs.</param>
		protected override void OnListChanged(ListChangedEventArgs<T> e)
		{
			// Bookkeeping runs on the incomplete notification, before base raises it, so listeners
			// already see updated owners and indexes. The undo step is reported once, on the
			// complete notification.
			if (!e.Complete)
			{
				// Old items are detached before new ones are attached, so an item that is both
				// removed and inserted ends up subscribed once.
				foreach (T item in e.OldItems)
					DetachItem(item);

				foreach (T item in e.NewItems)
					AttachItem(item);

				// Only items from e.Index onward can have moved.
				for (int i = e.Index; i < Count; i++)
				{
					IListItem listItem = this[i] as IListItem;
					if (listItem != null)
						listItem.SetIndex(i);
				}
			}

			base.OnListChanged(e);

			if (e.Complete)
				OnUndoableChange(new UndoableChangeEventArgs(new ListChangeUndoStep(this, e)));
		}

		/// <summary>
		/// Raises the <see cref="UndoableChange"/> event, and the ChainedEvent event with it.
		/// </summary>
		/// <param name="e">UndoableChangeEventArgs.</param>
		protected virtual void OnUndoableChange(UndoableChangeEventArgs e)
		{
			if (UndoableChange != null)
				UndoableChange(this, e);

			// The chained event is raised even when UndoableChange has no subscribers.
			OnChainedEvent(new ChainedEventArgs(this, e));
		}

		void AttachItem(T item)
		{
			IListItem listItem = item as IListItem;
			if (listItem != null)
				listItem.SetOwner(Owner);

			IChainedEventSource source = item as IChainedEventSource;
			if (source != null)
				source.ChainedEvent += Item_ChainedEvent;
		}

		void DetachItem(T item)
		{
			IListItem listItem = item as IListItem;
			if (listItem != null)
				listItem.SetOwner(null);

			IChainedEventSource source = item as IChainedEventSource;
			if (source != null)
				source.ChainedEvent -= Item_ChainedEvent;
		}

		void Item_ChainedEvent(object sender, ChainedEventArgs e)
		{
			OnChainedEvent(e);
		}

		/// <summary>
		/// Undoes and redoes one change of the list.
		/// </summary>
		class ListChangeUndoStep : UndoStep
		{
			UndoableList<T> m_list;
			ListChangeType m_changeType;
			int m_index;
			T[] m_newItems;
			T[] m_oldItems;

			public ListChangeUndoStep(UndoableList<T> list, ListChangedEventArgs<T> e)
			{
				m_list = list;
				m_changeType = e.ChangeType;
				m_index = e.Index;
				// The items are copied so the step keeps them as they were at the change.
				m_newItems = new List<T>(e.NewItems).ToArray();
				m_oldItems = new List<T>(e.OldItems).ToArray();
			}

			public override void Undo()
			{
				Apply(m_newItems, m_oldItems);
			}

			public override void Redo()
			{
				Apply(m_oldItems, m_newItems);
			}

			void Apply(T[] itemsToRemove, T[] itemsToInsert)
			{
				if (m_changeType == ListChangeType.ReplacedItemComplete)
				{
					// A replace swaps a single item, so both arrays hold one item.
					m_list[m_index] = itemsToInsert[0];
				}
				else
				{
					// For example, undoing an insert of 2 items at 4 removes 2 items at 4 and
					// inserts none.
					m_list.RemoveRange(m_index, itemsToRemove.Length);
					m_list.InsertRange(m_index, itemsToInsert);
				}
			}
		}
	}
}
