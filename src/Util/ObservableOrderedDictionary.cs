/*
 * Keeps a dictionary whose enumeration follows the order in which keys were added, and raises an
 * event for each change. m_values answers lookups while m_keys holds the order. Each mutating
 * method updates the stored entries before it raises ItemsAdded, ItemsRemoved or ItemsReplaced, so
 * handlers see the new state. Replacing a value keeps its key's place, and a bulk add or Clear
 * reports all affected entries in one event.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// A dictionary that keeps its entries in the order they were added and notifies additions, removals and
	/// replacements.
	/// </summary>
	internal class ObservableOrderedDictionary<TKey, TValue> : IObservableDictionary<TKey, TValue>
	{
		#region Data members

		/// <summary>
		/// Answers lookups by key; m_keys lists the same keys in insertion order, which
		/// enumeration, Keys and Values follow.
		/// </summary>
		Dictionary<TKey, TValue> m_values;
		List<TKey> m_keys;

		#endregion

		#region Events

		public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsAdded;
		public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsRemoved;
		public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>> ItemsReplaced;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AudioNote.Util.ObservableOrderedDictionary{TKey, TValue}"/> class.
		/// </summary>
		public ObservableOrderedDictionary()
		{
			m_values = new Dictionary<TKey, TValue>();
			m_keys = new List<TKey>();
		}

		#endregion

		#region Properties

		public TValue this[TKey key]
		{
			get
			{
				return m_values[key];
			}
			// An existing key gets its value replaced in place, so its position in m_keys is
			// unchanged and ItemsReplaced carries the new value; a new key goes through Add and
			// lands at the end.
			set
			{
				if (m_values.ContainsKey(key))
				{
					m_values[key] = value;
					OnItemsReplaced(Entries(key));
				}
				else
				{
					Add(key, value);
				}
			}
		}

		public ICollection<TKey> Keys
		{
			// A read-only wrapper over m_keys, so it reflects later additions and removals.
			get { return m_keys.AsReadOnly(); }
		}

		public ICollection<TValue> Values
		{
			// Builds a new list on each call by looking up every key in order, so the result is a
			// snapshot that later changes don't reach.
			get { return m_keys.ConvertAll(key => m_values[key]).AsReadOnly(); }
		}

		public int Count
		{
			get { return m_keys.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		#endregion

		#region Public methods

		public void Add(TKey key, TValue value)
		{
			// m_values.Add runs first and throws on a duplicate key before m_keys changes, so the
			// order list never gets a second copy of that key.
			m_values.Add(key, value);
			m_keys.Add(key);
			OnItemsAdded(Entries(key));
		}

		public void Add(KeyValuePair<TKey, TValue> item)
		{
			Add(item.Key, item.Value);
		}

		/// <summary>
		/// Adds all the entries of <paramref name="entries"/>, notified as one addition.
		/// </summary>
		/// <param name="entries">Entries.</param>
		public void Add(IDictionary<TKey, TValue> entries)
		{
			// Keys are appended in the source's own enumeration order. One ItemsAdded event lists
			// all the entries, and an empty source raises none.
			foreach (var entry in entries)
				m_values.Add(entry.Key, entry.Value);
			m_keys.AddRange(entries.Keys);

			if (entries.Count > 0)
				OnItemsAdded(new List<KeyValuePair<TKey, TValue>>(entries));
		}

		public bool Remove(TKey key)
		{
			TValue value;
			if (!m_values.TryGetValue(key, out value))
				return false;

			m_values.Remove(key);
			// Later keys shift down one place, so the remaining order is kept.
			m_keys.Remove(key);
			OnItemsRemoved(new[] { new KeyValuePair<TKey, TValue>(key, value) });
			return true;
		}

		public bool Remove(KeyValuePair<TKey, TValue> item)
		{
			// Removes only when the key maps to a value equal to item.Value under the default
			// equality comparer.
			return Contains(item) && Remove(item.Key);
		}

		public void Clear()
		{
			// The entries are copied in order before clearing, because enumerating this afterwards
			// would yield nothing; an empty dictionary raises no event.
			List<KeyValuePair<TKey, TValue>> removed = new List<KeyValuePair<TKey, TValue>>(this);

			m_values.Clear();
			m_keys.Clear();

			if (removed.Count > 0)
				OnItemsRemoved(removed);
		}

		public bool ContainsKey(TKey key)
		{
			return m_values.ContainsKey(key);
		}

		public bool Contains(KeyValuePair<TKey, TValue> item)
		{
			TValue value;
			return m_values.TryGetValue(item.Key, out value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return m_values.TryGetValue(key, out value);
		}

		public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
		{
			foreach (var entry in this)
				array[arrayIndex++] = entry;
		}

		public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
		{
			foreach (TKey key in m_keys)
				yield return new KeyValuePair<TKey, TValue>(key, m_values[key]);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion

		#region Protected methods

		protected virtual void OnItemsAdded(IList<KeyValuePair<TKey, TValue>> items)
		{
			if (ItemsAdded != null)
				ItemsAdded(this, new DictionaryChangedEventArgs<TKey, TValue>(items));
		}

		protected virtual void OnItemsRemoved(IList<KeyValuePair<TKey, TValue>> items)
		{
			if (ItemsRemoved != null)
				ItemsRemoved(this, new DictionaryChangedEventArgs<TKey, TValue>(items));
		}

		protected virtual void OnItemsReplaced(IList<KeyValuePair<TKey, TValue>> items)
		{
			if (ItemsReplaced != null)
				ItemsReplaced(this, new DictionaryChangedEventArgs<TKey, TValue>(items));
		}

		#endregion

		#region Private methods

		IList<KeyValuePair<TKey, TValue>> Entries(TKey key)
		{
			// Wraps the key's current value in a one-entry array, the list form the notification
			// methods take.
			return new[] { new KeyValuePair<TKey, TValue>(key, m_values[key]) };
		}

		#endregion
	}
}
