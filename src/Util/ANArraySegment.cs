using System;
using System.Collections;
using System.Collections.Generic;

namespace AudioNote.Util
{
	/// <summary>
	/// A run of values within an array, enumerated in place (the values are not copied).
	/// </summary>
	internal class ANArraySegment<T> : IEnumerable<T>
	{
		ArraySegment<T> m_segment;

		/// <summary>
		/// Creates a segment of <paramref name="count"/> values of <paramref name="array"/> from <paramref name="offset"/>.
		/// </summary>
		public ANArraySegment(T[] array, int offset, int count)
		{
			// ArraySegment throws if array is null or offset and count fall outside it.
			m_segment = new ArraySegment<T>(array, offset, count);
		}

		/// <summary>
		/// Enumerates the values of the segment.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			// Values are read from the array as enumeration proceeds, so writes to it show up.
			return ((IEnumerable<T>)m_segment).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
