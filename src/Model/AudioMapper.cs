using System;
using System.Collections.Generic;

namespace AudioNote.Model
{
	/// <summary>
	/// A sorted set of non-overlapping time ranges within one audio store. Ranges that are added are merged with
	/// the ranges they overlap or touch.
	/// </summary>
	internal class AudioMapper
	{
		List<TimeRange> m_ranges;

		/// <summary>
		/// Initialises an empty mapper.
		/// </summary>
		public AudioMapper()
		{
			m_ranges = new List<TimeRange>();
		}

		/// <summary>
		/// Gets the ranges in ascending order.
		/// </summary>
		public IList<TimeRange> Ranges
		{
			get { return m_ranges.AsReadOnly(); }
		}

		/// <summary>
		/// Adds the range from <paramref name="start"/> to <paramref name="end"/>, merging it with the ranges it
		/// overlaps or touches. Empty ranges are ignored.
		/// </summary>
		public void AddRange(TimeUnit start, TimeUnit end)
		{
			// Empty or inverted ranges (end at or before start) are dropped without change.
			if (end <= start)
			{
				return;
			}

			int index = 0;
			// Skip ranges that end strictly before start. A range ending exactly at start touches
			// the new one and gets merged.
			while (index < m_ranges.Count && m_ranges[index].End < start)
			{
				index++;
			}

			// Absorb every range that starts at or before end. For example, with [0,5] and [8,10]
			// held, adding [5,8] leaves one range [0,10].
			while (index < m_ranges.Count && m_ranges[index].Start <= end)
			{
				start = TimeUnit.Min(start, m_ranges[index].Start);
				end = TimeUnit.Max(end, m_ranges[index].End);
				m_ranges.RemoveAt(index);
			}

			// index is where the first absorbed range sat, so the list stays in ascending order.
			m_ranges.Insert(index, new TimeRange(start, end));
		}

		/// <summary>
		/// Two mappers are equal when they hold the same ranges.
		/// </summary>
		public override bool Equals(object obj)
		{
			AudioMapper other = obj as AudioMapper;
			if (other == null || other.m_ranges.Count != m_ranges.Count)
			{
				return false;
			}

			for (int i = 0; i < m_ranges.Count; i++)
			{
				if (!m_ranges[i].Equals(other.m_ranges[i]))
				{
					return false;
				}
			}

			return true;
		}

		public override int GetHashCode()
		{
			int hash = m_ranges.Count;
			foreach (TimeRange range in m_ranges)
			{
				// The hash is order-sensitive, matching Equals, which compares range by range.
				hash = hash * 31 + range.GetHashCode();
			}

			return hash;
		}
	}
}
