using System.Collections;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// A set of distinct values.
	/// </summary>
	internal class Set<T> : IEnumerable<T>
	{
		/// <summary>
		/// Distinctness follows the default equality comparer of T (Equals and GetHashCode).
		/// </summary>
		HashSet<T> m_items = new HashSet<T>();

		/// <summary>
		/// Gets the number of values in the set.
		/// </summary>
		public int Count
		{
			get { return m_items.Count; }
		}

		/// <summary>
		/// Adds a value; a value already in the set is not added again.
		/// </summary>
		/// <returns><c>true</c> if the value was added.</returns>
		/// <param name="item">Item.</param>
		public bool Add(T item)
		{
			return m_items.Add(item);
		}

		/// <summary>
		/// Determines whether the set contains the value.
		/// </summary>
		/// <param name="item">Item.</param>
		public bool Contains(T item)
		{
			return m_items.Contains(item);
		}

		/// <summary>
		/// Copies the values to an array.
		/// </summary>
		public T[] ToArray()
		{
			// The array is sized from Count at the time of the call. The order is the HashSet's
			// and is not insertion order.
			T[] result = new T[m_items.Count];
			m_items.CopyTo(result);
			return result;
		}

		public IEnumerator<T> GetEnumerator()
		{
			return m_items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
